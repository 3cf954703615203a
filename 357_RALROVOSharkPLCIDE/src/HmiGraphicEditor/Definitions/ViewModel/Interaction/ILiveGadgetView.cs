/*
 * Read-only view model of a gadget shown live on an HMI page. It exposes the gadget's geometry,
 * content size and z-order, its border and corner styling, its font and colors, the alignment of
 * text and image, the image stretch, and a value format and unit. As a child of an IHmiPageView,
 * each live gadget reaches its page through the parent contract.
 */
using System.Windows;
using System.Windows.Media;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction
{
    public interface ILiveGadgetView : IHmiGadgetView, IViewModel, IChild<IHmiPageView>
    {
        public string Tooltip { get; }
        public IHmiElementView View { get; }
        public int Width { get; }
        public int Height { get; }
        public int Left { get; }
        public int Right { get; }
        public int Top { get; }
        public int Bottom { get; }
        public int ContentWidth { get; }
        public int ContentHeight { get; }
        public int ZIndex { get; }


        public int MinWidth { get; }
        public int MinHeight { get; }

        public Color Background { get; }
        public Color BorderColor { get; }
        public int BorderThickness { get; }
        public int CornerRadius { get; }
        public int CappedBorderThickness { get; }
        public int CappedCornerRadius { get; }

        public string FontFamily { get; }
        public int FontSize { get; }
        public bool BoldText { get; }
        public bool ItalicText { get; }
        public Color Foreground { get; }
        public VerticalAlignment VerticalAlignment { get; }
        public HorizontalAlignment HorizontalAlignment { get; }
        public VerticalAlignment ImageVerticalAlignment { get; }
        public HorizontalAlignment ImageHorizontalAlignment { get; }

        public GadgetImageStretch Stretch { get; }

        public string Format { get; }
        public string Unit { get; }
    }
}
