/*
 * Describes a transform type: a numeric underlying type, a transform kind, and a polymorphic
 * arguments object that builds the actual transform. TransformTypeParameters.ComposeType resolves
 * the numeric type, asks the arguments to compose a transform for it, and wraps both in a
 * TransformType. If either step fails, the result is the shared unresolved definition.
 * LinearTransformArgs stores K and Q coefficients and always composes; a zero K only raises a
 * warning. The arguments are saved with WriteAbstractObject and read back with ReadAbstractObject,
 * then cast to TransformArgsBase.
 */
using System;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel.RuntimeTypes;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using static RALROVO.Core.Gettext.GT;
using static RALROVO.Core.Gettext.SH;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

[SerializationGuid("72341FF7-0859-4E69-8547-D9D8D40E0282")]
public sealed class LinearTransformArgs :TransformArgsBase
{
    public override string DefaultName => SharkIdeSchema.LinearTransformArgs;

    public double K { get; set;}
    public double Q { get; set;}

    public override bool TryCompose<TBuilder>(TypeNode owner, TBuilder builder, INumericType underlyingType, 
                                              out ITransform transform)
    {
        // The comparison is exact, so only K equal to zero warns, and a very small nonzero K
        // passes silently.
        if (K == 0)
        {
            var target = DiagnosticTarget.Type(owner.Name);
            builder.Warning(target, 
                            RALROVO.Core.Gettext.SH.Format(_("Provided value '{0}' of K causes a transformation to constant and cannot be inverted."), K));
        }

        // The transform is built even when K is zero, so this override always succeeds.
        transform = new LinearTransform(underlyingType, K, Q);
        return true;
    }

    public override void ReadFrom(IReader reader)
    {
        // A missing K reads as 1.0 and a missing Q as 0.0, so an omitted K never triggers the zero
        // warning.
        K = reader.ReadValueAsAttribute(SharkIdeSchema.Effective, "K", 1.0);
        Q = reader.ReadValueAsAttribute(SharkIdeSchema.Effective, "Q", 0.0);
    }

    public override void WriteTo(IWriter writer)
    {
        writer.WriteValueAsAttribute(SharkIdeSchema.Effective, "K", K);
        writer.WriteValueAsAttribute(SharkIdeSchema.Effective, "Q", Q);
    }

    /// <summary>
    /// Each call returns a new context holding the current K and Q values.
    /// </summary>
    public override ITransformArgsContext Context() => new LinearTransformContext(K, Q);
}

/// <summary>
/// Base for transform arguments; TypeId comes from the SerializationGuid of the runtime type, so
/// each concrete subclass is identified by its own attribute.
/// </summary>
public abstract class TransformArgsBase : IRalrovoSerializable
{
    public abstract string DefaultName { get;  }
    public Guid   TypeId      => SerializationGuidAttribute.GetTypeGuid(GetType());

    public abstract void ReadFrom(IReader reader);

    public abstract void WriteTo(IWriter writer);

    /// <summary>
    /// Returns false when no transform can be built. The caller then returns the unresolved
    /// definition without adding an error of its own.
    /// </summary>
    public abstract bool TryCompose<TBuilder>(TypeNode owner, TBuilder builder, INumericType underlyingType, 
                                              out ITransform  transform) where TBuilder : ITypeBuilder;

    public abstract ITransformArgsContext Context();
}

[SerializationGuid("FBAF33A8-DD5A-4FC2-9C3D-49F822B44F41")]
public class TransformTypeParameters : TypeParametersBase
{
    public override TypeKind Kind => TypeKind.Transform;
    
    public override string DefaultName => SharkIdeSchema.TransformTypeNode;
    public TypeReference UnderlyingType { get; set; }
    /// <summary>
    /// ComposeType does not read this value; the concrete class of TransformArgs decides which
    /// transform is built.
    /// </summary>
    public TransformKind TransformKind  { get; set; }

    public TransformArgsBase TransformArgs { get; set; }

    public override RALROVO.SharkPLC.ImageParser.TypeModel.ITypeDefinition ComposeType<TBuilder>(TypeNode owner, TBuilder builder)
    {
        var id = CasePreservingIdentifier.Create(owner.Name);
        RALROVO.SharkPLC.ImageParser.TypeModel.INumericType numericType;
        if (!builder.TryResolveSpecificType<RALROVO.SharkPLC.ImageParser.TypeModel.INumericType>(UnderlyingType,  out numericType))
        {
            builder.Error(DiagnosticTarget.Type(owner.Name),
                          RALROVO.Core.Gettext.SH.Format(_("Cannot resolve underlying type '{0}' for '{1}'."), UnderlyingType.Name, owner.Name));
            return CommunicationModel.UnresolvedTypeDefinition.Instance;
        }

        // The resolved numeric type is handed to the arguments, so the transform is tied to that
        // type.
        if (!TransformArgs.TryCompose(owner, builder, numericType, out var transform))
        {
            return CommunicationModel.UnresolvedTypeDefinition.Instance;
        }
        return new TransformType(id, numericType, transform);
    }

    public override void ReadFrom(IReader reader)
    {
        TransformKind  = reader.ReadValueAsAttribute(SharkIdeSchema.Effective, "TransformKind", TransformKind.LinearTransform);
        UnderlyingType = reader.ReadObject<TypeReference>(SharkIdeSchema.Effective, "UnderlyingType");
        // The as cast turns an object of any other type into null.
        TransformArgs  = reader.ReadAbstractObject(SharkIdeSchema.Effective, "TransformArgs") as TransformArgsBase;
    }

    public override void WriteTo(IWriter writer)
    {
        writer.WriteValueAsAttribute(SharkIdeSchema.Effective, "TransformKind", TransformKind);
        writer.WriteObject(SharkIdeSchema.Effective, "UnderlyingType", UnderlyingType);
        writer.WriteAbstractObject(SharkIdeSchema.Effective, "TransformArgs", TransformArgs);
    }
}
