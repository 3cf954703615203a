/*
 * Represents a compact user reference: guid, login, native domain and relation type. AmUser uses
 * it for Creator and LastUpdater, and it is read and written as JSON the same way as AmUser. Read
 * checks for StartObject, matches each property name against the AmUserBase_Def constants and
 * skips the rest. Write emits the four properties in index order 0 to 3. GetFullName builds domain
 * and login the same way AmUser does.
 */
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
using System;
using System.Collections.ObjectModel;
using System.Text.Json;


namespace RALROVO.DS3.Shared
{
    public class AmUserBase : IStjSerializable
    {
        public virtual NullableStruct<Guid> Guid { get; set; }

        public virtual NullableStruct<string> Login { get; set; }

        public virtual NullableStruct<AmDomainBase> NativeDomain { get; set; }

        public virtual NullableStruct<AmRelationType> RelationType { get; set; }

        public AmUserBase() { }

        public virtual string GetAlias()
        {
            return "AmUserBase";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmUserBase_Def.Properties;
        }

        /// <summary>
        /// The reader must be on StartObject. The loop ends on the object's EndObject and leaves it
        /// as the current token, which lets a caller reading this as a nested value carry on from
        /// there. Missing properties stay unchanged, and a repeated name keeps its last value.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            // Reset to null after each value, so a failure between properties is reported without
            // a property name.
            string propname_ = null;

            try
            {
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

                    // A C# string switch compares with ordinal equality, so names must match
                    // exactly; "Login" would fall through to the skip branch.
                    switch (propname_)
                    {
                        case AmUserBase_Def.Guid_JsonName:
                            Guid = context.DeserializeScalarGuid(ref reader);
                            break;

                        case AmUserBase_Def.Login_JsonName:
                            Login = context.DeserializeScalarStringNullable(ref reader);
                            break;

                        case AmUserBase_Def.NativeDomain_JsonName:
                            NativeDomain = context.DeserializeObject<AmDomainBase>(ref reader);
                            break;

                        case AmUserBase_Def.RelationType_JsonName:
                            RelationType = context.DeserializeScalarEnum<AmRelationType>(ref reader);
                            break;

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
                context.RethrowException(e, AmUserBase_Def.Name, propname_);
            }
        }

        /// <summary>
        /// Follows the same pattern as AmUser.Write, limited to four fields. The index passed with
        /// each field matches AmUserBase_Def.Properties.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {


            // begin object
            writer.WriteStartObject();


            context.SerializeProperty<Guid>(writer, AmUserBase_Def.Guid_JsonName, AmUserBase_Def.Guid_Index, Guid, v => StjScalarRW.Write(writer, context, v));

            context.SerializeProperty<string>(writer, AmUserBase_Def.Login_JsonName, AmUserBase_Def.Login_Index, Login, v => StjScalarRW.Write(writer, context, v));

            context.SerializeObjectProperty(writer, AmUserBase_Def.NativeDomain_JsonName, AmUserBase_Def.NativeDomain_Index, NativeDomain);

            context.SerializeProperty<AmRelationType>(writer, AmUserBase_Def.RelationType_JsonName, AmUserBase_Def.RelationType_Index, RelationType, v => StjScalarRW.WriteEnum<AmRelationType>(writer, context, v));





            // end object
            writer.WriteEndObject();
        }


		
		/// <summary>
		/// For example, a native domain named X and a login y produce X\y. NativeDomain, its Name
		/// and Login must all hold values.
		/// </summary>
		public string GetFullName()
		{
			return NativeDomain.Value.Name.Value + "\\" + Login.Value;
		}



    }
}
