/*
 * Combines the bool inputs with the chosen operation and optionally inverts the result. It then
 * maps true to Visible, and false to Collapsed, or to Hidden when ReturnHidden is set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace RALROVO.Controls.Wpf.Converters
{
    public class BoolVisibilityMultiConverterLogicParameter : IBoolVisibilityMultiConverterParameter
    {
        public BoolMultiConverterOperation Operation { get; set; } = BoolMultiConverterOperation.AND;
        public bool Invert { get; set; } = false;
        public bool ReturnHidden { get; set; } = false;

        public Visibility Evaluate(IEnumerable<bool> values)
        {
            // Stays false if Operation holds a value outside the four named ones, which then
            // yields Collapsed or Hidden.
            bool evalResult = false;

            switch(Operation)
            {
                // All returns true for an empty sequence, so no inputs count as visible.
                case BoolMultiConverterOperation.AND:   evalResult = values.All(b => b);            break;
                case BoolMultiConverterOperation.OR:    evalResult = values.Any(b => b);            break;
                // A parity check: true when an odd number of inputs are true, e.g. true,true,true
                // gives true.
                case BoolMultiConverterOperation.XOR:   evalResult = values.Aggregate(false, (a, b) => a ^ b); break;
                case BoolMultiConverterOperation.NAND:  evalResult = !values.All(b => b);           break;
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
