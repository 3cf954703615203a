using System;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Evaluators_Refactor
{
  /// <summary>
  /// (written from the value-state evaluator): a value of any primitive runtime type read as a decimal,
  /// the key the evaluator's known states are looked up by.
  /// </summary>
  public struct DecimalGetter : IPrimitiveTypeDispatcher<decimal>
  {
    public Value Value;

    public decimal Dispatch<TClrType>(IPrimitiveType<TClrType> type) where TClrType : unmanaged => Convert.ToDecimal(Value.Data);
  }
}
