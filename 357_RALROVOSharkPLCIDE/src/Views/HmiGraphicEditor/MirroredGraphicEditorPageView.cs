using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Hmi.Base;
using RALROVO.SharkPLC.IDE.HmiData;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// The view of a mirrored page (a page showing another template's page), written from its
    /// callers with only what they use: the lookup each such view gets and the mirrored-page menu
    /// predicate. A page view of the editor as the graphic pages are (the SCADA export's editor
    /// creates it): it holds no gadgets of its own, so it has no variables, files, selection or clipboard
    /// content; it is referenced, deleted and grouped as any page.
    /// </summary>
    public class MirroredGraphicEditorPageView : ModelViewModel<MirroredGraphicEditorPage>, IGraphicEditorPageView
    {
        public MirroredGraphicEditorPageView(MirroredGraphicEditorPage page)
            : base(HmiGraphicTemplateEditorView.DefaultViewKey, page)
        {
            ParentInfo = new ParentInfo();
        }

        public IParentInfo<object> ParentInfo { get; }

        public string Title => WrappedItem.Title;

        public Guid Id => WrappedItem.Id;

        public int Width => (int)WrappedItem.Width;

        public int Height => (int)WrappedItem.Height;

        /// <summary>Null when the stored group id matches no known group (as a graphic page's).</summary>
        public int? UserGroup => GroupsEditorHelpers.GetGroupById(GraphicEditorPageBaseProperties.UserGroupProperty.Get(WrappedItem))?.ID;

        bool IGraphicEditorPageView.IsEmpty => WrappedItem.IsEmpty;

        GraphicEditorPageBase IGraphicEditorPageView.WrappedItem => WrappedItem;

        public void ExportStarted()
        {
        }

        public IEnumerable<ILinkedVariables> GetVariableHolders() => Enumerable.Empty<ILinkedVariables>();

        public IEnumerable<IRelatedFiles> GetResourceHolders() => Enumerable.Empty<IRelatedFiles>();

        public int GetGadgetCount() => 0;

        public bool CanDeletePage() => (ParentInfo.Parent as HmiGraphicTemplateEditorView)?.IsLocked != true;

        public void DeletePage() => (ParentInfo.Parent as HmiGraphicTemplateEditorView)?.RemovePage(this);

        public bool CanDelete() => false;

        public void Delete()
        {
        }

        public PageReferenceBase CreatePageReference() => new PageReference { Id = Id, Title = Title, UserGroup = UserGroup };

        public bool CanCopy() => false;

        public IRalrovoSerializable Copy() => null;

        public bool CanPaste(IRalrovoSerializable o) => false;

        public void Paste(IRalrovoSerializable o)
        {
        }

        public void OnPasted(GraphicPageSerializer pageSerializer, Dictionary<Guid, ItemReference> resourceGuidChanges)
        {
        }
    }
}
