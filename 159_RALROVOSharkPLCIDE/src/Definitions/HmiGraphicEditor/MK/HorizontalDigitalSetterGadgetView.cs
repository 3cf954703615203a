/*
 * Shows a horizontal digital setter gadget in the HMI graphic editor as one fixed 75x30 image. The
 * constructor turns on the gadget border and calls InitializeView, which builds the ImageView,
 * copies the item's position, size, name and tooltip into it, and makes it the View. Later
 * property changes on the wrapped item are copied one by one to the matching image field. This
 * gadget has no icon variant, so the bitmap is set only once.
 */
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.ValueEditors.Base;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;

public class HorizontalDigitalSetterGadgetView : GadgetBaseView
{
    /// <summary>
    /// Null until InitializeView runs; the handler below checks View first, for that reason.
    /// </summary>
    private ImageView? m_Part_Image;

    /// <summary>
    /// Wraps a fresh GadgetBase built from the gadget type id string.
    /// </summary>
    public HorizontalDigitalSetterGadgetView(object? parent) : this(new GadgetBase("ew_HorizontalDigitalSetter"), parent) { }

    public HorizontalDigitalSetterGadgetView(GadgetBase gadgetBase, object? parent) : base(gadgetBase, parent)
    {
        GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);

        InitializeView();
    }

    protected override void InitializeView()
    {
        base.InitializeView();

        // Initialize the view
        m_Part_Image = new ImageView(new Image());
        // Loaded on each InitializeView call rather than cached in a static field.
        m_Part_Image.SetImageSource(BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/horizontalDigitalSetter_75x30.png"));
        m_Part_Image.Top = Top;
        m_Part_Image.Left = Left;
        m_Part_Image.Width = Width;
        // Width and ObjectWidth, and Height and ObjectHeight, start out equal and are kept in step
        // by the handler.
        m_Part_Image.ObjectWidth = Width;
        m_Part_Image.Height = Height;
        m_Part_Image.ObjectHeight = Height;
        m_Part_Image.MetadataName = Name;
        m_Part_Image.MetadataTooltip = Tooltip;
        m_Part_Image.GadgetName = WrappedItem.TypeId;
        View = m_Part_Image;

        // The gadget's size may update automatically.
        GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
    }

    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
        base.OnWrappedItemPropertyChanged(propertyName);

        // Ignores notifications that arrive before the view exists.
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
    }
}
