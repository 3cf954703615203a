/*
 * Shows a vertical analog setter gadget on the Oceanic HMI canvas as one of two bitmaps, chosen by
 * the gadget's DisplayIcons flag. Both bitmaps are loaded once into static fields that every
 * instance shares. UpdateImage picks between them when the view is built and again whenever
 * DisplayIcons changes. Other edits to the wrapped gadget reach OnWrappedItemPropertyChanged,
 * which copies name, tooltip, size and position onto the single ImageView.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.Oceanic
{
  public class VerticalAnalogSetterView : GadgetBaseView
  {
    public VerticalAnalogSetterView(object parent)
      : this(new GadgetBase("ew_VerticalAnalogSetter_Oceanic"), parent)
    {
    }

    public VerticalAnalogSetterView(GadgetBase gadgetBase, object parent)
      : base(gadgetBase, parent)
    {
      GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);

      InitializeView();
    }

    protected override void InitializeView()
    {
      base.InitializeView();
      // The image must exist before UpdateImage runs, because that method writes straight into
      // m_Part_Image.
      m_Part_Image =
        new ImageView(new RALROVO.SharkPLC.IDE.HmiData.Image());

      // set image source depending on "DisplayIcons" property
      UpdateImage();

      m_Part_Image.Top = Top;
      m_Part_Image.Left = Left;
      m_Part_Image.Width = Width;
      m_Part_Image.Height = Height;
      m_Part_Image.MetadataName = Name;
      m_Part_Image.MetadataTooltip = Tooltip;
      m_Part_Image.GadgetName = WrappedItem.TypeId;
      View = m_Part_Image;
      GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
    }

    /// <summary>
    /// Reads DisplayIcons from the wrapped gadget and applies the matching shared bitmap. For
    /// example, true selects the Icons image and false the NoIcons image.
    /// </summary>
    private void UpdateImage()
    {
      var image = EwMkGadgetProperties.DisplayIconsProperty.Get(WrappedItem)
        ? m_VerticalAnalogSetterBitmapImage_Icons
        : m_VerticalAnalogSetterBitmapImage_NoIcons;

      m_Part_Image.SetImageSource(image);
    }

    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
      base.OnWrappedItemPropertyChanged(propertyName);

      // Ignores changes that come before View is assigned; InitializeView reads the current
      // values, including DisplayIcons, when it builds the image.
      if (View == null)
      {
        return;
      }
      else if (propertyName.Equals(ItemProperties.NameProperty.Name))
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
      else if (propertyName.Equals(EwMkGadgetProperties.DisplayIconsProperty.Name))
      {
        // Toggling DisplayIcons only swaps the bitmap source; the view is not rebuilt.
        UpdateImage();
      }
    }

    #region Private fields

    /// <summary>
    /// These fields are static readonly, so each bitmap is loaded once when the type is first used,
    /// and every setter view reuses the same two instances.
    /// </summary>
    private static readonly BitmapImage m_VerticalAnalogSetterBitmapImage_Icons = BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/verticalAnalogSetter_45x180_Icons.png");
    private static readonly BitmapImage m_VerticalAnalogSetterBitmapImage_NoIcons = BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/verticalAnalogSetter_45x180_NoIcons.png");

    private ImageView m_Part_Image;

    #endregion Private fields
  }
}
