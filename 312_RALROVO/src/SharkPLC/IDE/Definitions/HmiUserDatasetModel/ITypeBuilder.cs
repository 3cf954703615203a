using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel
{
    /// <summary>
    /// Allows access to the greater builder/generator context and can report diagnostics.
    /// </summary>
    public interface ITypeBuilder
    {
        /// <summary>
        /// Fails when the reference resolves to a type other than TSpecific.
        /// </summary>
        bool TryResolveSpecificType<TSpecific>(TypeReference reference, out TSpecific specificType) where TSpecific : class, ITypeDefinition;
        /// <summary>
        /// On success, gives both the definition and its node in the tree.
        /// </summary>
        bool TryResolveType(
            TypeReference reference,
            out ITypeDefinition type,
            out TypeNode typeNode);
        /// <summary>
        /// Sends a diagnostic to the shared builder context.
        /// </summary>
        void Report(Diagnostic diagnostic);
    }
}
