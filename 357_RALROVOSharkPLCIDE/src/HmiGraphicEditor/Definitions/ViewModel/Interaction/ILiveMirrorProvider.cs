/*
 * Supplies the child offsets and the double X and Y scale for mirrored content, the root gadget,
 * and a mirroring hash. MirrorPredecessor links each provider to another one, forming a chain.
 */
using System.ComponentModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction
{
    public interface ILiveMirrorProvider : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public int ChildrenOffsetX { get; }
        public int ChildrenOffsetY { get; }
        public double ScaleX { get; }
        public double ScaleY { get; }

        public ILiveMirrorProvider MirrorPredecessor { get; }
        public GadgetBase MirrorRoot { get; }

        public int CreateMirroringHash();
    }
}
