/*
 * Read-only text view of key assets. Each asset is encoded with the given IEncodingStrategy and
 * the results are concatenated into an AvalonEdit TextDocument. The text is rebuilt whenever
 * Assets is set.
 */
using System.Collections.Generic;
using System.Text;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.Certificates;
using RALROVO.SharkPLC.IDE.Definitions.X509;
using ICSharpCode.AvalonEdit.Document;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class KeyDetailsView : ViewModelBase, IAssetDetails
    {
        readonly IEncodingStrategy m_Encoding;

        public IEnumerable<IX509Asset> Assets
        {
            get => m_Assets;

            set
            {
                ChangeProperty(ref m_Assets, value);
                UpdateDocument();
            }
        }

        public TextDocument Document { get; }

        IEnumerable<IX509Asset> m_Assets;

        public KeyDetailsView(IEnumerable<Key> assets, IEncodingStrategy encoding)
        {
            m_Encoding = encoding;
            // Document is still null here, so the setter's UpdateDocument returns early; the
            // explicit call after creating the document fills it.
            Assets = assets;
            Document = new TextDocument();
            // A limit of 0 keeps no undo history, so rebuilding the text does not pile up undo
            // steps.
            Document.UndoStack.SizeLimit = 0;
            UpdateDocument();
        }

        void UpdateDocument()
        {
            if (Document == null)
                return;

            var buffer = new StringBuilder();

            // Encodings are appended with no separator between assets; Assets must not be null at
            // this point.
            foreach (var asset in m_Assets)
                buffer.Append(asset.Encode(m_Encoding));

            Document.Text = buffer.ToString();
        }
    }
}
