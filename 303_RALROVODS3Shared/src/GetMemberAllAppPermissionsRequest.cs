/*
 * Holds six optional values, an extended member type, two Guids, two string lists and a nested
 * ConditionFilter, and reads and writes them as one JSON object. Read sets only the properties
 * whose keys are present and leaves the rest at their initial values; Write passes all six, in
 * index order, to the context's serialize helpers. GetMemberAllAppPermissionsRequest_Def keeps the
 * JSON names and the indexes 0 to 5 that the switch in Read and the calls in Write must agree
 * with.
 */
using System;
using System.Collections.Generic;
using RALROVO.DS3.Shared;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared; 
public partial class GetMemberAllAppPermissionsRequest : IStjSerializable, IReducible<GetMemberAllAppPermissionsRequest> {
    // [GENERATED]
    public virtual NullableStruct<AmExtendedMemberType> MemberType { get; set; } = default; 
    // [GENERATED]
    public virtual NullableStruct<System.Guid> MemberGuid { get; set; } = default; 
    // [GENERATED]
    public virtual NullableStruct<System.Guid> MemberDomainGuid { get; set; } = default; 
    // [GENERATED]
    public virtual NullableStruct<List<string>> ApplicationFilter { get; set; } = null; 
    // [GENERATED]
    public virtual NullableStruct<List<string>> PermissionFilter { get; set; } = null; 
    // [GENERATED]
    public virtual NullableStruct<ConditionFilter> ConditionsFilter { get; set; } = null; 
    /// <summary>
    /// Each of the six properties contributes its own HasAnySubValue, so one set field is enough to
    /// make the request non-empty.
    /// </summary>
    public virtual bool HasAnySubValue => MemberType.HasAnySubValue || MemberGuid.HasAnySubValue || MemberDomainGuid.HasAnySubValue || ApplicationFilter.HasAnySubValue || PermissionFilter.HasAnySubValue || ConditionsFilter.HasAnySubValue;
    public virtual NullableStruct<GetMemberAllAppPermissionsRequest> Reduce() {
        if (HasAnySubValue) {
            // For example, with only MemberGuid set the result is a new request whose MemberGuid
            // is MemberGuid.Reduce() and whose other five properties are the reductions of their
            // empty values.
            return new GetMemberAllAppPermissionsRequest {
                MemberType = MemberType.Reduce(),
                MemberGuid = MemberGuid.Reduce(),
                MemberDomainGuid = MemberDomainGuid.Reduce(),
                ApplicationFilter = ApplicationFilter.Reduce(),
                PermissionFilter = PermissionFilter.Reduce(),
                ConditionsFilter = ConditionsFilter.Reduce(),
            };
        } else {
            return NullableStruct<GetMemberAllAppPermissionsRequest>.NoValue;
        }
    }
}
// Typical definition object
public static partial class GetMemberAllAppPermissionsRequest_Def {
    public const string  Name = "GetMemberAllAppPermissionsRequest"; 
    public const int MemberType_Index  = 0;
    public const string MemberType_JsonName = "memberType";
    public const int MemberGuid_Index  = 1;
    public const string MemberGuid_JsonName = "memberGuid";
    public const int MemberDomainGuid_Index  = 2;
    public const string MemberDomainGuid_JsonName = "memberDomainGuid";
    public const int ApplicationFilter_Index  = 3;
    public const string ApplicationFilter_JsonName = "applicationFilter";
    public const int PermissionFilter_Index  = 4;
    public const string PermissionFilter_JsonName = "permissionFilter";
    public const int ConditionsFilter_Index  = 5;
    public const string ConditionsFilter_JsonName = "conditionsFilter";
    /// <summary>
    /// Indexes run 0 to 5 in declaration order, and the same numbers are handed to Write's
    /// serialize calls alongside each name.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, int> Properties = new(new Dictionary<string,int> {
            { "memberType", MemberType_Index },
            { "memberGuid", MemberGuid_Index },
            { "memberDomainGuid", MemberDomainGuid_Index },
            { "applicationFilter", ApplicationFilter_Index },
            { "permissionFilter", PermissionFilter_Index },
            { "conditionsFilter", ConditionsFilter_Index },
    });
}
// Serializer methods
public partial class GetMemberAllAppPermissionsRequest : IStjSerializable {
    public virtual string GetAlias() {
        return GetMemberAllAppPermissionsRequest_Def.Name;
    }

