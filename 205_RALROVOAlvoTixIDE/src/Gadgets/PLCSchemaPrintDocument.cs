using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;

using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
    /// <summary>
    /// Print job for one schema: its pages are the page grid of the schema's print layout data
    /// (left to right, then down), each drawn by a print layout view of the document at the
    /// layout's scale inside the page margins, with the page frame and number in the decoration
    /// margins when PrintDecors is set.
    /// </summary>
    class PLCSchemaPrintDocument : ISchemaPrintDocument
    {
        #region Интерфейс ISchemaPrintDocument

        private PLCSchemaDocument m_Document = null;
        public PLCSchemaDocument Document
        {
            get { return m_Document; }
        }

        private PLCSchemaPrintLayoutData m_LayoutInfo = null;
        public PLCSchemaPrintLayoutData LayoutInfo
        {
            get { return m_LayoutInfo; }
        }

        private PrintDocument m_PrintDocument = new PrintDocument();
        private PageView m_View;
        private int m_Page;

        public PLCSchemaPrintDocument(PLCSchemaDocument doc)
        {
            m_Document = doc;
            m_LayoutInfo = doc.SchemaPrintLayoutData;
            PrintDecors = true;
            m_PrintDocument.BeginPrint += BeginPrint;
            m_PrintDocument.QueryPageSettings += QueryPageSettings;
            m_PrintDocument.PrintPage += PrintDocumentPage;
            m_PrintDocument.EndPrint += EndPrint;
        }

        public int PagesCount
        {
            get { return m_LayoutInfo.HorizontalPagesCount * m_LayoutInfo.VerticalPagesCount; }
        }

        public void Print()
        {
            m_PrintDocument.Print();
        }

        public void PrintPreview()
        {
            using (PrintPreviewDialog dlg = new PrintPreviewDialog())
            {
                dlg.Document = m_PrintDocument;
                dlg.ShowDialog();
            }
        }

        public void BeginPrint(object sender, PrintEventArgs e)
        {
            m_Page = 0;
        }

        public void EndPrint(object sender, PrintEventArgs e)
        {
            m_Page = 0;
        }

        // every page has the layout's paper, orientation and margins
        public void QueryPageSettings(object sender, QueryPageSettingsEventArgs e)
        {
            e.PageSettings.PaperSize = PLCSchemaPrintLayoutData.PagePrintSize;
            e.PageSettings.Landscape = m_LayoutInfo.PageLandscapeOrientation;
            e.PageSettings.Margins = PLCSchemaPrintLayoutData.PagePrintMargins;
        }

        // the page m_Page of the grid, in hundredths of an inch (the printer graphics' unit)
        public void PrintDocumentPage(object sender, PrintPageEventArgs e)
        {
            Graphics g = e.Graphics;
            // a printer's graphics may serve every page: the page's transform and clip are undone at its end
            System.Drawing.Drawing2D.GraphicsState state = g.Save();
            int columns = m_LayoutInfo.HorizontalPagesCount;
            SizeF page = m_LayoutInfo.DocumentPageLogUnitSize;
            PointF origin = m_LayoutInfo.DocumentTopLeft;
            RectangleF area = new RectangleF(origin.X + m_LayoutInfo.DocumentOffset.Width + m_Page % columns * page.Width,
                origin.Y + m_LayoutInfo.DocumentOffset.Height + m_Page / columns * page.Height, page.Width, page.Height);
            if (PrintDecors)
            {
                SizeF offset = m_LayoutInfo.PrintDecorationsInchOffset, size = m_LayoutInfo.PrintDecorationsInchSize;
                RectangleF frame = new RectangleF(offset.Width * 100, offset.Height * 100, size.Width * 100, size.Height * 100);
                g.DrawRectangle(Pens.Black, frame.X, frame.Y, frame.Width, frame.Height);
                g.DrawString((m_Page + 1) + " / " + PagesCount, SystemFonts.DefaultFont, Brushes.Black, frame.X + 5, frame.Y + 5);
            }
            SizeF at = m_LayoutInfo.DocumentPageInchOffset;
            float scale = 100 * m_LayoutInfo.PrintScale / m_LayoutInfo.ActualSchemaVisualAttributes.PrintingInchToLogUnitRatio;
            g.TranslateTransform(at.Width * 100, at.Height * 100);
            g.ScaleTransform(scale, scale);
            g.TranslateTransform(-area.X, -area.Y);
            g.SetClip(area);
            if (m_View == null)
                m_View = new PageView(m_Document);
            m_View.PaintPage(g, area);
            g.Restore(state);
            e.HasMorePages = ++m_Page < PagesCount;
        }

        public bool AutoFitOnPage
        {
            get { return m_LayoutInfo.AutoFitOnPage; }
            set { m_LayoutInfo.AutoFitOnPage = value; }
        }

        public bool PageLandscapeOrientation
        {
            get { return m_LayoutInfo.PageLandscapeOrientation; }
            set { m_LayoutInfo.PageLandscapeOrientation = value; }
        }

        public bool PrintDecors { get; set; }

        public float PrintScale
        {
            get { return m_LayoutInfo.PrintScale; }
            set { m_LayoutInfo.PrintScale = value; }
        }

        #endregion

        // the document's objects drawn as on a print layout view (without the editing decorations)
        private class PageView : PLCSchemaPrintLayoutView
        {
            public PageView(PLCSchemaDocument doc) : base(doc) { }

            public void PaintPage(Graphics g, RectangleF area)
            {
                PaintObjects(true, false, g, area);
            }
        }
    }
}
