/*
 * Shows content when the bool inputs equal, position by position, a comma-separated pattern set
 * through MatchOn. It then applies the same invert step and Visible/Collapsed/Hidden mapping as
 * the logic parameter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace RALROVO.Controls.Wpf.Converters
{
    public class BoolVisibilityMultiConverterMatcherParameter : IBoolVisibilityMultiConverterParameter
    {
        private bool[] m_MatchOn;

        public string MatchOn
        {
            set
            {
                // Each entry is trimmed and parsed with bool.Parse, so "true, False" gives [true,
                // false]; any other text throws FormatException.
                m_MatchOn = value.Split(',').Select(input => bool.Parse(input.Trim())).ToArray();
            }
        }
        public bool Invert { get; set; } = false;
        public bool ReturnHidden { get; set; } = false;

        public Visibility Evaluate(IEnumerable<bool> values)
        {
            // Starts true, so an empty input sequence counts as a match.
            bool evalResult = true;

            int i = 0;
            foreach(var value in values)
            {
                if(m_MatchOn[i++] != value)
                {
                    evalResult = false;
                    break;
                }
            }

            if (Invert)
                evalResult = !evalResult;

            if (evalResult)
                return Visibility.Visible;

            if (!ReturnHidden)
                return Visibility.Collapsed;

            return Visibility.Hidden;
        }
    }
}
