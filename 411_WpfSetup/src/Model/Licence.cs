/*
 * Holds a licence's name, display name and prefix as three plain settable strings, filled by the
 * constructor in that order, with no validation or change notification.
 */
using WpfSetup.Helpers;

namespace WpfSetup.Model
{
    public class Licence
    {
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private string _DisplayName;
        public string DisplayName
        {
            get { return _DisplayName; }
            set { _DisplayName = value; }
        }

        private string _Prefix;
        public string Prefix
        {
            get { return _Prefix; }
            set { _Prefix = value; }
        }

        public Licence(string name, string displayName, string prefix)
        {
            Name = name;
            DisplayName = displayName;
            Prefix = prefix;
        }
    }
}
