/*
 * Defines the editor-side view model of one gadget on a graphic page: its size and position,
 * z-order, selection and grouping state, error and warning flags, the wrapped GadgetBase, and
 * hooks for export, deletion, copying and preview. It combines the selection, parent-child,
 * disposal and property-change contracts, so bindings can follow changes to its members.
 */
using System;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public interface IGraphicGadgetView : IHmiGadgetView, ISelectable, IChild<object>, IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        String Name { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        int MinWidth { get; }
        int MinHeight { get; }

        int Top { get; set; }
        int Bottom { get; set; }
        int Left { get; set; }
        int Right { get; set; }

        int ZIndex { get; set; }

        bool Moving { get; set; }
        bool CanBeSelected { get; set; }
        bool CanBeResized { get; }

        /// <summary>
        /// ParentGroupId refers to a grouping by Guid, matching IGroupingGraphicGadgetView.Id; an
        /// unset Guid field holds Guid.Empty.
        /// </summary>
        Guid ParentGroupId { get; set; }
        bool IsParentGroupSelected { get; set; }

        bool HasError { get; set; }
        bool HasWarning { get; set; }

        IHmiElementView? View { get; set; }

        bool IsSelectionSource { get; }
        IGraphicGadgetView SelectRedirect { get; }

        GadgetBase WrappedItem { get; }

        HmiElement GetHmiData();

        void ExportStarted();
        void ExportFinished();

        void OnDeleted();

        bool CanCopy();
        bool CanDelete();

        void StartPreview();
        void CommitPreview();
        bool IsInPreview { get; }
    }
}
