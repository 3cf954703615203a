/*
 * Models a user record and reads and writes it as JSON through the shared System.Text.Json
 * contexts. The record covers identity, names, state, validity dates, audit data, domain and group
 * memberships, and permissions. Every property is wrapped in NullableStruct and is filled by Read,
 * which dispatches each incoming property name to a typed helper on StjReadContext: scalar, enum,
 * nested object, list of objects or list of enums. Write emits the same properties in the order of
 * their AmUser_Def indices, 0 to 30. GetFullName combines the native domain's name with the login.
 */
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Text.Json;


namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// All members except GetFullName are virtual, so a subclass can replace how any property is
    /// stored or how the object is read and written.
    /// </summary>
    public class AmUser : IStjSerializable
    {
        public virtual NullableStruct<Guid> Guid { get; set; }

        public virtual NullableStruct<string> Login { get; set; }

        public virtual NullableStruct<AmDomainBase> NativeDomain { get; set; }

        public virtual NullableStruct<string> Firstname { get; set; }

        public virtual NullableStruct<string> Surname { get; set; }

        public virtual NullableStruct<AmUserState> State { get; set; }

        public virtual NullableStruct<AmUserBlockState> BlockState { get; set; }

        /// <summary>
        /// The wrapped type here is DateTime?, so the inner value can itself be null. Created, by
        /// contrast, wraps a plain DateTime and is read with DeserializeScalarDateTime rather than
        /// the Nullable variant.
        /// </summary>
        public virtual NullableStruct<DateTime?> ValidFrom { get; set; }

        public virtual NullableStruct<DateTime?> ValidTo { get; set; }

        public virtual NullableStruct<string> Description { get; set; }

        public virtual NullableStruct<string> Email { get; set; }

        public virtual NullableStruct<string> Phone { get; set; }

        public virtual NullableStruct<string> Language { get; set; }

        public virtual NullableStruct<DateTime> Created { get; set; }

        public virtual NullableStruct<AmUserBase> Creator { get; set; }

        public virtual NullableStruct<DateTime?> LastUpdate { get; set; }

        public virtual NullableStruct<AmUserBase> LastUpdater { get; set; }

        public virtual NullableStruct<DateTime?> LastLogin { get; set; }

        public virtual NullableStruct<DateTime?> LastAccess { get; set; }

        public virtual NullableStruct<AmAuthRead> Auth { get; set; }

        /// <summary>
        /// Each count property is read and written separately from its matching list. Nothing in
        /// this class compares a count with its list's length, so one can be present without the
        /// other.
        /// </summary>
        public virtual NullableStruct<System.Int32> ExternalDomainCount { get; set; }

        public virtual NullableStruct<List<AmDomainBase>> ExternalDomains { get; set; }

        public virtual NullableStruct<System.Int32> DirectGroupCount { get; set; }

        public virtual NullableStruct<List<AmGroupBase>> DirectGroups { get; set; }

        public virtual NullableStruct<System.Int32> IndirectGroupCount { get; set; }

        public virtual NullableStruct<List<AmGroupBase>> IndirectGroups { get; set; }

        public virtual NullableStruct<System.Int32> ImplicitGroupCount { get; set; }

        public virtual NullableStruct<List<AmGroupBase>> ImplicitGroups { get; set; }

        /// <summary>
        /// This is a list of enum values rather than objects, so Read and Write pass per-element
        /// delegates, ReadEnum and WriteEnum, to the list-of-scalars helpers.
        /// </summary>
        public virtual NullableStruct<List<AmEffectivePermission>> AllowedEffectivePermissions { get; set; }

        public virtual NullableStruct<List<AmTheMemberAppPermissions>> AppPermissions { get; set; }

        public virtual NullableStruct<AmRelationType> RelationType { get; set; }

        public AmUser() { }

        public virtual string GetAlias()
        {
            return "AmUser";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmUser_Def.Properties;
        }

        /// <summary>
        /// Requires the reader to be on the StartObject of a user object. The loop runs while the
        /// current token is a property name, so it stops on the matching EndObject and leaves that
        /// token current for the caller. Properties may arrive in any order, a repeated name keeps
        /// its last value, and names not handled by the switch are skipped. Properties absent from
        /// the JSON keep whatever value they had before Read, because the parameterless constructor
        /// sets nothing.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            // Holds the name of the property being read so the catch block can report it. It is
            // reset after each value, so an error between properties is reported without a stale
            // name.
            string propname_ = null;

            try
            {
                // Anything other than StartObject, such as a null, an array or a scalar, is
                // rejected before any property is touched; that exception still passes through the
                // catch below.
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));

                // advance past the object start brace
                reader.Read();

                // iterate over all properties in this object.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    // read the property name
                    propname_ = reader.GetString();

                    // advance to the associated value
                    reader.Read();

                    // Case labels must be constants, which is why AmUser_Def declares the JSON
                    // names as const strings. Each helper called here must leave the reader on its
                    // value's last token, as Skip does, so the Read at the bottom of the loop
                    // reaches the next name or EndObject.
                    switch (propname_)
                    {
                        case AmUser_Def.Guid_JsonName:
                            Guid = context.DeserializeScalarGuid(ref reader);
                            break;

                        case AmUser_Def.Login_JsonName:
                            Login = context.DeserializeScalarStringNullable(ref reader);
                            break;

                        case AmUser_Def.NativeDomain_JsonName:
                            NativeDomain = context.DeserializeObject<AmDomainBase>(ref reader);
                            break;

                        case AmUser_Def.Firstname_JsonName:
                            Firstname = context.DeserializeScalarStringNullable(ref reader);
                            break;

                        case AmUser_Def.Surname_JsonName:
                            Surname = context.DeserializeScalarStringNullable(ref reader);
                            break;

                        case AmUser_Def.State_JsonName:
                            // State is read as an enum scalar. BlockState, just below, is a nested
                            // object with its own reasons list and date.
                            State = context.DeserializeScalarEnum<AmUserState>(ref reader);
                            break;

                        case AmUser_Def.BlockState_JsonName:
                            BlockState = context.DeserializeObject<AmUserBlockState>(ref reader);
                            break;

                        case AmUser_Def.ValidFrom_JsonName:
                            ValidFrom = context.DeserializeScalarDateTimeNullable(ref reader);
                            break;

                        case AmUser_Def.ValidTo_JsonName:
                            ValidTo = context.DeserializeScalarDateTimeNullable(ref reader);
                            break;

                        case AmUser_Def.Description_JsonName:
                            Description = context.DeserializeScalarStringNullable(ref reader);
                            break;

                        case AmUser_Def.Email_JsonName:
                            Email = context.DeserializeScalarStringNullable(ref reader);
                            break;

                        case AmUser_Def.Phone_JsonName:
                            Phone = context.DeserializeScalarStringNullable(ref reader);
                            break;

                        case AmUser_Def.Language_JsonName:
                            Language = context.DeserializeScalarStringNullable(ref reader);
                            break;

                        case AmUser_Def.Created_JsonName:
                            // Created is the only date read with the non-nullable helper, matching
                            // its NullableStruct<DateTime> type.
                            Created = context.DeserializeScalarDateTime(ref reader);
                            break;

                        // Creator and LastUpdater are read as the smaller AmUserBase shape (guid,
                        // login, native domain, relation type), not as full AmUser objects.
                        case AmUser_Def.Creator_JsonName:
                            Creator = context.DeserializeObject<AmUserBase>(ref reader);
                            break;

                        case AmUser_Def.LastUpdate_JsonName:
                            LastUpdate = context.DeserializeScalarDateTimeNullable(ref reader);
                            break;

                        case AmUser_Def.LastUpdater_JsonName:
                            LastUpdater = context.DeserializeObject<AmUserBase>(ref reader);
                            break;

                        case AmUser_Def.LastLogin_JsonName:
                            LastLogin = context.DeserializeScalarDateTimeNullable(ref reader);
                            break;

                        case AmUser_Def.LastAccess_JsonName:
                            LastAccess = context.DeserializeScalarDateTimeNullable(ref reader);
                            break;

                        case AmUser_Def.Auth_JsonName:
                            Auth = context.DeserializeObject<AmAuthRead>(ref reader);
                            break;

                        case AmUser_Def.ExternalDomainCount_JsonName:
                            ExternalDomainCount = context.DeserializeScalarInt32(ref reader);
                            break;

                        case AmUser_Def.ExternalDomains_JsonName:
                            // Lists of nested objects use DeserializeListOfObjects with the
                            // element type; the three group lists below follow the same pattern.
                            ExternalDomains = context.DeserializeListOfObjects<AmDomainBase>(ref reader);
                            break;

                        case AmUser_Def.DirectGroupCount_JsonName:
                            DirectGroupCount = context.DeserializeScalarInt32(ref reader);
                            break;

                        case AmUser_Def.DirectGroups_JsonName:
                            DirectGroups = context.DeserializeListOfObjects<AmGroupBase>(ref reader);
                            break;

                        case AmUser_Def.IndirectGroupCount_JsonName:
                            IndirectGroupCount = context.DeserializeScalarInt32(ref reader);
                            break;

                        case AmUser_Def.IndirectGroups_JsonName:
                            IndirectGroups = context.DeserializeListOfObjects<AmGroupBase>(ref reader);
                            break;

                        case AmUser_Def.ImplicitGroupCount_JsonName:
                            ImplicitGroupCount = context.DeserializeScalarInt32(ref reader);
                            break;

                        case AmUser_Def.ImplicitGroups_JsonName:
                            ImplicitGroups = context.DeserializeListOfObjects<AmGroupBase>(ref reader);
                            break;

                        case AmUser_Def.AllowedEffectivePermissions_JsonName:
                            // Each array element is converted by
                            // StjScalarRW.ReadEnum<AmEffectivePermission>, passed as a method
                            // group.
                            AllowedEffectivePermissions = context.DeserializeListOfScalars<AmEffectivePermission>(ref reader, StjScalarRW.ReadEnum<AmEffectivePermission>);
                            break;

                        case AmUser_Def.AppPermissions_JsonName:
                            AppPermissions = context.DeserializeListOfObjects<AmTheMemberAppPermissions>(ref reader);
                            break;

                        case AmUser_Def.RelationType_JsonName:
                            RelationType = context.DeserializeScalarEnum<AmRelationType>(ref reader);
                            break;

                        // Unknown names are skipped whole, including any nested objects or arrays,
                        // so JSON with extra fields still reads.
                        default:
                            // We don't know this property. Skip it.
                            reader.Skip();
                            break;
                    }

                    // mark this as consumed
                    propname_ = null;

                    // advance to the next property name
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                // The type name from AmUser_Def.Name is passed with the exception, together with
                // the property name, which is null if the failure happened between properties.
                context.RethrowException(e, AmUser_Def.Name, propname_);
            }
        }

        /// <summary>
        /// Writes one JSON object. The calls follow index order 0 to 30 from AmUser_Def, so the
        /// output's property order matches that table. Reordering the calls would change the output
        /// but not what Read accepts, because Read matches by name. Each call receives the wrapped
        /// value plus a writer delegate or object helper; whether an unset value is written at all
        /// is left to the context.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {


            // begin object
            writer.WriteStartObject();


            // Scalar properties pass a lambda that captures writer and context. The
            // StjScalarRW.Write overload is chosen at compile time by the type of v, here Guid.
            context.SerializeProperty<Guid>(writer, AmUser_Def.Guid_JsonName, AmUser_Def.Guid_Index, Guid, v => StjScalarRW.Write(writer, context, v));

            context.SerializeProperty<string>(writer, AmUser_Def.Login_JsonName, AmUser_Def.Login_Index, Login, v => StjScalarRW.Write(writer, context, v));

            context.SerializeObjectProperty(writer, AmUser_Def.NativeDomain_JsonName, AmUser_Def.NativeDomain_Index, NativeDomain);

            context.SerializeProperty<string>(writer, AmUser_Def.Firstname_JsonName, AmUser_Def.Firstname_Index, Firstname, v => StjScalarRW.Write(writer, context, v));

            context.SerializeProperty<string>(writer, AmUser_Def.Surname_JsonName, AmUser_Def.Surname_Index, Surname, v => StjScalarRW.Write(writer, context, v));

            // Enums go through WriteEnum<T> instead of Write, mirroring DeserializeScalarEnum in
            // Read.
            context.SerializeProperty<AmUserState>(writer, AmUser_Def.State_JsonName, AmUser_Def.State_Index, State, v => StjScalarRW.WriteEnum<AmUserState>(writer, context, v));

            context.SerializeObjectProperty(writer, AmUser_Def.BlockState_JsonName, AmUser_Def.BlockState_Index, BlockState);

            context.SerializeProperty<DateTime?>(writer, AmUser_Def.ValidFrom_JsonName, AmUser_Def.ValidFrom_Index, ValidFrom, v => StjScalarRW.Write(writer, context, v));

            context.SerializeProperty<DateTime?>(writer, AmUser_Def.ValidTo_JsonName, AmUser_Def.ValidTo_Index, ValidTo, v => StjScalarRW.Write(writer, context, v));

            context.SerializeProperty<string>(writer, AmUser_Def.Description_JsonName, AmUser_Def.Description_Index, Description, v => StjScalarRW.Write(writer, context, v));

            context.SerializeProperty<string>(writer, AmUser_Def.Email_JsonName, AmUser_Def.Email_Index, Email, v => StjScalarRW.Write(writer, context, v));

            context.SerializeProperty<string>(writer, AmUser_Def.Phone_JsonName, AmUser_Def.Phone_Index, Phone, v => StjScalarRW.Write(writer, context, v));

            context.SerializeProperty<string>(writer, AmUser_Def.Language_JsonName, AmUser_Def.Language_Index, Language, v => StjScalarRW.Write(writer, context, v));

            context.SerializeProperty<DateTime>(writer, AmUser_Def.Created_JsonName, AmUser_Def.Created_Index, Created, v => StjScalarRW.Write(writer, context, v));

            context.SerializeObjectProperty(writer, AmUser_Def.Creator_JsonName, AmUser_Def.Creator_Index, Creator);

            context.SerializeProperty<DateTime?>(writer, AmUser_Def.LastUpdate_JsonName, AmUser_Def.LastUpdate_Index, LastUpdate, v => StjScalarRW.Write(writer, context, v));

            context.SerializeObjectProperty(writer, AmUser_Def.LastUpdater_JsonName, AmUser_Def.LastUpdater_Index, LastUpdater);

            context.SerializeProperty<DateTime?>(writer, AmUser_Def.LastLogin_JsonName, AmUser_Def.LastLogin_Index, LastLogin, v => StjScalarRW.Write(writer, context, v));

            context.SerializeProperty<DateTime?>(writer, AmUser_Def.LastAccess_JsonName, AmUser_Def.LastAccess_Index, LastAccess, v => StjScalarRW.Write(writer, context, v));

            context.SerializeObjectProperty(writer, AmUser_Def.Auth_JsonName, AmUser_Def.Auth_Index, Auth);

            context.SerializeProperty<System.Int32>(writer, AmUser_Def.ExternalDomainCount_JsonName, AmUser_Def.ExternalDomainCount_Index, ExternalDomainCount, v => StjScalarRW.Write(writer, context, v));

            // Lists of objects pass no element delegate, unlike the enum list
            // AllowedEffectivePermissions further down.
            context.SerializeListOfObjectsProperty(writer, AmUser_Def.ExternalDomains_JsonName, AmUser_Def.ExternalDomains_Index, ExternalDomains);

            context.SerializeProperty<System.Int32>(writer, AmUser_Def.DirectGroupCount_JsonName, AmUser_Def.DirectGroupCount_Index, DirectGroupCount, v => StjScalarRW.Write(writer, context, v));

            context.SerializeListOfObjectsProperty(writer, AmUser_Def.DirectGroups_JsonName, AmUser_Def.DirectGroups_Index, DirectGroups);

            context.SerializeProperty<System.Int32>(writer, AmUser_Def.IndirectGroupCount_JsonName, AmUser_Def.IndirectGroupCount_Index, IndirectGroupCount, v => StjScalarRW.Write(writer, context, v));

            context.SerializeListOfObjectsProperty(writer, AmUser_Def.IndirectGroups_JsonName, AmUser_Def.IndirectGroups_Index, IndirectGroups);

            context.SerializeProperty<System.Int32>(writer, AmUser_Def.ImplicitGroupCount_JsonName, AmUser_Def.ImplicitGroupCount_Index, ImplicitGroupCount, v => StjScalarRW.Write(writer, context, v));

            context.SerializeListOfObjectsProperty(writer, AmUser_Def.ImplicitGroups_JsonName, AmUser_Def.ImplicitGroups_Index, ImplicitGroups);

            context.SerializeListOfScalarsProperty(writer, AmUser_Def.AllowedEffectivePermissions_JsonName, AmUser_Def.AllowedEffectivePermissions_Index, AllowedEffectivePermissions, v => StjScalarRW.WriteEnum<AmEffectivePermission>(writer, context, v));

            context.SerializeListOfObjectsProperty(writer, AmUser_Def.AppPermissions_JsonName, AmUser_Def.AppPermissions_Index, AppPermissions);

            context.SerializeProperty<AmRelationType>(writer, AmUser_Def.RelationType_JsonName, AmUser_Def.RelationType_Index, RelationType, v => StjScalarRW.WriteEnum<AmRelationType>(writer, context, v));





            // end object
            writer.WriteEndObject();
        }


		
		public string GetFullName()
		{
			return NativeDomain.Value.Name.Value + "\\" + Login.Value;
		}



    }
}
