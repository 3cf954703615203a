using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Written from its caller (the Print command, SolutionCommandImpl) and the page
    /// converters beside it (PageMarginBitmapSourceConverter, PageOrientationBitmapSourceConverter):
    /// the code units to print (checked in a list) laid out in one document, page by page, with a
    /// page margin (PageMargin's None/Narrow/Normal/Wide) and orientation. Whenever an item is checked
    /// or unchecked, or the page changes, the caller's update brings the document's blocks in line
    /// with the checked items for the page's content size. OK prints the document through the
    /// system's print dialog; it can be confirmed while any item is checked.
    /// </summary>
    public class PrintDialog : DialogLogicBase<FlowDocument>
    {
        private readonly Action<BlockCollection, IEnumerable<PrintItem>, Size> m_UpdateBlocks;
        private readonly Size m_PrintableArea;
        private PageMargin m_PageMargin = PageMargin.Normal;
        private PageOrientation m_PageOrientation = PageOrientation.Portrait;

        public PrintDialog(Func<PrintDialog, IEnumerable<PrintItem>> items, Action<BlockCollection, IEnumerable<PrintItem>, Size> updateBlocks)
        {
            m_UpdateBlocks = updateBlocks;
            var systemDialog = new System.Windows.Controls.PrintDialog();
            m_PrintableArea = new Size(systemDialog.PrintableAreaWidth, systemDialog.PrintableAreaHeight);

            Document = new FlowDocument();
            Items = items(this).ToArray();
            foreach (var item in Items)
                item.PropertyChanged += (s, e) => UpdateDocument();
            UpdateDocument();
        }

        public PrintItem[] Items { get; private set; }

        public FlowDocument Document { get; private set; }

        public PageMargin[] PageMargins { get; } = { PageMargin.None, PageMargin.Narrow, PageMargin.Normal, PageMargin.Wide };

        public PageOrientation[] PageOrientations { get; } = { PageOrientation.Portrait, PageOrientation.Landscape };

        public PageMargin PageMargin
        {
            get { return m_PageMargin; }
            set { if (DoPropertyChange(ref m_PageMargin, "PageMargin", value)) UpdateDocument(); }
        }

        public PageOrientation PageOrientation
        {
            get { return m_PageOrientation; }
            set { if (DoPropertyChange(ref m_PageOrientation, "PageOrientation", value)) UpdateDocument(); }
        }

        /// <summary>Shows the dialog; OK prints the document under the title.</summary>
        public void Show(string title)
        {
            DialogLogicExtension.Show<FlowDocument>(this, title, document =>
            {
                var systemDialog = new System.Windows.Controls.PrintDialog();
                if (systemDialog.ShowDialog() == true)
                    systemDialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, title);
            }, null, GT._("Print"));
        }

        private void UpdateDocument()
        {
            var landscape = PageOrientation == PageOrientation.Landscape || PageOrientation == PageOrientation.ReverseLandscape;
            var page = landscape ? new Size(m_PrintableArea.Height, m_PrintableArea.Width) : m_PrintableArea;
            var margin = PageMargin.Margin;
            var content = new Size(Math.Max(0, page.Width - margin.Left - margin.Right), Math.Max(0, page.Height - margin.Top - margin.Bottom));

            Document.PageWidth = page.Width;
            Document.PageHeight = page.Height;
            Document.PagePadding = margin;
            Document.ColumnWidth = content.Width;

            m_UpdateBlocks(Document.Blocks, Items, content);

            Result = Document;
            HasResult = Items.Any(i => i.Print);
        }
    }
}
