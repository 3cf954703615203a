/*
 * Canvas view built on a new HmiData.Canvas that holds the live gadget views passed in as its
 * children.
 */
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Elements
{
  public sealed class LiveTemplateCanvasView : CanvasView
  {
    public ILiveGadgetView[] Gadgets { get; }

    public LiveTemplateCanvasView(ILiveGadgetView[] children) : base(new HmiData.Canvas())
    {
      Gadgets = children;
    }
  }
}
