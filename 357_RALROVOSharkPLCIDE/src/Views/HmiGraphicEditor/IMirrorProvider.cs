/*
 * A property-change-aware source for mirrored gadgets: child offsets, decimal scale factors, an
 * optional variable link, the mirror root and source page, and its child gadget views.
 */
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using System.ComponentModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    public interface IMirrorProvider : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public int ChildrenOffsetX { get; }
        public int ChildrenOffsetY { get; }
        public decimal ScaleX { get; }
        public decimal ScaleY { get; }

        public HmiLinkBase? Variable { get; }

        public object MirrorRoot { get; }
        public GraphicEditorPage SourcePage { get; }

        IObservableList<IGraphicGadgetView> Children { get; }

        /// <summary>
        /// The return type is nullable, so callers must handle a missing link.
        /// </summary>
        HmiLinkBase? GetInheritedLink(MirroredLinkKey linkKey);
        public int CreateMirroringHash();
    }
}
