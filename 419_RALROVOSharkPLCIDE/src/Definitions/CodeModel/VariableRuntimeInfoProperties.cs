using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
    public static class VariableRuntimeInfoProperties
    {
        /// <summary> Lazy accessor to retrieve the value model of a variable. </summary>
        [ItemDefinition]
        [Definition(typeof(VariableRuntimeInfo))]
        public static readonly PropertyDefinitionBase<ValueModel>
            VariableValueModel = PropertyDefinitions.DefineSimple<ValueModel>
            (
                name: "VariableModel.VariableValueModel",
                initializer: x =>
                {
                    // Created lazily on first access, one per runtime info, from the controller of
                    // the info's value node and the variable model the info resolves to.
                    VariableRuntimeInfo item = x as VariableRuntimeInfo;
                    return new ValueModel(item.Owner.ControllerRef.Element, item.ResolveVariableModel());
                },
                flags: PropertyFlags.TemporaryObject
            );
        [ItemDefinition]
        [Definition(typeof(VariableRuntimeInfo))]
        public static readonly PropertyDefinitionBase<VariableFlagsModel>
            VariableFlagsModel = PropertyDefinitions.DefineSimple<VariableFlagsModel>
            (
                name: "VariableModel.VariableFlagsModel",
                initializer: x =>
                {
                    // A new flags model with default state, created lazily per runtime info like
                    // the value model.
                    return new VariableFlagsModel();                    
                },
                flags: PropertyFlags.TemporaryObject
            );
    }
}
