/*
 * Generic row view model for one state mapping in the dialog, holding its text, numeric value,
 * display order and a validation message. The user edits UnparsedValue, and SetUnparsedValue
 * normalizes the decimal separator, then parses the text. A successful parse updates Value; a
 * failed one only sets ErrorMessage, so Value keeps its last valid number. Derived classes turn
 * Text and Value back into a mapping through GetStateMapping.
 */
using System.Globalization;
using RALROVO.ApplicationModel;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public abstract class StateMappingViewBase<TMapping> : ViewModelBase, ISelectable, IOrderIndex
        where TMapping : StateMapping
    {
        private string m_Text;
        private decimal m_Value;
        private string m_ErrorMessage;
        private string m_UnparsedValue;
        private int m_OrderIndex;

        public string Text
        {
            get => m_Text;
            set => DoPropertyChange(ref m_Text, nameof(Text), value);
        }

        public decimal Value
        {
            get => m_Value;
            set => DoPropertyChange(ref m_Value, nameof(Value), value);
        }

        public string ErrorMessage
        {
            get => m_ErrorMessage;
            set => DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value);
        }

        public string UnparsedValue
        {
            get => m_UnparsedValue;
            set => SetUnparsedValue(value);
        }

        public int OrderIndex
        {
            get => m_OrderIndex;
            set => DoPropertyChange(ref m_OrderIndex, nameof(OrderIndex), value);
        }

        public StateMappingViewBase(TMapping stateMapping, int orderIndex = 0)
        {
            // The fields are assigned directly, so construction raises no change notifications.
            m_Text = stateMapping.Text;
            m_Value = stateMapping.Value;
            // decimal.ToString() formats with the current culture, so the initial text uses the
            // same separator that SetUnparsedValue expects.
            m_UnparsedValue = m_Value.ToString();
            m_OrderIndex = orderIndex;
        }

        public abstract TMapping GetStateMapping();

        private void SetUnparsedValue(string value)
        {
            if (!string.Equals(m_UnparsedValue, value))
            {
                RaisePropertyChanging(nameof(UnparsedValue));

                string newValue = value ?? string.Empty;
                string numberDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

                // Example: in a culture whose separator is a comma, "3.5" becomes "3,5". Any other
                // separator leaves the text unchanged.
                if (numberDecimalSeparator == ".")
                {
                    newValue = newValue.Replace(',', '.');
                }
                else if (numberDecimalSeparator == ",")
                {
                    newValue = newValue.Replace('.', ',');
                }

                m_UnparsedValue = newValue;

                // A trailing separator such as "3," is rejected explicitly. Parsing uses the
                // current culture.
                if (newValue.EndsWith(numberDecimalSeparator) || !decimal.TryParse(newValue, out decimal value2))
                {
                    ErrorMessage = SH.Format(GT._("Invalid value {0}"), m_UnparsedValue);
                }
                else
                {
                    Value = value2;
                    ErrorMessage = null;
                }

                // The Changing/Changed pair brackets the whole update, including any Value and
                // ErrorMessage notifications raised inside it.
                RaisePropertyChanged(nameof(UnparsedValue));
            }
        }

        /// <summary>
        /// Example: Value 2 and Text "Run" give "2: Run".
        /// </summary>
        public override string ToString() => $"{Value}: {Text}";
    }
}
