/*
 * Bindable name entry for one bit, holding a fixed index and an editable value whose changes raise
 * property-change notifications.
 */
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Utility;
using RALROVO.Core.Persistence.Xml.Attributes;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class UserFriendlyNameView : PropertyChangedNotifierBase
    {
        private string m_Value;

        public int Index { get;  private set;}

        public string Value
        {
            get { return m_Value; }
            set { DoPropertyChange(ref m_Value, nameof(Value), value); }
        }

        /// <summary>
        /// value defaults to null, which is used for bits that have no existing name.
        /// </summary>
        public UserFriendlyNameView(int index, string value=default(string))
        {
            Index = index;
            Value = value;
        }
       
    }

   
}
