using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using System;
using System.Windows;
namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
  public class RoomTemperatureIndicatorGadgetView : GadgetBaseView
  {
    private ImageView m_Part_Image;

    public RoomTemperatureIndicatorGadgetView(object parent)
      : this(new GadgetBase("ew_RoomTemperatureIndicator"), parent)
    {
    }

    public RoomTemperatureIndicatorGadgetView(GadgetBase gadgetBase, object parent)
      : base(gadgetBase, parent)
    {
      GadgetProperties.ShowGadgetBorderProperty.Set(base.WrappedItem, true);
      this.InitializeView();
    }

    protected override void InitializeView()
    {
      base.InitializeView();
      this.m_Part_Image = new ImageView(new Image());
      this.m_Part_Image.SetImageSource(RALROVO.Controls.Wpf.BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/roomTemperatureIndicator_120x120.png"));
      this.m_Part_Image.Top = this.Top;
      this.m_Part_Image.Left = this.Left;
      this.m_Part_Image.Width = this.Width;
      this.m_Part_Image.Height = this.Height;
      this.m_Part_Image.MetadataName = this.Name;
      this.m_Part_Image.MetadataTooltip = this.Tooltip;
      this.m_Part_Image.GadgetName = base.WrappedItem.TypeId;
      this.View = (IHmiElementView) this.m_Part_Image;
      GadgetProperties.AutoUpdateSizeProperty.Set(this.WrappedItem, true);
    }

    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
      base.OnWrappedItemPropertyChanged(propertyName);
      if (this.View == null)
        return;
      if (propertyName.Equals(ItemProperties.NameProperty.Name))
        this.m_Part_Image.MetadataName = this.Name;
      if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
        this.m_Part_Image.MetadataTooltip = this.Tooltip;
      if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
      {
        this.m_Part_Image.Width = this.Width;
        this.m_Part_Image.ObjectWidth = this.Width;
      }
      if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
      {
        this.m_Part_Image.Height = this.Height;
        this.m_Part_Image.ObjectHeight = this.Height;
      }
      if (propertyName.Equals(GadgetProperties.TopProperty.Name))
        this.m_Part_Image.Top = this.Top;
      if (!propertyName.Equals(GadgetProperties.LeftProperty.Name))
        return;
      this.m_Part_Image.Left = this.Left;
    }
  }
}
