using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views.ControllerEditor
{
    public partial class MappingEditor
    {
        /// <summary>
        /// (the controller editor makes its mapping tab with the controller; only the
        /// parameterless constructor came): what the class's fields and its unused handlers ask for,
        /// as the sibling tab AlarmChannelsView does it: its parent info, flat list, own lookup and
        /// commands, the flat list following Children, and one row per child item of the controller
        /// (each row brings its own children). Columns, filter and sort (CleanupColumnData's fields)
        /// are not set up here: nothing that makes them came.
        /// </summary>
        public MappingEditor(Item controller) : this()
        {
            ParentInfo = new ParentInfo();
            FlatView = new ObservableCollectionEx<MappingEditorItemView>();
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, x => new CompositeLookup(), true);
            InitializeCommands();
            m_ChildrenUpdaterSubscription = Children.AddCollectionChangedHandler(
                OnAddedToLocalChildren, OnRemovedFromLocalChildren, OnLocalChildrenReset);
            foreach (var item in controller.Children.OfType<Item>().ToArray())
                Children.Add(new MappingEditorItemView(item));
        }
    }
}
