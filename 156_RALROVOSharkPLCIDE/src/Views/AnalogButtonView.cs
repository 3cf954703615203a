/*
 * Wraps one analog-button entry as an editable row. Text, Value and OrderIndex raise change
 * notifications through DoPropertyChange. GetAnalogButton turns the row back into an entry.
 * OrderIndex stays in the row and only decides where the dialog places the entry.
 */
namespace RALROVO.SharkPLC.IDE.Views
{
    using ApplicationModel;
    using Definitions.LibraryModel;

    public class AnalogButtonView : ViewModelBase, ISelectable, IOrderIndex
    {
        #region Fields

        private string m_Text;
        private double m_Value;
        private int m_OrderIndex;

        #endregion

        #region Properties

        public string Text
        {
            get { return m_Text; }
            set { DoPropertyChange(ref m_Text, "Text", value); }
        }

        public double Value
        {
            get { return m_Value; }
            set { DoPropertyChange(ref m_Value, "Value", value); }
        }

        public int OrderIndex
        {
            get { return m_OrderIndex; }
            set { DoPropertyChange(ref m_OrderIndex, "OrderIndex", value); }
        }

        #endregion

        #region Ctors

        /// <summary>
        /// Copies Text and Value from the entry. The position comes from the caller, which the
        /// dialog sets to the entry's index in its source array.
        /// </summary>
        public AnalogButtonView(AnalogButton analogButton, int orderIndex = 0)
        {
            m_Text = analogButton.Text;
            m_Value = analogButton.Value;
            m_OrderIndex = orderIndex;
        }

        /// <summary>
        /// A row created for a new button starts with Value 0.
        /// </summary>
        public AnalogButtonView(string text, int orderIndex = 0)
        {
            m_Text = text;
            m_Value = 0;
            m_OrderIndex = orderIndex;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds a fresh entry on each call. OrderIndex is not carried into it.
        /// </summary>
        public AnalogButton GetAnalogButton()
        {
            return new AnalogButton()
            {
                Text = Text,
                Value = Value
            };
        }

        #endregion
    }
}
