/*
 * Wraps one state mapping as an editable row. Value, text, transparency, both colors, the blink
 * flag and OrderIndex raise change notifications through DoPropertyChange. A transparent mapping
 * is edited with default colors. GetStateMapping turns the row back into a mapping and gives a
 * transparent row the system control colors instead of the edited ones. OrderIndex stays in the
 * row and only decides where the dialog places the mapping.
 */
namespace RALROVO.SharkPLC.IDE.Views
{
    using ApplicationModel;
    using Definitions.LibraryModel;
    using RALROVO.Controls.Wpf.Color;
    using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
    using System.Windows;

    public partial class StateMappingView : ViewModelBase, ISelectable, IOrderIndex
    {
        #region Fields

        private double m_Value;
        private string m_Text;
        private bool m_Transparent;
        private Colors m_ForegroundColor;
        private Colors m_BackgroundColor;
        /// <summary>
        /// Nullable: null is copied in from the source mapping and back out unchanged.
        /// </summary>
        private bool? m_Blinking;
        private int m_OrderIndex;

        #endregion

        #region Properties

        public double Value
        {
            get { return m_Value; }
            set { DoPropertyChange(ref m_Value, "Value", value); }
        }

        public string Text
        {
            get { return m_Text; }
            set { DoPropertyChange(ref m_Text, "Text", value); }
        }

        public bool Transparent
        {
            get { return m_Transparent; }
            set { DoPropertyChange(ref m_Transparent, "Transparent", value); }
        }

        public Colors ForegroundColor
        {
            get { return m_ForegroundColor; }
            set { DoPropertyChange(ref m_ForegroundColor, "ForegroundColor", value); }
        }

        public Colors BackgroundColor
        {
            get { return m_BackgroundColor; }
            set { DoPropertyChange(ref m_BackgroundColor, "BackgroundColor", value); }
        }

        public bool? Blinking
        {
            get { return m_Blinking; }
            set { DoPropertyChange(ref m_Blinking, "Blinking", value); }
        }

        public int OrderIndex
        {
            get { return m_OrderIndex; }
            set { DoPropertyChange(ref m_OrderIndex, "OrderIndex", value); }
        }

        #endregion

        #region Ctors

        /// <summary>
        /// Copies the mapping's fields. The position comes from the caller, which the dialog sets
        /// to the mapping's index in its source array.
        /// </summary>
        public StateMappingView(StateMapping stateMapping, int orderIndex = 0)
        {
            m_Value = stateMapping.Value;
            m_Text = stateMapping.Text;
            m_Transparent = stateMapping.Transparent;
            // The stored colors of a transparent mapping are not loaded. Both colors start at
            // Colors.Default, so turning Transparent off in the editor begins from default colors.
            m_ForegroundColor = (m_Transparent) ? Colors.Default : stateMapping.ForegroundColor;
            m_BackgroundColor = (m_Transparent) ? Colors.Default : stateMapping.BackgroundColor;
            m_Blinking = stateMapping.Blinking;
            m_OrderIndex = orderIndex;
        }

        /// <summary>
        /// A new row starts transparent with Value 0 and Blinking null, so GetStateMapping fills in
        /// system colors for it until Transparent is cleared.
        /// </summary>
        public StateMappingView(string text, int orderIndex = 0)
        {
            m_Value = 0;
            m_Text = text;
            m_Transparent = true;
            m_ForegroundColor = Colors.Default;
            m_BackgroundColor = Colors.Default;
            m_Blinking = null;
            m_OrderIndex = orderIndex;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds a fresh mapping on each call. OrderIndex is not carried into it.
        /// </summary>
        public StateMapping GetStateMapping()
        {
            // Read once so that the Transparent flag and both color choices agree.
            bool transparent = Transparent;

            // When transparent, the edited colors are ignored and the system control-text and
            // control brushes are passed to GetSystemColor instead. Otherwise the chosen colors go
            // out as they are.
            return new StateMapping()
            {
                Value = Value,
                Text = Text,
                Transparent = transparent,
                ForegroundColor = (transparent) ? GetSystemColor(SystemColors.ControlTextBrush) : ForegroundColor,
                BackgroundColor = (transparent) ? GetSystemColor(SystemColors.ControlBrush) : BackgroundColor,
                Blinking = Blinking
            };
        }

        #endregion
    }
}
