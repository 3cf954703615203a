/*
 * Draws the 12-hour digital clock gadget in the HMI editor as a single bitmap. The constructor
 * turns on the gadget border on the wrapped model and then runs InitializeView. That method builds
 * an image view from a resource picture, copies the gadget's position, size, name, tooltip and
 * type id onto it, and makes it the View. Later, changes to those properties on the wrapped model
 * are pushed onto the same image view through OnWrappedItemPropertyChanged.
 */
using System;
using System.Runtime.Serialization;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf;

using RALROVO.SharkPLC.IDE.HmiData;


using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;


namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.Oceanic
{
  [Serializable]
  [DataContract(IsReference = true)]
  public class DigitalClock12hGadgetView : GadgetBaseView
  {
         private ImageView m_Part_Image;     
           
    /// <summary>
    /// The parameterless path makes its own gadget model with this type id, then runs the same
    /// setup as the two-argument constructor.
    /// </summary>
    public DigitalClock12hGadgetView(object parent)
      : this(new GadgetBase("ew_DigitalClock12h_Oceanic"), parent)
    {
    }

    public DigitalClock12hGadgetView(GadgetBase gadgetBase, object parent)
      : base(gadgetBase, parent)
    {
      // Border display is stored on the wrapped model as a gadget property, ahead of building the
      // view.
      GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);

        InitializeView();
    }

    protected override void InitializeView()
    {
      base.InitializeView();

      // Each call wraps a new Image control, replacing whatever image view the field referred to.
      m_Part_Image = new ImageView(new Image());                    
      
      m_Part_Image.SetImageSource(BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/digitalClock12h_165x45.png"));

      // These copies give the image its initial placement and metadata; nothing here watches for
      // later edits.
      m_Part_Image.Top = Top;
      m_Part_Image.Left = Left;
      m_Part_Image.Width = Width;
      m_Part_Image.Height = Height;
      m_Part_Image.MetadataName = Name;
      m_Part_Image.MetadataTooltip = Tooltip;
      m_Part_Image.GadgetName = WrappedItem.TypeId; 

       // The property-change handler returns early while View is null, so forwarding starts only
       // after this assignment.
       View = m_Part_Image;               
      
      // Auto size updating is switched on for the wrapped model once its view exists.
      GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
      }

    /// <summary>
    /// After the base handler, only the one property named in propertyName is copied to the image
    /// view; other names leave it unchanged.
    /// </summary>
    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
      base.OnWrappedItemPropertyChanged(propertyName);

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
            // Width and ObjectWidth are kept equal on a width change, and height does the same
            // with ObjectHeight.
            m_Part_Image.Width = Width;
            m_Part_Image.ObjectWidth = Width;    
      }
      
      else if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
      {
            m_Part_Image.Height = Height;  
            m_Part_Image.ObjectHeight = Height; 
            
              }
      
      else if (propertyName.Equals(GadgetProperties.TopProperty.Name))
            m_Part_Image.Top = Top;  
      
      else if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
            m_Part_Image.Left = Left;
    }
  }
}
