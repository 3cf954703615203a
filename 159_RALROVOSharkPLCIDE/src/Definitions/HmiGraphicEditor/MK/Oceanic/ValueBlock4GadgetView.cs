/*
 * Shows a fixed bitmap as the design-time view of a value block gadget on the Oceanic HMI canvas.
 * The constructor marks the gadget bordered, then InitializeView builds an ImageView placed and
 * sized from the gadget's own geometry. Later edits to the wrapped gadget reach
 * OnWrappedItemPropertyChanged, which copies the changed name, tooltip, size or position onto that
 * image.
 */
using System.Windows;
using System.Windows.Controls;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using Image = RALROVO.SharkPLC.IDE.HmiData.Image;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.Oceanic
{
  public class ValueBlock4GadgetView : GadgetBaseView
  {
    /// <summary>
    /// Creates a new gadget model with this view's type id, for placing a new gadget; the other
    /// constructor wraps an existing model.
    /// </summary>
    public ValueBlock4GadgetView(object parent)
      : this(new GadgetBase("ew_ValueBlock4_Oceanic"), parent)
    {
    }

    public ValueBlock4GadgetView(GadgetBase gadgetBase, object parent)
      : base(gadgetBase, parent)
    {
      // The border flag is set before InitializeView runs, so any change notice this raises
      // arrives while View is still null and stops at the guard in OnWrappedItemPropertyChanged.
      GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
      InitializeView();
    }

    protected override void InitializeView()
    {
      base.InitializeView();
      m_Part_Image = new ImageView(new Image());
      m_Part_Image.SetImageSource(BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/valueBlock4_135x30.png"));
      m_Part_Image.Top = Top;
      m_Part_Image.Left = Left;
      m_Part_Image.Width = Width;
      m_Part_Image.Height = Height;
      m_Part_Image.MetadataName = Name;
      m_Part_Image.MetadataTooltip = Tooltip;
      m_Part_Image.GadgetName = WrappedItem.TypeId;
      // View is assigned only after the image is fully set up, so the property handler starts
      // mirroring changes only once there is a complete image to update.
      View = m_Part_Image;
      GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
    }

    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
      base.OnWrappedItemPropertyChanged(propertyName);

      // Changes that arrive before InitializeView has assigned View are dropped; the image reads
      // the current values when it is built.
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
        // Width and ObjectWidth are both set, so the image's layout size and object size stay
        // equal to the gadget's width; the height case does the same.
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

    #region Private Fields ...............................................................................................

    private ImageView m_Part_Image;

    #endregion Private Fields
  }
}
