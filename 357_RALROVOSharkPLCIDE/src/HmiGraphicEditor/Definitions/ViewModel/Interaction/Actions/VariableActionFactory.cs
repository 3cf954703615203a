/*
 * Turns a state mapping on a communication value segment into an executable action. An
 * unknown-value mapping gets the shared Forbidden action, a Value mapping gets SetValueAction and
 * a Mask mapping gets SetMaskAction.
 */
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

using StateMapping = RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.HmiGraphicStateMapping;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Actions
{
    public static class VariableActionFactory
    {
        /// <summary>
        /// One shared instance serves every refused mapping and can never execute.
        /// </summary>
        public static readonly IVariableAction Forbidden = new InvalidAction();

        public static IVariableAction CreateMappingAction(ICommunicationValueSegment segment, StateMapping mapping)
        {
            // Checked before the mapping type, so an unknown value is refused whatever its
            // MappingType is.
            if (mapping.IsUnknownValue)
            {
                return Forbidden;
            }

            switch (mapping.MappingType)
            {
                case StateMappingType.Value:
                    return new SetValueAction(segment, mapping);
                case StateMappingType.Mask:
                    return new SetMaskAction(segment, mapping);
                // Any other MappingType value throws instead of returning a silent no-op.
                default:
                    throw RALROVO.Core.Utility.Exceptions.UnhandledEnumValue("MappingType", mapping.MappingType);
            }
        }

        /// <summary>
        /// Execute does nothing, so a caller that skips CanExecute still changes nothing.
        /// </summary>
        private sealed class InvalidAction : IVariableAction
        {
            #region IVariableAction Members

            public bool CanExecute() => false;

            public void Execute()
            {
            }

            #endregion
        }
    }
}
