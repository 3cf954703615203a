/*
 * Describes one entry in an expanded member relation: an integer index, an in-input flag, the
 * member's full identification and a list of integer child indexes. Read and Write convert it to
 * and from JSON, with the nested AmExtendedMemberIdentification delegated to the context's object
 * routines. The integer list is delegated to the list-of-scalars routines, which are given
 * StjScalarRW.ReadInt32 for reading and a Write lambda per element for writing. Reduce folds an
 * entry with no set properties into NoValue.
 */
using System;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
using System.Text.Json;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace RALROVO.DS3.Shared;

/// <summary>
/// Index_Index is the position of the JSON "index" property in the definition, not the value of an
/// entry's Index.
/// </summary>
public static class AmMemberExpandedRelation_Def
{
    public const string Name = "AmMemberExpandedRelation";
    public const int Index_Index = 0;
    public const string Index_JsonName = "index";
    public const int InInput_Index = 1;
    public const string InInput_JsonName = "inInput";
    public const int Member_Index = 2;
    public const string Member_JsonName = "member";
    public const int ChildrenIndexes_Index = 3;
    public const string ChildrenIndexes_JsonName = "childrenIndexes";
    /// <summary>
    /// The literal indexes in this table must match the _Index constants above, since Write takes
    /// the constants and GetDefinition returns this table.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>() { { Index_JsonName, 0 }, { InInput_JsonName, 1 }, { Member_JsonName, 2 }, { ChildrenIndexes_JsonName, 3 } });
}

public partial class AmMemberExpandedRelation
{
    public virtual NullableStruct<int> Index { get; set; }

    public virtual NullableStruct<bool> InInput { get; set; }

    /// <summary>
    /// A nested object whose own Read and Write handle type, guid, name and nativeDomain.
    /// </summary>
    public virtual NullableStruct<AmExtendedMemberIdentification> Member { get; set; }

    /// <summary>
    /// A list of ints, read element by element with StjScalarRW.ReadInt32 and written with a
    /// per-element Write lambda.
    /// </summary>
    public virtual NullableStruct<List<int>> ChildrenIndexes { get; set; }
}

public partial class AmMemberExpandedRelation : IStjSerializable, IReducible<AmMemberExpandedRelation>
{
    #region IStjSerializable

    public virtual string GetAlias() => "AmMemberExpandedRelation";

    public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmMemberExpandedRelation_Def.Properties;

    public virtual void Read(
    ref Utf8JsonReader reader,
    StjReadContext context)
    {
        // Holds the property under parse for error reporting; null outside a value.
        string currentPropName = null;
        try
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
            }

            // From StartObject to the first property, or to EndObject for an empty object, leaving
            // every property unchanged.
            reader.Read();
            while (reader.TokenType == JsonTokenType.PropertyName)
            {
                currentPropName = reader.GetString();
                reader.Read();

                // Case-sensitive matching: "Index" would be skipped. A repeated "childrenIndexes"
                // replaces the whole list with the last one read.
                switch (currentPropName)
                {
                    case "index": // index 0;
                        this.Index = context.DeserializeScalarInt32(ref reader);
                        break;
                    case "inInput": // index 1;
                        this.InInput = context.DeserializeScalarBool(ref reader);
                        break;
                    case "member": // index 2;
                        // The context parses the nested identification object and consumes its
                        // tokens up to its EndObject.
                        this.Member = context.DeserializeObject<AmExtendedMemberIdentification>(ref reader);
                        break;
                    case "childrenIndexes": // index 3;
                        // The element reader is passed in, so each array item goes through
                        // ReadInt32.
                        this.ChildrenIndexes = context.DeserializeListOfScalars<int>(ref reader, StjScalarRW.ReadInt32);
                        break;
                    default:
                        // Any property not listed above is consumed whole and ignored.
                        reader.Skip();
                        break;
                }

                currentPropName = null;
                // Moves on to the next property name or to EndObject, where the loop stops.
                reader.Read();
            }
        }
        catch (Exception exc)
        {
            // Errors are handed on with this type's name and the current property, null if none.
            context.RethrowException(exc, nameof(AmMemberExpandedRelation), currentPropName);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
    {
        writer.WriteStartObject();
        // Writes in index order, with a scalar, an object and a list call for the differently
        // shaped properties.
        context.SerializeProperty(writer, AmMemberExpandedRelation_Def.Index_JsonName, AmMemberExpandedRelation_Def.Index_Index, this.Index, (v) => StjScalarRW.Write(writer, context, v));
        context.SerializeProperty(writer, AmMemberExpandedRelation_Def.InInput_JsonName, AmMemberExpandedRelation_Def.InInput_Index, this.InInput, (v) => StjScalarRW.Write(writer, context, v));
        context.SerializeObjectProperty(writer, AmMemberExpandedRelation_Def.Member_JsonName, AmMemberExpandedRelation_Def.Member_Index, this.Member);
        context.SerializeListOfScalarsProperty(writer, AmMemberExpandedRelation_Def.ChildrenIndexes_JsonName, AmMemberExpandedRelation_Def.ChildrenIndexes_Index, this.ChildrenIndexes, (v) => StjScalarRW.Write(writer, context, v));
        writer.WriteEndObject();
    }
    #endregion

    #region IReducible
    /// <summary>
    /// True if any one of the four properties reports a sub-value, the nested member and the list
    /// included.
    /// </summary>
    public virtual bool HasAnySubValue =>
    this.Index.HasAnySubValue ||
    this.InInput.HasAnySubValue ||
    this.Member.HasAnySubValue ||
    this.ChildrenIndexes.HasAnySubValue;

    /// <summary>
    /// Creates a new entry from each property's Reduce, reducing the nested member and the list
    /// too, or returns NoValue when nothing has a sub-value.
    /// </summary>
    public virtual NullableStruct<AmMemberExpandedRelation> Reduce()
    {
        if (this.HasAnySubValue)
        {
            return new AmMemberExpandedRelation()
            {
                Index = this.Index.Reduce(),
                InInput = this.InInput.Reduce(),
                Member = this.Member.Reduce(),
                ChildrenIndexes = this.ChildrenIndexes.Reduce()
            };
        }
        return NullableStruct<AmMemberExpandedRelation>.NoValue;
    }

    #endregion
}
