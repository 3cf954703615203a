/*
 * Defines four boolean operations and a contract whose Evaluate turns a sequence of bools into a
 * Visibility.
 */
using System.Collections.Generic;
using System.Windows;

namespace RALROVO.Controls.Wpf.Converters
{
    public enum BoolMultiConverterOperation
    {
        AND,
        OR,
        XOR,
        NAND
    }

    public interface IBoolVisibilityMultiConverterParameter
    {
        bool Invert { get; }
        bool ReturnHidden { get; }
        Visibility Evaluate(IEnumerable<bool> values);
    }
}
