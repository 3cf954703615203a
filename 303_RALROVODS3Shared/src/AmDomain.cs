/*
 * Holds a domain record and converts it to and from JSON with System.Text.Json's Utf8JsonReader
 * and Utf8JsonWriter, working through the shared StjReadContext and StjWriteContext. Read walks
 * the object's properties and matches each camelCase JSON name to a property, handing scalars,
 * nested objects and lists to the context. Write emits the same names in the index order defined
 * by AmDomain_Def. AmDomain_Def supplies the type alias used in error reports and the
 * name-to-index map returned by GetDefinition. The literal names here, the _Index constants and
 * that map therefore have to stay aligned.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
namespace RALROVO.DS3.Shared {
    /// <remarks>
    /// domain data<br/><br/>
    /// 'format' is set to read only fields if 'withReadOnlyFields' is set to true<br/><br/>
    /// 'key' is set to identify this object in relations<br/>
    /// </remarks>
    public class AmDomain : RALROVO.Service.Shared.SerializationStj.IStjSerializable {
        /// <remarks>
        /// 'key' is set to identify this object in relations<br/>
        /// </remarks>
        public virtual NullableStruct<System.Guid> Guid { get; set; }
        /// <remarks>
        /// only allowed character: ä, ö, ü, Ä, Ö, Ü, ß, accent ils. A-Z, a-z, 0-9 and -, _, (, )<br/>
        /// </remarks>
        public virtual NullableStruct<string> Name { get; set; }
        public virtual NullableStruct<string> Description { get; set; }
        /// <summary>
        /// State is read with DeserializeScalarEnum and written with WriteEnum, the same pair used
        /// for the other enum properties in these types.
        /// </summary>
        public virtual NullableStruct<AmDomainState> State { get; set; }
        /// <remarks>
        /// 'format' is set to read only fields if 'withReadOnlyFields' is set to true<br/>
        /// </remarks>
        public virtual NullableStruct<RALROVO.DS3.Shared.AmDomainBlockState> BlockState { get; set; }
        /// <remarks>
        /// starting from (in utc), null means unlimited<br/>
        /// </remarks>
        public virtual NullableStruct<DateTime?> ValidFrom { get; set; }
        /// <remarks>
        /// until (in utc, exclusive), null means unlimited<br/>
        /// </remarks>
        public virtual NullableStruct<DateTime?> ValidTo { get; set; }
        public virtual NullableStruct<RALROVO.DS3.Shared.AmAuthPolicy> AuthPolicy { get; set; }
        /// <remarks>
        /// 'format' is set to read only fields if 'withReadOnlyFields' is set to true<br/>
        /// </remarks>
        public virtual NullableStruct<List<RALROVO.DS3.Shared.AmDomainLimitation>> Limitations { get; set; }
        /// <summary>
        /// Created is a non-nullable DateTime read with DeserializeScalarDateTime, whereas
        /// ValidFrom, ValidTo and LastUpdate hold DateTime? and are read with the nullable variant.
        /// </summary>
        public virtual NullableStruct<DateTime> Created { get; set; }
        /// <remarks>
        /// 'format' is set to read only fields if 'withReadOnlyFields' is set to true<br/>
        /// </remarks>
        public virtual NullableStruct<RALROVO.DS3.Shared.AmUserBase> Creator { get; set; }
        public virtual NullableStruct<DateTime?> LastUpdate { get; set; }
        /// <remarks>
        /// 'format' is set to read only fields if 'withReadOnlyFields' is set to true<br/>
        /// </remarks>
        public virtual NullableStruct<RALROVO.DS3.Shared.AmUserBase> LastUpdater { get; set; }
        /// <summary>
        /// UserCount, GroupCount and SubDomainCount are plain int counts read with
        /// DeserializeScalarInt32, kept apart from the SubDomains list itself.
        /// </summary>
        public virtual NullableStruct<int> UserCount { get; set; }
        public virtual NullableStruct<int> GroupCount { get; set; }
        /// <remarks>
        /// 'format' is set to read only fields if 'withReadOnlyFields' is set to true<br/>
        /// </remarks>
        public virtual NullableStruct<RALROVO.DS3.Shared.AmDomainBase> ParentDomain { get; set; }
        public virtual NullableStruct<int> SubDomainCount { get; set; }
        /// <remarks>
        /// 'format' is set to read only fields if 'withReadOnlyFields' is set to true<br/>
        /// </remarks>
        public virtual NullableStruct<List<RALROVO.DS3.Shared.AmDomainBase>> SubDomains { get; set; }
        #region Read/Write Enhancements
        /// <summary>
        /// Returns the constant alias "AmDomain" from AmDomain_Def; Read passes the same constant
        /// to RethrowException.
        /// </summary>
        public virtual string GetAlias() {
            return AmDomain_Def.Name;
        }
        /// <summary>
        /// Returns the one static map shared by every instance, keyed by JSON property name; for
        /// example "limitations" maps to 8.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition() {
            return AmDomain_Def.Properties;
        }
        /// <summary>
        /// Expects the reader on the StartObject token of a domain object and leaves it on the
        /// matching EndObject. A property missing from the JSON keeps whatever value this instance
        /// already had, and a repeated name overwrites the earlier value. For
        /// {"name":"x","foo":[1],"userCount":3}, name is read, the unknown "foo" array is skipped
        /// to its EndArray, UserCount becomes 3, and the final Read lands on EndObject, which ends
        /// the loop.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, RALROVO.Service.Shared.SerializationStj.StjReadContext context) {
            // Tracks the property being read so a failure can be reported with its name; null
            // means the error happened outside any property value.
            string propertyName = null;
            try {
                // This check sits inside the try, so a wrong starting token is also reported
                // through RethrowException, with no property name.
                if(reader.TokenType!=JsonTokenType.StartObject) {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }
                // Moves from StartObject to the first property name, or straight to EndObject for
                // {}, in which case the loop body never runs.
                reader.Read();
                while (reader.TokenType==JsonTokenType.PropertyName) {
                    propertyName = reader.GetString();
                    // Advances from the property name to its value token, which is where each
                    // Deserialize call and Skip expect to start.
                    reader.Read();
                    // Names are compared with C#'s ordinal, case-sensitive string switch, so
                    // "Name" or "GUID" fall to the default branch.
                    switch (propertyName) {
                    case "guid": Guid = context.DeserializeScalarGuid(ref reader); break;
                    case "name": Name = context.DeserializeScalarStringNullable(ref reader); break;
                    case "description": Description = context.DeserializeScalarStringNullable(ref reader); break;
                    case "state": State = context.DeserializeScalarEnum<AmDomainState>(ref reader); break;
                    case "blockState": BlockState = context.DeserializeObject<AmDomainBlockState>(ref reader); break;
                    case "validFrom": ValidFrom = context.DeserializeScalarDateTimeNullable(ref reader); break;
                    case "validTo": ValidTo = context.DeserializeScalarDateTimeNullable(ref reader); break;
                    case "authPolicy": AuthPolicy = context.DeserializeObject<AmAuthPolicy>(ref reader); break;
                    case "limitations": Limitations = context.DeserializeListOfObjects<AmDomainLimitation>(ref reader); break;
                    case "created": Created = context.DeserializeScalarDateTime(ref reader); break;
                    case "creator": Creator = context.DeserializeObject<AmUserBase>(ref reader); break;
                    case "lastUpdate": LastUpdate = context.DeserializeScalarDateTimeNullable(ref reader); break;
                    case "lastUpdater": LastUpdater = context.DeserializeObject<AmUserBase>(ref reader); break;
                    case "userCount": UserCount = context.DeserializeScalarInt32(ref reader); break;
                    case "groupCount": GroupCount = context.DeserializeScalarInt32(ref reader); break;
                    case "parentDomain": ParentDomain = context.DeserializeObject<AmDomainBase>(ref reader); break;
                    case "subDomainCount": SubDomainCount = context.DeserializeScalarInt32(ref reader); break;
                    case "subDomains": SubDomains = context.DeserializeListOfObjects<AmDomainBase>(ref reader); break;
                    // Unknown names are ignored; Skip moves past the whole value, including nested
                    // objects or arrays, and stops on its last token.
                    default: reader.Skip(); break;
                    }
                    // Cleared before the next Read so that an error while advancing between
                    // properties is not attributed to the property just finished.
                    propertyName = null;
                    // Relies on each branch leaving the reader on the last token of its value, as
                    // Skip does; this Read then lands on the next property name or on EndObject.
                    reader.Read();
                }
            }
            catch(Exception e) {
                // Every exception from the loop, including the StartObject check, is handed to the
                // context together with the type alias and the current property name.
                context.RethrowException(e, AmDomain_Def.Name, propertyName);
            }
        }
        /// <summary>
        /// Always writes an opening and closing brace and passes every property to the context in
        /// index order 0 to 17; the context decides what each call writes.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, RALROVO.Service.Shared.SerializationStj.StjWriteContext context) {
            writer.WriteStartObject();
            // Scalar properties pass a lambda that writes only the bare value with StjScalarRW,
            // while the name and index go to the context as separate arguments.
            context.SerializeProperty(writer, "guid", AmDomain_Def.Guid_Index, Guid, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeProperty(writer, "name", AmDomain_Def.Name_Index, Name, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeProperty(writer, "description", AmDomain_Def.Description_Index, Description, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeProperty(writer, "state", AmDomain_Def.State_Index, State, v => { StjScalarRW.WriteEnum(writer, context, v); } );
            // Nested objects go through SerializeObjectProperty with the element type instead of a
            // scalar lambda.
            context.SerializeObjectProperty<RALROVO.DS3.Shared.AmDomainBlockState>(writer, "blockState", AmDomain_Def.BlockState_Index, BlockState);
            context.SerializeProperty(writer, "validFrom", AmDomain_Def.ValidFrom_Index, ValidFrom, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeProperty(writer, "validTo", AmDomain_Def.ValidTo_Index, ValidTo, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeObjectProperty<RALROVO.DS3.Shared.AmAuthPolicy>(writer, "authPolicy", AmDomain_Def.AuthPolicy_Index, AuthPolicy);
            // Lists of objects use SerializeListOfObjectsProperty; Limitations and SubDomains are
            // the only list properties in this type.
            context.SerializeListOfObjectsProperty<RALROVO.DS3.Shared.AmDomainLimitation>(writer, "limitations", AmDomain_Def.Limitations_Index, Limitations);
            context.SerializeProperty(writer, "created", AmDomain_Def.Created_Index, Created, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeObjectProperty<RALROVO.DS3.Shared.AmUserBase>(writer, "creator", AmDomain_Def.Creator_Index, Creator);
            context.SerializeProperty(writer, "lastUpdate", AmDomain_Def.LastUpdate_Index, LastUpdate, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeObjectProperty<RALROVO.DS3.Shared.AmUserBase>(writer, "lastUpdater", AmDomain_Def.LastUpdater_Index, LastUpdater);
            context.SerializeProperty(writer, "userCount", AmDomain_Def.UserCount_Index, UserCount, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeProperty(writer, "groupCount", AmDomain_Def.GroupCount_Index, GroupCount, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeObjectProperty<RALROVO.DS3.Shared.AmDomainBase>(writer, "parentDomain", AmDomain_Def.ParentDomain_Index, ParentDomain);
            context.SerializeProperty(writer, "subDomainCount", AmDomain_Def.SubDomainCount_Index, SubDomainCount, v => { StjScalarRW.Write(writer, context, v); } );
            context.SerializeListOfObjectsProperty<RALROVO.DS3.Shared.AmDomainBase>(writer, "subDomains", AmDomain_Def.SubDomains_Index, SubDomains);
            writer.WriteEndObject();
        }
        #endregion Read/Write Enhancements
    }
}
