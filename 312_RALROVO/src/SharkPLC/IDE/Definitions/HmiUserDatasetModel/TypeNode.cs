/*
 * Defines a named type node that pairs a name with its type parameters, and TypeReference, a link
 * to such a node by name. Reading a node registers it with the current DatasetSerializationContext
 * when one is active. Reading a reference restores only its name and leaves Target null until
 * something sets it. The shared UnresolvedInstance node acts as a sentinel. A reference to it
 * counts as unresolved, is compared by name and is written under its own name.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using static RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel.TypeParametersBase;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;


[SerializationGuid("A529AD49-F8CB-45E9-84E1-D8F8D2A169CC")]
public class TypeNode: PropertyChangedNotifierBase, IRalrovoSerializable
{
    /// <summary>
    /// Composing this sentinel always reports an "Unresolved type" error, because its parameters
    /// are UnresolvedTypeParameters.
    /// </summary>
    public static readonly TypeNode UnresolvedInstance = new(){ Name = "unresolved", TypeParameters = UnresolvedTypeParameters.Instance};
    
    
    public string                      Name           { get; set;}
    public TypeParametersBase          TypeParameters { get; set;}
    public string                      DefaultName  => SharkIdeSchema.TypeNode;
    public Guid                        TypeId       => SerializationGuidAttribute.GetTypeGuid(GetType());

    public virtual void ReadFrom(IReader reader)
    {
        Name           = reader.ReadValueAsAttribute(SharkIdeSchema.Effective, "Name", (string)null);
        TypeParameters = reader.ReadAbstractObject(SharkIdeSchema.Effective, "TypeParameters") as TypeParametersBase;
        // Registration happens after both Name and TypeParameters are read, so the context sees a
        // complete node.
        DatasetSerializationContext.Current?.RegisterType(this);
    }

    public virtual void WriteTo(IWriter writer)
    {
        writer.WriteValueAsAttribute(SharkIdeSchema.Effective, "Name", Name);
        writer.WriteAbstractObject(SharkIdeSchema.Effective, "TypeParameters", TypeParameters);
    }


    /// <summary>
    /// The node passes itself as the owner, so the parameters build identifiers and diagnostics
    /// from this node's Name.
    /// </summary>
    public virtual RALROVO.SharkPLC.ImageParser.TypeModel.ITypeDefinition ComposeType<TBuilder>(TBuilder builder) where TBuilder: ITypeBuilder => TypeParameters.ComposeType(this, builder);

}

[SerializationGuid("E806EBC6-5FEC-4AD4-8204-DB58A7238FEF")]
public struct TypeReference: IRalrovoSerializable, IEquatable<TypeReference>
{
    /// <summary>
    /// Keeps the given name but points at the sentinel, so IsResolved is false while the name stays
    /// readable.
    /// </summary>
    public static TypeReference Unresolved(string name = "unresolved") => new(){Name = name, Target = TypeNode.UnresolvedInstance};
    
    public string   Name   { get; private set; }
    public TypeNode Target { get; set; }

    /// <summary>
    /// An unlinked reference (Target null) and one pointing at the sentinel both count as
    /// unresolved.
    /// </summary>
    public bool IsResolved => Target != null && Target != TypeNode.UnresolvedInstance;
    
    public TypeReference(string name)
    {
        Target = null;
        Name   = name;
    }

    public TypeReference(TypeNode target)
    {
        Target  = target;
        Name    = target?.Name;
    }

    /// <summary>
    /// The original Name is kept even if the target's name differs, but WriteTo later writes the
    /// target's name instead.
    /// </summary>
    public TypeReference WithTarget(TypeNode target) => new(Name){ Target = target};

    public bool Equals(TypeReference other)
    {
        var my    = Target;
        var their = other.Target;
        // Resolved targets compare by identity; if either side is unlinked or either one is the
        // sentinel, names decide instead.
        if (my != null && their != null && my != TypeNode.UnresolvedInstance && their != TypeNode.UnresolvedInstance)
        {
            return ReferenceEquals(my, their);
        }

        // Two unlinked references named "Motor" are equal. A reference linked to a node and
        // another unlinked reference are also compared by name only.
        return Name == other.Name;
    }

    public string DefaultName => SharkIdeSchema.TypeNodeReference;
    public Guid   TypeId    => SerializationGuidAttribute.GetTypeGuid(typeof(TypeReference));

    public void ReadFrom(IReader reader)
    {
        Name        = reader.ReadValueAsAttribute(SharkIdeSchema.Effective, "Name", (string)null);
        Target      = null;
    }

    public void WriteTo(IWriter writer)
    {
        var  target  = Target;
        // Writing the linked node's current name makes a node rename carry into saved references.
        // An empty result falls back to "unresolved".
        var name =
            target != null && target != TypeNode.UnresolvedInstance ? target.Name : Name;
        if (string.IsNullOrEmpty(name))
        {
            name = TypeNode.UnresolvedInstance.Name;
        }
        writer.WriteValueAsAttribute(SharkIdeSchema.Effective, "Name",   name);
    }
}
