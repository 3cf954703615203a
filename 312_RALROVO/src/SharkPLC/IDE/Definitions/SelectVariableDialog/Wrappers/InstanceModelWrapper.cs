/*
 * Shows an instance model in the variable-selection dialog. The name comes from the model's
 * identifier, and both the type name and the full type name come from the model's resolved type.
 * The namespace, field type and module name stay empty.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Implementation;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using System;
using System.Diagnostics;

namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers
{
    /// <summary>
    /// In the debugger, an instance is shown as "Instance: " followed by its name.
    /// </summary>
    [DebuggerDisplay("Instance: {" + nameof(Name) + "}")]
    public class InstanceModelWrapper : BaseChildWrapper, IDialogItemWrapperWithInstanceModel
    {
        public InstanceModelWrapper(InstanceModel model)
        {
            Model = model;
        }

        public override string Name => Model?.NameIdentifier.Value;
        public override string TypeName => Type?.NameIdentifier.Value;
        public override string NamespaceString => string.Empty;
        public override string FullTypename => Type?.NameIdentifier.Value;
        public override string FieldType => string.Empty;
        public override string ModuleName => string.Empty;
        public InstanceModel Model { get; }
        /// <summary>
        /// This is null when there is no model, so TypeName and FullTypename are then null too.
        /// </summary>
        public ITypeDefinition Type => Model?.ResolvedType;
    }
}
