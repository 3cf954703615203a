/*
 * Editor view of one HMI page that wraps a GraphicEditorPageBase. It gathers the page's variable
 * and resource holders, counts its gadgets, and supports deleting, copying and pasting the page
 * and creating a reference to it.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel;
using RALROVO.Core.Collections;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Controls;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    public interface IGraphicEditorPageView : IHmiPageView
    {
        public bool IsEmpty { get; }

        GraphicEditorPageBase WrappedItem { get; }
        /// <summary>
        /// Title and Id redeclare IHmiPageView members and hide them, so an explicit implementation
        /// could return different values depending on the interface through which a caller reaches
        /// them.
        /// </summary>
        string Title { get; }

        Guid Id { get; }

        int? UserGroup { get; }

        void ExportStarted();

        IEnumerable<ILinkedVariables> GetVariableHolders();
        IEnumerable<IRelatedFiles> GetResourceHolders();

        int GetGadgetCount();

        bool CanDeletePage();
        void DeletePage();
        
        bool CanDelete();
        void Delete();

        PageReferenceBase CreatePageReference();

        bool CanCopy();
        IRalrovoSerializable Copy();
        bool CanPaste(IRalrovoSerializable o);
        void Paste(IRalrovoSerializable o);

        /// <summary>
        /// Receives the page serializer and a map from resource Guids to ItemReferences.
        /// </summary>
        void OnPasted(GraphicPageSerializer pageSerializer,
            Dictionary<Guid, ItemReference> resourceGuidChanges);
    }
}
