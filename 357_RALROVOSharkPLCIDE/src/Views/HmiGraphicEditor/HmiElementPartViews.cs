using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using RALROVO.SharkPLC.IDE.HmiData;
using Image = RALROVO.SharkPLC.IDE.HmiData.Image;
using Rectangle = RALROVO.SharkPLC.IDE.HmiData.Rectangle;
using TextBlock = RALROVO.SharkPLC.IDE.HmiData.TextBlock;
using Stretch = RALROVO.SharkPLC.IDE.HmiData.Stretch;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// A rectangle part of a gadget (border, background): its fill written as the colour text the
    /// HMI data takes (as the SCADA export writes it), its corner radius and which corners round.
    /// </summary>
    public class RectangleView : HmiElementView<Rectangle>
    {
        private Brush m_Fill;

        public RectangleView() : this(new Rectangle()) { }

        public RectangleView(Rectangle rectangle) : base(rectangle) { }

        public Brush Fill
        {
            get => m_Fill;
            set
            {
                m_Fill = value;
                WrappedItem.Fill = value?.ToString();
                RaisePropertyChanged(nameof(Fill));
            }
        }

        public int CornerRadius
        {
            get => WrappedItem.CornerRadius;
            set { WrappedItem.CornerRadius = value; RaisePropertyChanged(nameof(CornerRadius)); }
        }

        /// <summary>Which corners round, clockwise from top left (1 rounds, 0 keeps the corner square).</summary>
        public static string CreateCornerRadiusMask(int topLeft, int topRight, int bottomRight, int bottomLeft)
        {
            return string.Join(",", topLeft, topRight, bottomRight, bottomLeft);
        }

        public void SetCornerRadiusMask(string mask)
        {
            WrappedItem.CornerRadiusMask = mask;
            RaisePropertyChanged(nameof(Rectangle.CornerRadiusMask));
        }
    }

    /// <summary>A layout panel part of a gadget (the gadget's frame, its content).</summary>
    public class LayoutPanelView : PanelView<LayoutPanel>
    {
        public LayoutPanelView() : this(new LayoutPanel()) { }

        public LayoutPanelView(LayoutPanel panel) : base(panel) { }
    }

    /// <summary>
    /// A text part of a gadget: text, font size, weight and style as the HMI data's bold and
    /// italic flags, the font family's name and the colour text.
    /// </summary>
    public class TextBlockView : HmiElementView<TextBlock>
    {
        private Brush m_Color;
        private FontFamily m_FontFamily;

        public TextBlockView() : this(new TextBlock()) { }

        public TextBlockView(TextBlock textBlock) : base(textBlock) { }

        public string Text
        {
            get => WrappedItem.Text;
            set { WrappedItem.Text = value; RaisePropertyChanged(nameof(Text)); }
        }

        public int FontSize
        {
            get => WrappedItem.FontSize;
            set { WrappedItem.FontSize = value; RaisePropertyChanged(nameof(FontSize)); }
        }

        public FontWeight FontWeight
        {
            get => WrappedItem.Bold ? FontWeights.Bold : FontWeights.Normal;
            set { WrappedItem.Bold = value == FontWeights.Bold; RaisePropertyChanged(nameof(FontWeight)); }
        }

        public FontStyle FontStyle
        {
            get => WrappedItem.Italic ? FontStyles.Italic : FontStyles.Normal;
            set { WrappedItem.Italic = value == FontStyles.Italic; RaisePropertyChanged(nameof(FontStyle)); }
        }

        public FontFamily FontFamily
        {
            get => m_FontFamily;
            set
            {
                m_FontFamily = value;
                WrappedItem.Font = value?.FamilyNames.Values.FirstOrDefault() ?? value?.Source;
                RaisePropertyChanged(nameof(FontFamily));
            }
        }

        public Brush Color
        {
            get => m_Color;
            set
            {
                m_Color = value;
                WrappedItem.Color = value?.ToString();
                RaisePropertyChanged(nameof(Color));
            }
        }
    }

    /// <summary>
    /// An image part of a gadget: the image's source and stretch as exported, and for the editor
    /// the picture shown, the size the gadget asks for (<see cref="ObjectWidth"/>/<see cref="ObjectHeight"/>;
    /// Width/Height are the size the stretch gives), a clip and whether a missing image shows its
    /// alternate text.
    /// </summary>
    public class ImageView : HmiElementView<Image>
    {
        /// <summary>The image files the resource dialogs offer.</summary>
        public static readonly string[] AllowedImageExtensions = { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".svg" };

        private int? m_ObjectWidth;
        private int? m_ObjectHeight;
        private bool m_ShowAlternateText = true;
        private ImageSource m_ImageSource;
        private Geometry m_ClipGeometry;

        public ImageView() : this(new Image()) { }

        public ImageView(Image image) : base(image) { }

        public Uri Source
        {
            get => WrappedItem.Source;
            set { WrappedItem.Source = value; RaisePropertyChanged(nameof(Source)); }
        }

        /// <summary>True stretches the image to the frame (Fill); false keeps its own size (None: the view sizes it to keep its aspect).</summary>
        public bool ImageStretch
        {
            get => WrappedItem.Stretch == Stretch.Fill;
            set { WrappedItem.Stretch = value ? Stretch.Fill : Stretch.None; RaisePropertyChanged(nameof(ImageStretch)); }
        }

        /// <summary>Rotation in degrees, as the HMI data keeps it.</summary>
        public int Rotation
        {
            get => WrappedItem.Rotation;
            set { WrappedItem.Rotation = value; RaisePropertyChanged(nameof(Rotation)); }
        }

        public ImageMirror Mirror
        {
            get => WrappedItem.Mirror;
            set { WrappedItem.Mirror = value; RaisePropertyChanged(nameof(Mirror)); }
        }

        public int? ObjectWidth
        {
            get => m_ObjectWidth;
            set => DoPropertyChange(ref m_ObjectWidth, nameof(ObjectWidth), value);
        }

        public int? ObjectHeight
        {
            get => m_ObjectHeight;
            set => DoPropertyChange(ref m_ObjectHeight, nameof(ObjectHeight), value);
        }

        public bool ShowAlternateText
        {
            get => m_ShowAlternateText;
            set => DoPropertyChange(ref m_ShowAlternateText, nameof(ShowAlternateText), value);
        }

        public ImageSource ImageSource => m_ImageSource;

        /// <summary>The picture the editor shows (the exported image is <see cref="Source"/>).</summary>
        public void SetImageSource(ImageSource imageSource)
        {
            DoPropertyChange(ref m_ImageSource, nameof(ImageSource), imageSource);
        }

        public Geometry ClipGeometry
        {
            get => m_ClipGeometry;
            set => DoPropertyChange(ref m_ClipGeometry, nameof(ClipGeometry), value);
        }
    }
}
