/*
 * Stands in for a preview row with no menu entry behind it. It shows dots across the current LCD
 * width and reports no entry and no overflow text. A single shared instance serves every empty
 * row, so a width change shows in all of them at once.
 */
namespace RALROVO.SharkPLC.IDE.Views.HmiEditor
{
    public class EmptyHmiTextEditorPreviewView : IHmiTextEditorPreviewView
    {
        int m_MaxLength;
        string m_DummyString;

        public string FullFormattingStringLcd
        {
            get { return m_DummyString; }
        }

        public Definitions.HmiEditor.HmiTextMenuEntry PreviewedEntry
        {
            get { return null; }
        }

        public string Overlap
        {
            get { return null; }
        }

        public bool IsMoved { get; set; }

        public void UpdateOverlap(int length)
        {
        }

        /// <summary>
        /// The dots are rebuilt only when the width changes; for example, 20 gives twenty dots. The
        /// string stays null until a width other than 0 arrives, because both fields start at 0 and
        /// null.
        /// </summary>
        public void UpdateDummyText(int newMaxLength)
        {
            if (m_MaxLength != newMaxLength)
            {
                m_MaxLength = newMaxLength;
                m_DummyString = new string('.', m_MaxLength);
            }
        }

        public static EmptyHmiTextEditorPreviewView Instance = new EmptyHmiTextEditorPreviewView();
    }
}
