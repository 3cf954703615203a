/*
 * Converts text input to values and returns a DiagnosticMessage with each result, so a caller can
 * report problems with the input.
 */
using System;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Diagnostics;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Converters
{
    public interface ITextValueConverter
    {
        public DiagnosticMessage Validate(string input);
        public (DiagnosticMessage, Value) ToValue(string input);
    }

    /// <summary>
    /// TTo is limited to unmanaged types, such as numeric primitives and enums.
    /// </summary>
    public interface ITextValueConverter<TTo> : ITextValueConverter where TTo : unmanaged
    {
        public (DiagnosticMessage, TTo) Convert(string input);
    }
}