    public virtual ReadOnlyDictionary<string,int> GetDefinition() {
        return GetMemberAllAppPermissionsRequest_Def.Properties;
    }

    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context) {
        string? name = null;
        try {
            if (reader.TokenType != JsonTokenType.StartObject) {
                throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
            }
            // Moves past StartObject onto either the first property name or, for {}, straight onto
            // EndObject, which skips the loop.
            reader.Read();
            while (reader.TokenType == JsonTokenType.PropertyName) {
                name = reader.GetString();
                // Steps from the property name onto its value token before the switch hands the
                // reader on.
                reader.Read();

                switch (name) {
                    case "memberType": 
                        // If a key appears twice, the later value overwrites the earlier one, here
                        // and in every case below.
                        MemberType = context.DeserializeScalarEnum<AmExtendedMemberType>(ref reader);
                        break;
					case "memberGuid": 
                        MemberGuid = context.DeserializeScalarGuid(ref reader);
                        break;
					case "memberDomainGuid": 
                        MemberDomainGuid = context.DeserializeScalarGuid(ref reader);
                        break;
					case "applicationFilter": 
                        // Both filter lists read each element with the same
                        // StjScalarRW.ReadStringNullable delegate.
                        ApplicationFilter = context.DeserializeListOfScalars<string>(ref reader, StjScalarRW.ReadStringNullable);
                        break;
					case "permissionFilter": 
                        PermissionFilter = context.DeserializeListOfScalars<string>(ref reader, StjScalarRW.ReadStringNullable);
                        break;
					case "conditionsFilter": 
                        // The nested object is read by the context rather than field by field
                        // here; the loop's trailing Read requires the reader to sit on that
                        // object's last token afterwards.
                        ConditionsFilter = context.DeserializeObject<ConditionFilter>(ref reader);
                        break;
                    default:
                        reader.Skip();
                        break;
                }

                name = null;
                // Advances from the value's last token to the next property name or to the closing
                // EndObject.
                reader.Read();
            }
        } catch (Exception e) {
            // Any exception, including the one from the StartObject check above, goes to the
            // context with the type name and the property being read, or null when none was.
            context.RethrowException(e, GetMemberAllAppPermissionsRequest_Def.Name, name);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context) {
        writer.WriteStartObject();
        // Each scalar property passes a callback that writes one value: WriteEnum for the member
        // type, the general StjScalarRW.Write overload for the Guids.
        context.SerializeProperty<AmExtendedMemberType>(writer, "memberType", GetMemberAllAppPermissionsRequest_Def.MemberType_Index, MemberType, (v) => { StjScalarRW.WriteEnum(writer, context, v);});
        context.SerializeProperty<System.Guid>(writer, "memberGuid", GetMemberAllAppPermissionsRequest_Def.MemberGuid_Index, MemberGuid, (v) => { StjScalarRW.Write(writer, context, v);});
        context.SerializeProperty<System.Guid>(writer, "memberDomainGuid", GetMemberAllAppPermissionsRequest_Def.MemberDomainGuid_Index, MemberDomainGuid, (v) => { StjScalarRW.Write(writer, context, v);});
        // The string lists use the list-of-scalars helper with a per-element callback, while the
        // condition filter below goes through the object helper with no callback.
        context.SerializeListOfScalarsProperty<string>(writer, "applicationFilter", GetMemberAllAppPermissionsRequest_Def.ApplicationFilter_Index, ApplicationFilter, (v) => { StjScalarRW.Write(writer, context, v);});
        context.SerializeListOfScalarsProperty<string>(writer, "permissionFilter", GetMemberAllAppPermissionsRequest_Def.PermissionFilter_Index, PermissionFilter, (v) => { StjScalarRW.Write(writer, context, v);});
        context.SerializeObjectProperty<ConditionFilter>(writer, "conditionsFilter", GetMemberAllAppPermissionsRequest_Def.ConditionsFilter_Index, ConditionsFilter);
        writer.WriteEndObject();
    }
}
