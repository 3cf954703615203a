using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiEditor.MK;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using System.Windows.Media;
using System.Windows;
using System;
namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
  public class SchedulerRealGadgetView : GadgetBaseView
  {
    private RectangleView m_Part_BackgroundRectangle;
    private ImageView m_Part_Image;
    private LayoutPanelView m_Part_LayoutPanel;

    public SchedulerRealGadgetView(object parent)
      : this(new GadgetBase("ew_SchedulerReal"), parent)
    {
    }

    public SchedulerRealGadgetView(GadgetBase gadgetBase, object parent)
      : base(gadgetBase, parent)
    {
      GadgetProperties.ShowGadgetBorderProperty.Set(base.WrappedItem, true);
      this.InitializeView();
    }

    protected override void InitializeView()
    {
      base.InitializeView();
      base.Background = ColorsMK.GadgetBackground;
      this.m_Part_BackgroundRectangle = new RectangleView(new Rectangle());
      this.m_Part_BackgroundRectangle.Fill = GetBrush(this.Background);
      this.m_Part_BackgroundRectangle.HorizontalAlignment = HorizontalAlignment.Stretch;
      this.m_Part_BackgroundRectangle.VerticalAlignment = VerticalAlignment.Stretch;
      this.m_Part_BackgroundRectangle.CornerRadius = 5;
      this.m_Part_Image = new ImageView(new Image());
      this.m_Part_Image.SetImageSource(RALROVO.Controls.Wpf.BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/scheduler_480x210.png"));
      this.m_Part_Image.HorizontalAlignment = HorizontalAlignment.Stretch;
      this.m_Part_Image.VerticalAlignment = VerticalAlignment.Stretch;
      this.m_Part_LayoutPanel = new LayoutPanelView(new LayoutPanel());
      this.m_Part_LayoutPanel.Top = this.Top;
      this.m_Part_LayoutPanel.Left = this.Left;
      this.m_Part_LayoutPanel.Width = this.Width;
      this.m_Part_LayoutPanel.Height = this.Height;
      this.m_Part_LayoutPanel.AddChild((IHmiElementView) this.m_Part_BackgroundRectangle);
      this.m_Part_LayoutPanel.AddChild((IHmiElementView) this.m_Part_Image);
      this.m_Part_LayoutPanel.GadgetName = this.WrappedItem.TypeId;
      this.m_Part_LayoutPanel.MetadataName = this.Name;
      this.m_Part_LayoutPanel.MetadataTooltip = this.Tooltip;
      this.View = (IHmiElementView) this.m_Part_LayoutPanel;
      GadgetProperties.AutoUpdateSizeProperty.Set(this.WrappedItem, true);
    }

    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
      base.OnWrappedItemPropertyChanged(propertyName);
      if (this.View == null)
        return;
      if (propertyName.Equals(ItemProperties.NameProperty.Name))
        this.m_Part_LayoutPanel.MetadataName = this.Name;
      if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
        this.m_Part_LayoutPanel.MetadataTooltip = this.Tooltip;
      if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
        this.m_Part_LayoutPanel.Width = this.Width;
      if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
        this.m_Part_LayoutPanel.Height = this.Height;
      if (propertyName.Equals(GadgetProperties.TopProperty.Name))
        this.m_Part_LayoutPanel.Top = this.Top;
      if (!propertyName.Equals(GadgetProperties.LeftProperty.Name))
        return;
      this.m_Part_LayoutPanel.Left = this.Left;
    }
  }
}
