/*
 * Describes a struct type as an ordered list of fields plus an optional declared total size; each
 * field has a name, a type reference and an optional fixed byte offset. ComposeType lays the
 * fields out in order. A field without a fixed offset goes right after the previous one, and a
 * fixed offset is kept unless it overlaps. The final end offset is then compared with the declared
 * size. Any failure, whether a field type that won't resolve, an overlap or a size mismatch, makes
 * the whole struct compose to the shared unresolved definition, though every error is reported
 * first. DynamicOffset and DynamicSize mark unset values and are not written.
 */
using System;
using System.Linq;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using CasePreservingIdentifier = RALROVO.SharkPLC.Compiler.Utilities.CasePreservingIdentifier;
using static RALROVO.Core.Gettext.GT;
using static RALROVO.Core.Gettext.SH;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

[SerializationGuid("7731FA95-F271-4F86-B878-24D31A45DF33")]
public struct Field: IRalrovoSerializable, ICloneable
{
    public string        Name;
    public int           FixedOffset;
    public TypeReference Type;

    /// <summary>
    /// Gives a field with no name and an unresolved type reference at the given offset.
    /// </summary>
    public Field(int offset)
    {
        Name        = null;
        Type        = new TypeReference(TypeNode.UnresolvedInstance);
        FixedOffset = offset;
    }

    public string DefaultName => SharkIdeSchema.FieldNode;
    public Guid   TypeId      => SerializationGuidAttribute.GetTypeGuid(typeof(Field));
    
    /// <summary>
    /// TypeReference is a struct, so the copy gets its own Name and Target slots, but both point to
    /// the same TypeNode.
    /// </summary>
    public object Clone() => new Field{Name = Name, Type = Type, FixedOffset = FixedOffset};

    public void ReadFrom(IReader reader)
    {
        // A missing FixedOffset reads as -1, the same as DynamicOffset, which matches WriteTo
        // leaving it out.
        FixedOffset = reader.ReadValueAsAttribute(SharkIdeSchema.Effective, "FixedOffset", -1);
        Name        = reader.ReadValueAsAttribute(SharkIdeSchema.Effective, "Name", (string)null);
        Type        = reader.ReadObject<TypeReference>(SharkIdeSchema.Effective, "Type");
    }

    public void WriteTo(IWriter writer)
    {
        if (FixedOffset != StructTypeParameters.DynamicOffset)
        {
            writer.WriteValueAsAttribute(SharkIdeSchema.Effective, "FixedOffset", FixedOffset);
        }

        writer.WriteValueAsAttribute(SharkIdeSchema.Effective, "Name", Name);
        writer.WriteObject(SharkIdeSchema.Effective, "Type", Type);
    }
    
}

[SerializationGuid("06F99124-072E-401F-BA6E-02EB9C86A2B0")]
public class StructTypeParameters : TypeParametersBase
{
    public override TypeKind Kind => TypeKind.Struct;
    
    public Field[] Fields { get; set; }

    public int FixedSize { get; set; } = DynamicSize;
    
    public override string DefaultName => SharkIdeSchema.StructTypeNode;

    public override RALROVO.SharkPLC.ImageParser.TypeModel.ITypeDefinition ComposeType<TBuilder>(TypeNode owner, TBuilder builder)
    {
        var id              = CasePreservingIdentifier.Create(owner.Name);
        var composedFields  = new FieldRecord[Fields.Length];
        // Holds the end of the previous field, which is the lowest offset the next field may take.
        var offset          = 0;
        var error           = false;
        for (var i = 0; i < Fields.Length; i++)
        {
            var field = Fields[i];
            RALROVO.SharkPLC.ImageParser.TypeModel.ITypeDefinition fieldType;
            TypeNode                                            fieldTypeNode;
            if (!builder.TryResolveType(field.Type, out fieldType, out fieldTypeNode))
            {
                // The field still gets a placeholder type and a record, so layout goes on and
                // later fields are still checked.
                fieldType = CommunicationModel.UnresolvedTypeDefinition.Instance;
                builder.Error(DiagnosticTarget.Member(owner.Name, field.Name), RALROVO.Core.Gettext.SH.Format(_("Cannot resolve type for field '{0}'."), field.Name));
                error = true;
            }

            var fieldOffset = field.FixedOffset;
            
            if (fieldOffset == DynamicOffset)
            {
                fieldOffset = offset;
            }
            else if (fieldOffset < offset)
            {
                // An overlapping field is moved to the current end. With A of size 4 at a dynamic
                // offset, B with FixedOffset 2 is reported and placed at 4. C with FixedOffset 10
                // is then kept, leaving bytes 8..10 unused if B has size 4.
                fieldOffset = offset;
                builder.Error(DiagnosticTarget.Member(owner.Name, field.Name),
                              RALROVO.Core.Gettext.SH.Format(_("Field '{0}' is overlapping previous field (Minimal fixed offset is {1})."), field.Name, offset));
                error = true;
            }

            // With two dynamic fields of sizes 2 and 4, the first sits at 0 and ends at 2, and the
            // second sits at 2 and ends at 6.
            offset             = fieldOffset + fieldType.Size;
            composedFields[i]  = new FieldRecord(field.Name, fieldOffset, fieldType);
        }

        // The size is the end of the last field with no trailing padding added, so a struct with
        // no fields has size 0.
        var actualSize = offset;
        var fixedSize  = FixedSize;
        // With FixedSize 8 and fields ending at 6, an error is reported; with DynamicSize, any
        // actual size is accepted.
        if (fixedSize != DynamicSize && fixedSize != actualSize)
        {
            builder.Error(DiagnosticTarget.Type(owner.Name),
                          RALROVO.Core.Gettext.SH.Format(_("Actual size '{0}' differs from declared fixed size of '{1}'."), actualSize, fixedSize));
            error = true;
        }

        // Any error throws away the composed fields. Otherwise the struct is built with an empty
        // byte span and little-endian byte order.
        return !error 
            ? new StructRuntimeType(id, composedFields, ReadOnlySpan<byte>.Empty, RALROVO.Core.Platforms.Endianness.Little) 
            : CommunicationModel.UnresolvedTypeDefinition.Instance;
    }

    public override void ReadFrom(IReader reader)
    {
        // A missing FixedSize attribute reads back as DynamicSize, so skipping it on write
        // round-trips.
        FixedSize = reader.ReadValueAsAttribute(SharkIdeSchema.Effective, "FixedSize", DynamicSize);
        Fields = reader.ReadListOfObjects<Field>(SharkIdeSchema.Effective, "Fields", "Field").ToArray();
    }

    public override void WriteTo(IWriter writer)
    {
        // FixedSize is written only when it is set, which mirrors the DynamicSize default in
        // ReadFrom.
        if (FixedSize != DynamicSize)
        {
            writer.WriteValueAsAttribute(SharkIdeSchema.Effective, "FixedSize", FixedSize);
        }

        writer.WriteListOfObjects(SharkIdeSchema.Effective, "Fields", "Field", Fields);
    }
}
