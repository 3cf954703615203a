/*
 * Shows a horizontal analog setter gadget in the HMI graphic editor as a single image. The image
 * is one of two bitmaps, chosen by the gadget's DisplayIcons property. The constructor turns on
 * the gadget border and calls InitializeView, which builds the ImageView, copies the item's
 * position, size, name and tooltip into it, and makes it the View. After that, each property
 * change on the wrapped item is copied to the matching field of the image, and a DisplayIcons
 * change swaps the bitmap. Both bitmaps are loaded once, in static fields that every instance
 * shares.
 */
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.ValueEditors.Base;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

using System.Windows.Media.Imaging;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;

public class HorizontalAnalogSetterView : GadgetBaseView
{
    /// <summary>
    /// Static, so the pack resource is loaded once for the type. Declared nullable because
    /// TryGetBitmapImage's result is stored as it comes back.
    /// </summary>
    private static BitmapImage? m_HorizontalAnalogSetterBitmapImage_Icons =
        BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/horizontalAnalogSetter_165x30_Icons.png");
    private static BitmapImage? m_HorizontalAnalogSetterBitmapImage_NoIcons =
        BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/horizontalAnalogSetter_165x30_NoIcons.png");

    /// <summary>
    /// Created in InitializeView; the property-change handler relies on the View check to avoid
    /// touching it before then.
    /// </summary>
    private ImageView? m_Part_Image;

    /// <summary>
    /// Wraps a fresh GadgetBase built from the gadget type id string.
    /// </summary>
    public HorizontalAnalogSetterView(object? parent) : this(new GadgetBase("ew_HorizontalAnalogSetter"), parent) { }

    public HorizontalAnalogSetterView(GadgetBase gadgetBase, object? parent) : base(gadgetBase, parent)
    {
        GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);

        InitializeView();
    }

    protected override void InitializeView()
    {
        base.InitializeView();

        // Initialize the view
        m_Part_Image = new ImageView(new Image());
        // Needs m_Part_Image already constructed, since UpdateImage calls SetImageSource on it.
        UpdateImage();
        m_Part_Image.Top = Top;
        m_Part_Image.Left = Left;
        m_Part_Image.Width = Width;
        m_Part_Image.Height = Height;
        m_Part_Image.MetadataName = Name;
        m_Part_Image.MetadataTooltip = Tooltip;
        m_Part_Image.GadgetName = WrappedItem.TypeId;
        View = m_Part_Image;

        // Unlike the text gadget, this gadget lets its size update automatically.
        GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
    }

    private void UpdateImage()
    {
        // DisplayIcons true picks the "_Icons" bitmap and false picks the "_NoIcons" one; both are
        // 165x30 resources.
        BitmapImage image = EwMkGadgetProperties.DisplayIconsProperty.Get(WrappedItem)
            ? m_HorizontalAnalogSetterBitmapImage_Icons
            : m_HorizontalAnalogSetterBitmapImage_NoIcons;

        m_Part_Image.SetImageSource(image);
    }

    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
        base.OnWrappedItemPropertyChanged(propertyName);

        // Notifications that arrive before InitializeView has assigned View are ignored, so
        // m_Part_Image is never dereferenced before it exists.
        if (View == null)
            return;

        if (propertyName.Equals(ItemProperties.NameProperty.Name))
        {
            m_Part_Image.MetadataName = Name;
        }
        else if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
        {
            m_Part_Image.MetadataTooltip = Tooltip;
        }
        else if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
        {
            // Width and ObjectWidth are both kept equal to the gadget width; height below follows
            // the same pattern.
            m_Part_Image.Width = Width;
            m_Part_Image.ObjectWidth = Width;
        }
        else if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
        {
            m_Part_Image.Height = Height;
            m_Part_Image.ObjectHeight = Height;
        }
        else if (propertyName.Equals(GadgetProperties.TopProperty.Name))
        {
            m_Part_Image.Top = Top;
        }
        else if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
        {
            m_Part_Image.Left = Left;
        }
        else if (propertyName.Equals(EwMkGadgetProperties.DisplayIconsProperty.Name))
        {
            // Only the bitmap changes here, while position and size stay as they are.
            UpdateImage();
        }
    }
}
