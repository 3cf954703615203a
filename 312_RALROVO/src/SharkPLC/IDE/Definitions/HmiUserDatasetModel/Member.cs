/*
 * One enum member, a name with a decimal value, stored as two attributes. A missing Value reads
 * back as zero and a missing Name as null. The name and value are only checked later, in
 * EnumTypeParameters.ComposeType, not here.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;


[SerializationGuid("2527FCFD-D342-486E-8B47-A0861E6FFEE8")]
public struct Member: IRalrovoSerializable
{
    public string  Name;
    public decimal Value;

    public string DefaultName => SharkIdeSchema.MemberNode;
    public System.Guid TypeId => SerializationGuidAttribute.GetTypeGuid(typeof(Member));

    public void WriteTo(IWriter writer)
    {
        // Value is written before Name, but ReadFrom looks each one up by its attribute name.
        writer.WriteValueAsAttribute(SharkIdeSchema.Effective, "Value", Value);
        writer.WriteValueAsAttribute(SharkIdeSchema.Effective, "Name",  Name);
    }

    public void ReadFrom(IReader reader)
    {
        Value = reader.ReadValueAsAttribute(SharkIdeSchema.Effective, "Value", decimal.Zero);
        Name  = reader.ReadValueAsAttribute(SharkIdeSchema.Effective, "Name", (string)null);
    }
}
