/*
 * Converts an update-user request, and its empty response, to and from JSON by hand with
 * Utf8JsonReader and Utf8JsonWriter. Each side works through a context object: StjReadContext
 * turns each JSON value into a property, and StjWriteContext writes each property under a name and
 * a number. Reading walks the object's tokens property by property and skips names it does not
 * know. Any exception is handed to the context together with the type name and the property being
 * read. The response type has no properties, so it reads by skipping every value and writes an
 * empty object.
 */
using RALROVO.DS3.Shared;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared
{
    #region UpdateUserRequest

    /// <summary>
    /// Every field is wrapped in NullableStruct, and each is read or written under a lowercase JSON
    /// name. GetAlias and GetDefinition return the values held in UpdateUserRequest_Def.
    /// </summary>
    public class UpdateUserRequest : IStjSerializable
    {
        /// <summary>
        /// Guid of user to update
        /// </summary>
        public virtual NullableStruct<Guid> Guid { get; set; }
        /// <summary>
        /// New firstname.
        /// </summary>
        public virtual NullableStruct<string> Firstname { get; set; }
        /// <summary>
        /// New surname.
        /// </summary>
        public virtual NullableStruct<string> Surname { get; set; }
        /// <summary>
        /// New description.
        /// </summary>
        public virtual NullableStruct<string> Description { get; set; }
        /// <summary>
        /// Valid from. Set NULL if client has no authority to set validity of user.
        /// </summary>
        public virtual NullableStruct<DateTime?> ValidFrom { get; set; }
        /// <summary>
        /// Valid to. Set NULL if client has no authority to set validity of user.
        /// </summary>
        public virtual NullableStruct<DateTime?> ValidTo { get; set; }
        /// <summary>
        /// New email. It is optional
        /// </summary>
        public virtual NullableStruct<string> Email { get; set; }
        /// <summary>
        /// New phone number. It is optional.
        /// </summary>
        public virtual NullableStruct<string> Phone { get; set; }
        /// <summary>
        /// Language of application. It is optional.
        /// </summary>
        public virtual NullableStruct<string> Language { get; set; }
        /// <summary>
        /// Authentication specification highly polymorfic.
        /// </summary>
        public virtual NullableStruct<AmAuthWrite> Auth { get; set; }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public UpdateUserRequest()
        {
        }

        /// <summary>
        /// Gets alias of the type.
        /// </summary>
        public virtual string GetAlias()
        {
            return UpdateUserRequest_Def.Name;
        }

        /// <summary>
        /// Gets def of properties.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return UpdateUserRequest_Def.Properties;
        }

        /// <summary>
        /// Reads the object from reader.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            // Declared outside the try so the catch can report which property was being read when
            // the failure happened.
            string CurrentProperty = null;

            try
            {
                // The reader must be on the object's opening token. If it is on any other token,
                // such as an array start, a JsonException is thrown; the catch reports it with no
                // property name.
                if (reader.TokenType != JsonTokenType.StartObject) throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();

                // At the top of each pass the reader is on a property name. The loop ends with the
                // reader left on the object's closing token.
                while (reader.TokenType != JsonTokenType.EndObject)
                {
                    // The switch compares names exactly, case included. A JSON name such as "Guid"
                    // matches no case and falls through to the default branch.
                    CurrentProperty = reader.GetString();
                    reader.Read();
                    switch (CurrentProperty)
                    {
                        case "guid":
                            // Only guid uses the non-nullable scalar reader. The other scalar
                            // fields use the Nullable variants.
                            Guid = context.DeserializeScalarGuid(ref reader);
                            break;
                        case "firstname":
                            Firstname = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case "surname":
                            Surname = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case "description":
                            Description = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case "validFrom":
                            ValidFrom = context.DeserializeScalarDateTimeNullable(ref reader);
                            break;
                        case "validTo":
                            ValidTo = context.DeserializeScalarDateTimeNullable(ref reader);
                            break;
                        case "email":
                            Email = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case "phone":
                            Phone = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case "language":
                            Language = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case "auth":
                            // The auth value is a nested object, so reading it is passed to the
                            // context's object deserializer.
                            Auth = context.DeserializeObject<AmAuthWrite>(ref reader);
                            break;
                        default:
                            // Skip passes over the whole value, including any nested object or
                            // array. It leaves the reader on the value's last token, the same
                            // position the named cases rely on.
                            reader.Skip();
                            break;
                    }
                    // Cleared so that a failure in the following Read is reported without the name
                    // of the property that already succeeded.
                    CurrentProperty = null;
                    // Moves from the last token of the value to the next property name or to the
                    // closing token.
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // Receives the type name and the current property, which is null outside a
                // property.
                context.RethrowException(ex, UpdateUserRequest_Def.Name, CurrentProperty);
            }
        }

        /// <summary>
        /// Writes the object to writer.
        /// </summary>

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // Each property is written with a fixed number: 0 for guid through 9 for auth, in the
            // same order as the lines below.
            context.SerializeProperty(writer, "guid", 0, Guid, (v) => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, "firstname", 1, Firstname, (v) => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, "surname", 2, Surname, (v) => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, "description", 3, Description, (v) => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, "validFrom", 4, ValidFrom, (v) => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, "validTo", 5, ValidTo, (v) => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, "email", 6, Email, (v) => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, "phone", 7, Phone, (v) => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, "language", 8, Language, (v) => StjScalarRW.Write(writer, context, v));
            // Auth uses the object variant because its value is an AmAuthWrite object, not a
            // scalar.
            context.SerializeObjectProperty(writer, "auth", 9, Auth);
            writer.WriteEndObject();
        }
    }
    #endregion

    #region UpdateUserResponse

    public static class UpdateUserResponse_Def
    {
        /// <summary>
        /// "UpdateUserResponse"
        /// </summary>
        public const string Name = "UpdateUserResponse";

        /// <summary>
        /// This dictionary is empty because the response has no properties.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
        });
    }

    public class UpdateUserResponse : IStjSerializable
    {
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public UpdateUserResponse() { }

        /// <summary>
        /// Gets alias of the type.
        /// </summary>
        public virtual string GetAlias()
        {
            return UpdateUserResponse_Def.Name;
        }

        /// <summary>
        /// Gets def of properties.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return UpdateUserResponse_Def.Properties;
        }

        /// <summary>
        /// Reads the object from reader.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string CurrentProperty = null;

            try
            {
                if (reader.TokenType != JsonTokenType.StartObject) throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();

                // Unlike the request reader, this loop continues only while the current token is a
                // property name. It stops at the first token of any other kind.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    CurrentProperty = reader.GetString();
                    reader.Read();
                    switch (CurrentProperty)
                    {
                        // With no known properties, every value is skipped.
                        default:
                            reader.Skip();
                            break;
                    }
                    CurrentProperty = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, UpdateUserResponse_Def.Name, CurrentProperty);
            }
        }

        /// <summary>
        /// Writes the object to writer.
        /// </summary>

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            // Always produces an empty JSON object.
            writer.WriteStartObject();
            writer.WriteEndObject();
        }
    }
    #endregion

}
