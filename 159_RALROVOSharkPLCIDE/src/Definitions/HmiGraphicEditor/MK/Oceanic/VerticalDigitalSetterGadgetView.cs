/*
 * Shows a vertical digital setter gadget on the Oceanic HMI canvas as a single bitmap. The
 * constructor marks the gadget bordered and builds an ImageView placed and sized from the gadget's
 * geometry. After that, OnWrappedItemPropertyChanged copies each name, tooltip, size or position
 * change of the wrapped gadget onto the image.
 */
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.Oceanic
{
  public class VerticalDigitalSetterGadgetView : GadgetBaseView
  {
    public VerticalDigitalSetterGadgetView(object parent)
      : this(new GadgetBase("ew_VerticalDigitalSetter_Oceanic"), parent)
    {
    }

    /// <summary>
    /// Wraps an existing gadget model; the single-argument constructor passes in a new model
    /// created with this view's type id.
    /// </summary>
    public VerticalDigitalSetterGadgetView(GadgetBase gadgetBase, object parent)
      : base(gadgetBase, parent)
    {
      GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
      InitializeView();
    }

    protected override void InitializeView()
    {
      base.InitializeView();
      m_Part_Image = new ImageView(new RALROVO.SharkPLC.IDE.HmiData.Image());
      // The bitmap is looked up each time a view is initialized; nothing in this class caches it.
      m_Part_Image.SetImageSource(BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/verticalDigitalSetter_45x90.png"));
      m_Part_Image.Top = Top;
      m_Part_Image.Left = Left;
      m_Part_Image.Width = Width;
      m_Part_Image.Height = Height;
      m_Part_Image.MetadataName = Name;
      m_Part_Image.MetadataTooltip = Tooltip;
      m_Part_Image.GadgetName = WrappedItem.TypeId;
      // Assigning View last is what opens the null guard in OnWrappedItemPropertyChanged, so
      // updates only start once the image is complete.
      View = m_Part_Image;
      GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
    }

    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
      base.OnWrappedItemPropertyChanged(propertyName);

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
        // Width and ObjectWidth are set together, so the image's layout size and object size match
        // the gadget; the height case does the same.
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

    #region Private fields

    private ImageView m_Part_Image;

    #endregion Private fields
  }
}
