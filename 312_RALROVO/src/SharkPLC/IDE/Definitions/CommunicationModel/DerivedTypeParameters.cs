/*
 * Holds the one setting of a derived type, a reference to its underlying type. It stores and loads
 * that reference under one namespaced key. ComposeType turns it into a runtime type definition
 * named after the owning node, using a placeholder when the reference cannot be resolved.
 */
#region Using Directives

using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;

/// <summary>
/// Represents the type parameters associated with a derived type.
/// </summary>
[SerializationGuid("6735FBE4-D6EF-4A91-89EB-695D968D2287")]
public sealed class DerivedTypeParameters : TypeParametersBase
{
    public TypeReference UnderlyingType;

    public override string DefaultName => "derivedTypeNode";
    public override TypeKind Kind => TypeKind.Derived;

    #region X Conversion

    public override ITypeDefinition ComposeType<TBuilder>(TypeNode owner, TBuilder builder)
    {
        var name = CasePreservingIdentifier.Create(owner.Name);
        // If the reference cannot be resolved, the shared unresolved definition is used instead of
        // failing, so the caller still gets a DerivedRuntimeType with the owner's name.
        if (!builder.TryResolveType(UnderlyingType, out var underlying, out var underlyingNode))
        {
            underlying = UnresolvedTypeDefinition.Instance;
        }

        return new DerivedRuntimeType(name, underlying);
    }

    #endregion

    #region X Serialization

    public override void ReadFrom(IReader reader)
    {
        // ReadFrom and WriteTo must use the same namespace and key, or stored UnderlyingType
        // values will not read back.
        UnderlyingType = reader.ReadObject<TypeReference>("http://dev.vendor.example/shark-ide-2", nameof(UnderlyingType));
    }

    public override void WriteTo(IWriter writer)
    {
        writer.WriteObject("http://dev.vendor.example/shark-ide-2", nameof(UnderlyingType), UnderlyingType);
    }

    #endregion
}
