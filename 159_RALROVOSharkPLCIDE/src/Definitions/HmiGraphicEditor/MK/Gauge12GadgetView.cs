/*
 * Builds the editor visual for the "ew_Gauge12" gadget: a rounded background rectangle and a gauge
 * image, both held in one layout panel that becomes the gadget's View. The second constructor
 * turns on the gadget border for the wrapped item and then builds the parts through
 * InitializeView, which also turns on automatic size updating. After that,
 * OnWrappedItemPropertyChanged copies name, tooltip, size and position changes from the wrapped
 * item onto the panel.
 */
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using System;
using System.Windows;

using RALROVO.Controls.Wpf;

using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiEditor.MK;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
  public class Gauge12GadgetView : GadgetBaseView
  {
    /// <summary>
    /// These parts are created in InitializeView. The property handler writes only to the layout
    /// panel.
    /// </summary>
    private RectangleView m_Part_BackgroundRectangle;
    private ImageView m_Part_Image;
    private LayoutPanelView m_Part_LayoutPanel;
  
    /// <summary>
    /// Creates a standard instance of this view using default properties
    /// </summary>
    /// <param name="parent">The parent item where this item belongs to</param>
    public Gauge12GadgetView(Object parent) :
      this(new GadgetBase("ew_Gauge12"), parent)
    {
    }

    /// <summary>
    /// Creates an instance of this view inside the given hmi definition
    /// </summary>
    /// <param name="gadgetBase">The wrapped item</param>
    /// <param name="parent">The parent item where this item belongs to</param>
    public Gauge12GadgetView(GadgetBase gadgetBase, Object parent) :
      base(gadgetBase, parent)
    {
      // The border flag is stored on the wrapped item before the parts are built, so it is already
      // set when InitializeView runs.
      GadgetProperties.ShowGadgetBorderProperty.Set(base.WrappedItem, true);
      this.InitializeView();
    }

    protected override void InitializeView()
    {
      base.InitializeView();

      // Background is set before the rectangle is created because the rectangle's fill brush is
      // taken from it.
      Background = ColorsMK.GadgetBackground;

      #region Initialize View Parts
      m_Part_BackgroundRectangle = new RectangleView(new RALROVO.SharkPLC.IDE.HmiData.Rectangle());      

      m_Part_BackgroundRectangle.Fill = GadgetBaseView.GetBrush(this.Background);
      m_Part_BackgroundRectangle.HorizontalAlignment = HorizontalAlignment.Stretch;
      m_Part_BackgroundRectangle.VerticalAlignment = VerticalAlignment.Stretch;
      m_Part_BackgroundRectangle.CornerRadius = 5;

      m_Part_Image = new ImageView(new RALROVO.SharkPLC.IDE.HmiData.Image());
      m_Part_Image.SetImageSource(BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/gauge12_180x120.png"));
      m_Part_Image.HorizontalAlignment = HorizontalAlignment.Stretch;
      m_Part_Image.VerticalAlignment = VerticalAlignment.Stretch;

      m_Part_LayoutPanel = new LayoutPanelView(new RALROVO.SharkPLC.IDE.HmiData.LayoutPanel());
      // The panel starts with the gadget's current geometry. Later changes reach it only through
      // OnWrappedItemPropertyChanged.
      m_Part_LayoutPanel.Top = base.Top;
      m_Part_LayoutPanel.Left = base.Left;
      m_Part_LayoutPanel.Width = base.Width;
      m_Part_LayoutPanel.Height = base.Height;
      // The rectangle is added first and the image second.
      m_Part_LayoutPanel.AddChild(m_Part_BackgroundRectangle);
      m_Part_LayoutPanel.AddChild(m_Part_Image);

      m_Part_LayoutPanel.GadgetName = base.WrappedItem.TypeId;
      m_Part_LayoutPanel.MetadataName = base.Name;
      m_Part_LayoutPanel.MetadataTooltip = base.Tooltip;

      base.View = m_Part_LayoutPanel;


      #endregion

      GadgetProperties.AutoUpdateSizeProperty.Set(base.WrappedItem, true);
    }

    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
      base.OnWrappedItemPropertyChanged(propertyName);
      // A null View means InitializeView has not yet assigned the panel, so the change is skipped.
      // The base handling above still runs.
      if (this.View == null)
        return;

      // Each branch copies one property onto the panel. For example, a Width change to 200 sets
      // the panel's Width to 200. Properties not listed here are not forwarded.
      if (propertyName.Equals(ItemProperties.NameProperty.Name))
      {
        m_Part_LayoutPanel.MetadataName = Name;
      }
      else if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
      {
        m_Part_LayoutPanel.MetadataTooltip = Tooltip;
      }
      else if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
      {
        m_Part_LayoutPanel.Width = base.Width;
      }
      else if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
      {
        m_Part_LayoutPanel.Height = base.Height;
      }
      else if (propertyName.Equals(GadgetProperties.TopProperty.Name))
      {
        m_Part_LayoutPanel.Top = Top;
      }
      else if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
      {
        m_Part_LayoutPanel.Left = Left;
      }
    }


  }
}
