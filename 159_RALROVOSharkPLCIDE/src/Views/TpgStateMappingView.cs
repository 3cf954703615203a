/*
 * View model for one row that pairs a state value with a foreground color. InitializeView parses
 * the mapping's color string and falls back to white, and GetStateMapping writes the color back as
 * a string. Changing Color also notifies DisplayValue.
 */
using System.Diagnostics;
using System.Windows.Media;

using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Views
{
    [DebuggerDisplay("Value:{Value}, Color:{Color}")]
    public class TpgStateMappingView : StateMappingViewBase<HmiGraphicStateMapping>
    {
        private Color m_Color;
        public Color Color
        {
            get => m_Color;
            set => DoPropertyChange(ref m_Color, value);
        }

        public override void InitializeView(HmiGraphicStateMapping stateMapping, StateMappingType mappingType, int orderIndex = 0, bool isUnknownValueVisible = true)
        {
            base.InitializeView(stateMapping, mappingType, orderIndex, isUnknownValueVisible);

            // With no mapping, only the base initialization runs and Color keeps its default.
            if (stateMapping == null)
                return;

            // Subscribing before the assignment below makes the initial color also raise
            // DisplayValue.
            m_Subscriptions.Add(this.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(DisplayValue)), nameof(Color)));

            // A color string that cannot be parsed, such as an empty one, becomes white.
            Color = (stateMapping.ForegroundColor.TryConvertToColor(out var foregroundColor) ? foregroundColor : Colors.White);
        }

        public override HmiGraphicStateMapping GetStateMapping() =>
            new()
            {
                Value = Value,
                ForegroundColor = Color.ToString(),
                IsDefaultState = IsDefaultState
            };

        public override string ToString() => SH.Format("{0} → '{1}'", GetStateId(), Color.ToString());
    }
}
