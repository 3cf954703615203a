/*
 * Formats a numeric segment value as display text: optional prefix text, then the value in
 * fixed-point notation left-padded to a width, then an optional unit. These parts are fixed at
 * construction. Each value change is formatted through the type dispatch and handed to Setter.
 */
using System;
using System.Runtime.CompilerServices;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using System.Globalization;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Evaluators_Refactor
{
  public sealed class TextEvaluator<TTarget> : NumericEvaluatorBase<TTarget, string>
  {
    private readonly string Prefix;
    private readonly string Suffix;

    private TextDispatcher m_TextDispatcher;

    public TextEvaluator(ICommunicationValueSegment segment, TTarget target, Action<TTarget, string> setter, string text, string format, string unit, bool automatedSpaces)
      : base(segment, target, setter)
    {
      Prefix = BuildPrefix(text, automatedSpaces);
      Suffix = BuildSuffix(unit, automatedSpaces);
      // The format string yields a field width and a digit count; a precision of 2 gives format
      // F2.
      HmiTemplateExportHelpers.CreateCFormattingString(format, out int length, out int precision);
      m_TextDispatcher = new TextDispatcher { Format = $"F{precision}", Length = length };
      // Initialization
      Evaluate(null);
    }
    /// <summary>
    /// A null value reaches the dispatcher as null Data, which the constructor uses to show text
    /// before any value arrives. For example, text "Temp", unit "bar", spaces on, width 8, F2 and
    /// the value 3.14159 give "Temp     3.14 bar".
    /// </summary>
    protected override void Evaluate(Value value)
    {
      m_TextDispatcher.Data = value?.Data;
      string valueData = m_BaseType.DispatchTo<TextDispatcher, string>(ref m_TextDispatcher);
      string composeString = $"{Prefix}{valueData}{Suffix}";
      Setter(m_Target, composeString);
    }


    private static string BuildPrefix(string text, bool spaces)
    {
      if (string.IsNullOrEmpty(text))
        return String.Empty;
      return spaces ? text + ' ' : text;
    }


    private static string BuildSuffix(string unit, bool spaces)
    {
      if (string.IsNullOrEmpty(unit))
        return String.Empty;
      return spaces ? ' ' + unit : unit;
    }

    private struct TextDispatcher : IPrimitiveTypeDispatcher<string>
    {
      public string Format;
      public int    Length;
      public object Data;

      string IPrimitiveTypeDispatcher<string>.Dispatch<TClrType>(IPrimitiveType<TClrType> type)
      {
        //  When data is not available, returned string is padded in such a way that UI is not changed
        if (Data == null)
        {
          if (typeof(TClrType) == typeof(bool))
            return "false".PadLeft(Length);
          // The type's default value is formatted instead, for example 0.00 for a double with F2,
          // so the width matches that of real data.
          return ((IFormattable)default(TClrType)).ToString(Format, CultureInfo.InvariantCulture).PadLeft(Length);
        }

        //  boolean values are not formattable -> write them as true/false
        if (typeof(TClrType) == typeof(bool))
          return (Unsafe.Unbox<bool>(Data) ? "true" : "false").PadLeft(Length);

        // PadLeft never truncates, so values wider than Length come out longer.
        return ((IFormattable)Data).ToString(Format, CultureInfo.InvariantCulture).PadLeft(Length);
      }
    }
  }
}
