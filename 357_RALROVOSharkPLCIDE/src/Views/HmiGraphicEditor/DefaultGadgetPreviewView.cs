/*
 * Builds a preview of a gadget's default style. The view creates a new layout panel sized to the
 * gadget and passes itself to the current style manager, which returns the preview parts. That
 * panel serves as both the displayed view and the HMI data. Width and height changes on the
 * wrapped gadget are copied to the panel, and the returned parts are disposed along with the view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
  public class DefaultGadgetPreviewView : GadgetBaseView
  {
    private LayoutPanelView m_Part_LayoutPanel;
    private List<DefaultGadgetPreviewPart> m_Parts;
    
    #region Properties

    public LayoutPanelView RootPanel
    {
      get { return m_Part_LayoutPanel; }
    }

    public LayoutPanelView CurrentPanel { get; set; }

    #endregion  // Properties

    #region CTor

    public DefaultGadgetPreviewView(GadgetBase gadgetBase, object parent)
      : base(gadgetBase, parent)
    {
      InitializeView();
    }

    #endregion
    
    /// <summary>The preview's panel with the parts the style composes.</summary>
    public override HmiElement GetHmiData() => m_Part_LayoutPanel.WrappedItem;

    protected override void InitializeView()
    {
      base.InitializeView();

      m_Part_LayoutPanel = new LayoutPanelView(new LayoutPanel());
      m_Part_LayoutPanel.Width = Width;
      m_Part_LayoutPanel.Height = Height;

      // The style manager receives this view after the root panel exists but before CurrentPanel
      // is reset and View is assigned.
      m_Parts = GadgetStyleManager.Current.ComposeDefaultGadgetPreview(this);

      // Whatever CurrentPanel was left pointing at during composition is cleared here.
      CurrentPanel = null;

      View = m_Part_LayoutPanel;
    }

    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
      base.OnWrappedItemPropertyChanged(propertyName);

      if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
      {
        m_Part_LayoutPanel.Width = Width;
      }

      if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
      {
        m_Part_LayoutPanel.Height = Height;
      }
    }

    protected override void OnDisposing()
    {
      base.OnDisposing();

      if (m_Parts != null)
      {
        // Parts are disposed front to back and removed one at a time. Nulling the list afterwards
        // makes a repeated dispose skip this block.
        while (m_Parts.Count > 0)
        {
          m_Parts[0].Dispose();
          m_Parts.RemoveAt(0);
        }

        m_Parts = null;
      }
    }
  }
}
