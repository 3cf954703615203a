/*
 * Wraps one language and text pair as an observable list entry that the dialog can sort by
 * OrderIndex. Each setter raises a change notification through DoPropertyChange. The LanguageText
 * constructor copies that object's Language and Text, and the order index defaults to 0.
 */
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;


namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
    public class LanguageTextView : ViewModelBase, ISelectable, IOrderIndex
    {
        public string Language
        {
            get { return m_Language; }
            set { DoPropertyChange(ref m_Language, "Language", value); }
        }

        public string Text
        {
            get { return m_Text; }
            set { DoPropertyChange(ref m_Text, "Text", value); }
        }
        public int OrderIndex
        {
            get { return m_OrderIndex; }
            set { DoPropertyChange(ref m_OrderIndex, "OrderIndex", value); }
        }

        public LanguageTextView(LanguageText languageText, int orderIndex = 0) : this(languageText.Language, languageText.Text, orderIndex)
        {   
        }
        public LanguageTextView(string language, string text, int orderIndex = 0)
        {
            m_Language = language;
            m_Text = text;
            m_OrderIndex = orderIndex;
        }

        public string GetString()
        {
            return ToString();
        }

        public override string ToString()
        {
            // Produces for example "[en]Start" for Language "en" and Text "Start". GetString
            // returns this same string.
            return string.Format("[{0}]{1}", this.Language, this.Text);
        }

        private string m_Language;
        private string m_Text;
        private int m_OrderIndex;
    }
}
