/*
 * Row view model for plain StateMapping items. GetStateMapping builds a new StateMapping from the
 * edited Text and Value, passing true as its third argument.
 */
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class StateMappingView : StateMappingViewBase<StateMapping>
    {
        public StateMappingView(StateMapping stateMapping, int orderIndex = 0)
            : base(stateMapping, orderIndex)
        {
        }

        public override StateMapping GetStateMapping() => new(Text, Value, true);
    }
}
