using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Written from its caller (the Print command, SolutionCommandImpl): one printable code
    /// unit of the print dialog's list: its view, name and full name, and whether it is printed
    /// (checked; the active document's unit starts checked).
    /// </summary>
    public class PrintItem : PropertyChangedNotifierBase
    {
        private bool m_Print;

        public PrintItem(object item, string name, string fullName, bool print)
        {
            Item = item;
            Name = name;
            FullName = fullName;
            m_Print = print;
        }

        public object Item { get; private set; }

        public string Name { get; private set; }

        public string FullName { get; private set; }

        public bool Print
        {
            get { return m_Print; }
            set { DoPropertyChange(ref m_Print, "Print", value); }
        }
    }
}
