/*
 * A placeholder preview row that stands for a blank LCD line. It has no entry and no overlap, and
 * its text is a row of dots as long as the last length passed to UpdateOverlap. One static
 * instance serves every blank row, so that length is shared by all of them.
 */
namespace RALROVO.SharkPLC.IDE.HmiEditor.Views
{
    using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;

    public class EmptyHmiTextEditorPreviewView : IHmiTextEditorPreviewView
    {
        /// <summary>
        /// This shared instance fills padding rows and missing neighbours in HmiEditorPreviewView.
        /// </summary>
        public static EmptyHmiTextEditorPreviewView Empty = new EmptyHmiTextEditorPreviewView();

        public string FullFormattingStringLcd
        {
            get
            {
                return m_DummyString;
            }
        }

        private int m_MaxLength;
        private string m_DummyString;

        public HmiTextMenuEntry PreviewedEntry
        {
            get
            {
                return null;
            }
        }

        public string Overlap
        {
            get
            {
                return null;
            }
        }

        public bool IsMoved { get; set;}

        /// <summary>
        /// Sets only maxlength and updates dummy string
        /// </summary>
        public void UpdateOverlap(int newMaxLength)
        {
            // The initial length is 0, so a call with 0 changes nothing and the text stays null
            // until a nonzero length arrives.
            if (m_MaxLength != newMaxLength)
            {
                m_MaxLength = newMaxLength;

                m_DummyString = new string('.', m_MaxLength);
            }
        }
    }
}
