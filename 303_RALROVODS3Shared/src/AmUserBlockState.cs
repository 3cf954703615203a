/*
 * Describes a user's block state as a list of block-reason enum values plus a nullable date,
 * TooManyInvalidLoginsBlockedTo, and reads and writes both as one JSON object. AmUser holds it as
 * BlockState. Read uses the same name-dispatch loop as the other models. Write emits the reasons
 * and then the date, matching indices 0 and 1 in AmUserBlockState_Def.
 */
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Text.Json;


namespace RALROVO.DS3.Shared
{
    public class AmUserBlockState : IStjSerializable
    {
        public virtual NullableStruct<List<AmUserBlockReasons>> Reasons { get; set; }

        public virtual NullableStruct<DateTime?> TooManyInvalidLoginsBlockedTo { get; set; }

        public AmUserBlockState() { }

        public virtual string GetAlias()
        {
            return "AmUserBlockState";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmUserBlockState_Def.Properties;
        }

        /// <summary>
        /// Starts on StartObject and stops on the matching EndObject. Unknown names are skipped,
        /// and when a name repeats, the last copy wins.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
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

                    switch (propname_)
                    {
                        case AmUserBlockState_Def.Reasons_JsonName:
                            // Reasons is an array of enum values, so each element is converted by
                            // StjScalarRW.ReadEnum<AmUserBlockReasons>, passed as a method group.
                            Reasons = context.DeserializeListOfScalars<AmUserBlockReasons>(ref reader, StjScalarRW.ReadEnum<AmUserBlockReasons>);
                            break;

                        case AmUserBlockState_Def.TooManyInvalidLoginsBlockedTo_JsonName:
                            TooManyInvalidLoginsBlockedTo = context.DeserializeScalarDateTimeNullable(ref reader);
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
                // Reports the failure with the type name and, if a value was being read, that
                // property's name.
                context.RethrowException(e, AmUserBlockState_Def.Name, propname_);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {


            // begin object
            writer.WriteStartObject();


            // Lists of enums take an element writer; WriteEnum here is the counterpart of the
            // ReadEnum used in Read.
            context.SerializeListOfScalarsProperty(writer, AmUserBlockState_Def.Reasons_JsonName, AmUserBlockState_Def.Reasons_Index, Reasons, v => StjScalarRW.WriteEnum<AmUserBlockReasons>(writer, context, v));

            context.SerializeProperty<DateTime?>(writer, AmUserBlockState_Def.TooManyInvalidLoginsBlockedTo_JsonName, AmUserBlockState_Def.TooManyInvalidLoginsBlockedTo_Index, TooManyInvalidLoginsBlockedTo, v => StjScalarRW.Write(writer, context, v));





            // end object
            writer.WriteEndObject();
        }


    }
}
