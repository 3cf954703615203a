/*
 * Builds a printable copy of a function block diagram and wraps it in a flow-document block for
 * printing. The first call creates a print-only editor, strips its tool layers, margins, scroll
 * bars and interaction, and caches the result in a `BlockUIContainer`. Later calls reuse that
 * cached diagram. Every call re-applies a uniform scale so the graph's stored bounds fit the
 * available page size.
 */
namespace RALROVO.SharkPLC.IDE.Views.FbdEditor
{
  using System;
  using System.Linq;

  using System.Windows;
  using System.Windows.Media;

  using RALROVO.ApplicationModel;
  using RALROVO.ApplicationModel.View;
  using RALROVO.Diagrams.Wpf;
  using RALROVO.Diagrams.Wpf.VisualStates;
  using RALROVO.Diagrams.Graphs.Wpf;
  using RALROVO.SharkPLC.IDE.Definitions.FbdModel;

  using Block = System.Windows.Documents.Block;
  using Size = System.Windows.Size;

  public class FbdPrintableView : ModelViewModel<FbdGraph>, IPrintable
  {
    /// <summary>
    /// Cached print container; when it is non-null, its `Child` is the prepared `DiagramComponent`
    /// reused by later calls.
    /// </summary>
    private System.Windows.Documents.BlockUIContainer m_Block = null;

    public FbdPrintableView(FbdGraph model)
      : base("printableview", model)
    {

    }

    #region IPrintable Members

    public Block GetPrintBlock(Size availableSize)
    {
      DiagramComponent diagram = null;

      if (m_Block == null)
      {
        // Only the editor's diagram control is kept; the rest of the editor is used just to build
        // it in print mode.
        var editor = new FbdEditor(WrappedItem, ForPrint: true);

        diagram = editor.dgMain;

        diagram.ToolOverlay.Children.Clear();
        diagram.ToolUnderlay.Children.Clear();

        diagram.ZoomedTreeMargins = new Thickness(0);
        diagram.ScrollViewer.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
        diagram.ScrollViewer.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;

        diagram.DiagramInteraction = null; // kill all interaction
      }
      else { diagram = m_Block.Child as DiagramComponent; }

      diagram.TreeSizeToElements = true;
      diagram.IsHitTestVisible = false;


      // Recomputed on every call, so a changed model or page size rescales the reused diagram.
      var bounds = FbdEditorProperties.Bounds.Get(WrappedItem);

      // Uniform fit-to-page factor: an available 600×800 against bounds 1200×400 gives min(0.5, 2)
      // = 0.5, so the wider side decides.
      var scale = Math.Min(availableSize.Width / bounds.Width, availableSize.Height / bounds.Height);

      // A `LayoutTransform` rather than a `RenderTransform` is used, so layout measures the scaled
      // size and the block occupies the shrunk area on the page.
      var group = new TransformGroup();
      group.Children.Add(new ScaleTransform(scale, scale));

      ((DependencyObject)diagram.ScrollViewer.Content).SetValue(FrameworkElement.LayoutTransformProperty,
        group);


      // Link geometry is recomputed once the diagram is loaded into the print visual tree, because
      // link views need their laid-out nodes to route correctly.
      diagram.Loaded += (s, a) =>
        {
          // update geometry of all links
          var g = Graph.GetGraph(diagram);
          foreach (var el in WrappedItem.Links)
          {
            g.GetViewFor(el).UpdateGeometry(null);
          }
        };

      if (m_Block == null)
      {
        // `BreakPageBefore` makes the diagram start on a fresh page.
        m_Block = new System.Windows.Documents.BlockUIContainer(diagram)
          {
            BreakPageBefore = true
          };
      }
      return m_Block;
    }

    #endregion
  }
}
