/*
 * Produces the array of module references the user picks from two lists: other projects of Library
 * kind from the solution, and the libraries the IDE knows about, each wrapped in a view model. The
 * current picks are read from a lookup tied to this dialog under the "ISelectable" key. A change
 * handler on that collection recomputes the result and error message on every add, remove or
 * reset. CreateFor runs one update straight after construction, so a dialog with nothing picked
 * starts with no result and an error message.
 */
using Bindable.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class ChooseReferenceDialog : DialogLogicBase<ModuleReference[]>
    {
        /// <summary>
        /// Lookup bound to this dialog instance; its "ISelectable" collection feeds both
        /// SelectedItems and the change subscription made in the constructor.
        /// </summary>
        private LookupBase m_Lookup;
        private string m_ErrorMessage;
        private ModelCollectionViewModel<Item, ProjectView> m_Projects;
        private ModelCollectionViewModel<Library, LibraryView> m_Libraries;
        /// <summary>
        /// Holds the registration of the selection-change handler.
        /// </summary>
        private IDisposable m_Subscription;
        private Item m_TargetProject;

        public IEnumerable<ProjectView> Projects
        {
            get
            {
                return m_Projects.Children;
            }
        }

        public IEnumerable<LibraryView> Libraries
        {
            get
            {
                // Sorting happens on every read; the underlying children keep the library
                // manager's order.
                return m_Libraries.Children.OrderBy(x => x.Name);
            }
        }

        public IEnumerable<ModuleReference> SelectedItems
        {
            get
            {
                // Every entry under "ISelectable" must be a ModuleReference, since Cast throws
                // when an enumerated entry has another type.
                return m_Lookup["ISelectable"].Cast<ModuleReference>();
            }
        }

        public string ErrorMessage
        {
            get
            {
                return m_ErrorMessage;
            }
            set
            {
                DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value);
            }
        }

        private ChooseReferenceDialog(Item targetProject)
        {
            m_TargetProject = targetProject;

            m_Projects = new ModelCollectionViewModel<Item, ProjectView>("", this);
            // Keeps only items marked as projects whose kind is Library, and leaves out the target
            // project so it is never offered as its own reference.
            m_Projects.ModelCollection = GlobalContext.LookupManager.GlobalLookup["solution_items"]
                .OfType<Item>()
                .Where(x => x.IsItem("project") && x != m_TargetProject && ProjectProperties.ProjectKind.Get(x) == ProjectKind.Library);
            // The bindable Select wraps each project in a ProjectView, so the view list follows
            // changes to the filtered source.
            m_Projects.Transform = x => x.AsBindable().Select(y => new ProjectView(y));

            // запрашиваем библиотеки IDE
            m_Libraries = new ModelCollectionViewModel<Library, LibraryView>("", this);
            m_Libraries.ModelCollection = LibraryManager.Current.Libraries;
            m_Libraries.Transform = x => x.AsBindable().Select(y => new LibraryView(y));

            m_Lookup = GlobalContext.LookupManager.GetLookup<ChooseReferenceDialog, CompositeLookup>((ChooseReferenceDialog)this, (Func<ChooseReferenceDialog, CompositeLookup>)(x => new CompositeLookup())
            , true);
            // All three callbacks ignore which item changed, because UpdateResult rebuilds the
            // result from the whole selection each time.
            m_Subscription = ((IEnumerable<object>)m_Lookup["ISelectable"]).AddCollectionChangedHandler<object>((Action<object>)(added => UpdateResult()), (Action<object>)(removed => UpdateResult()), (Action)(() => UpdateResult()));
        }

        public static IDialogLogic<ModuleReference[]> CreateFor(Item project)
        {
            var dlg = new ChooseReferenceDialog(project);
            dlg.UpdateResult();
            return dlg;
        }

        private void UpdateResult()
        {
            // HasResult is cleared first so an earlier result is withdrawn when the selection
            // becomes empty; Result itself keeps the old array in that case. For example, picking
            // two libraries yields a two-element array, and removing both leaves HasResult false
            // with the error shown.
            HasResult = false;
            if (SelectedItems.Count() > 0)
            {
                Result = SelectedItems.ToArray();
                HasResult = true;
                ErrorMessage = null;
            }
            else
            {
                ErrorMessage = GT._("Neither library nor project is selected");
            }
        }
    }
}
