/*
 * Concrete row view for StateMapping rows; GetStateMapping copies the row's current editable
 * fields into a new StateMapping.
 */
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
  public class StateMappingView : StateMappingViewBase<StateMapping>
  {
    //---- конструктор ---------------------------------
    public StateMappingView() : base()
    { }

    /// <summary>
    /// Order index, raw text, error message and IsUnknownValueVisible belong to the view only and
    /// are not copied into the result.
    /// </summary>
    public override StateMapping GetStateMapping()
    {
      return new StateMapping()
        {
          MappingType = MappingType,
          Value = Value,
          AndMask = AndMask,
          NopMask = NopMask,
          Text = Text,
          IsUnknownValue = IsUnknownValue,
          IsDefaultState = IsDefaultState,
        };
    }
  }
}
