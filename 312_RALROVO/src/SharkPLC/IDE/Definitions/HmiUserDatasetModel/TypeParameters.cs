/*
 * Common base for the per-kind settings of a type node, plus the unresolved variant used by the
 * sentinel node. Each subclass reports its kind, composes a type definition for an owner node
 * through a builder, and reads and writes its own data. The -1 constants mark an offset or size
 * that is computed during composition rather than fixed.
 */
using System;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using static RALROVO.Core.Gettext.GT;
using static RALROVO.Core.Gettext.SH;
using CasePreservingIdentifier = RALROVO.SharkPLC.Compiler.Utilities.CasePreservingIdentifier;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

public abstract class TypeParametersBase: IRalrovoSerializable
{
    public const          int  DynamicSize     = -1;
    public const          int  DynamicOffset   = -1;
    
    public abstract TypeKind          Kind       {get;}
    public          Guid              TypeId     => SerializationGuidAttribute.GetTypeGuid(GetType());
    public abstract ITypeDefinition   ComposeType<TBuilder>(TypeNode owner, TBuilder builder) where TBuilder : ITypeBuilder;
    public abstract string                     DefaultName {get;}
    public abstract void                       ReadFrom(IReader reader);
    public abstract void                       WriteTo(IWriter writer);
}

[SerializationGuid("F12AA1C3-0590-44B3-A14B-64BB8C0412A4")]
public sealed class UnresolvedTypeParameters: TypeParametersBase
{
    /// <summary>
    /// Shared single instance, used by TypeNode.UnresolvedInstance.
    /// </summary>
    public static readonly UnresolvedTypeParameters Instance = new();
    public override        string                   DefaultName => SharkIdeSchema.UnresolvedType; 
    
    /// <summary>
    /// The unresolved parameters report TypeKind.Native as their kind.
    /// </summary>
    public override TypeKind Kind => TypeKind.Native;

    public override RALROVO.SharkPLC.ImageParser.TypeModel.ITypeDefinition ComposeType<TBuilder>(TypeNode owner, TBuilder builder)
    {
        // Composing always reports an error naming the owner and returns a new placeholder
        // carrying the owner's name.
        builder.Error(DiagnosticTarget.Type(owner.Name), RALROVO.Core.Gettext.SH.Format(_("Unresolved type '{0}'"), owner.Name));
        return new CommunicationModel.UnresolvedTypeDefinition(CasePreservingIdentifier.Create(owner.Name));
    }

    /// <summary>
    /// These parameters hold no state, so reading and writing do nothing.
    /// </summary>
    public override void ReadFrom(IReader reader)
    {
    }

    public override void WriteTo(IWriter writer)
    {
    }
}
