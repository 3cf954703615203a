/*
 * Defines JSON request and response types for creating users and for deleting domains, groups,
 * user devices and users, each read and written by hand with System.Text.Json's Utf8JsonReader and
 * Utf8JsonWriter. Each message class pairs with a static _Def class. GetAlias returns that class's
 * Name, and GetDefinition returns its read-only Properties map from JSON name to index. Read
 * starts on the object's StartObject token and walks it property by property. It hands each known
 * value to a StjReadContext helper, skips unknown ones, and routes any exception through
 * context.RethrowException with the type name and current property. Write emits one object,
 * passing each property with its JSON name and _Def index to StjWriteContext. A JSON name appears
 * as a _Def constant, a Read case label and a Write literal, so a rename must change all three.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALROVO.Service.Shared;
using RALROVO.Service.Shared.Rest.V3;
using System.Text.Json;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// Carries the fields for creating a user, each wrapped in NullableStruct. Read assigns only
    /// the properties whose names appear in the input, so a property absent from the JSON keeps
    /// whatever value it held before Read was called.
    /// </summary>
    public class CreateUserRequest : IStjSerializable
    {
        #region Implementation (properties)

        /// <summary>
        /// DomainGuid is the only Guid field here and is read with DeserializeScalarGuid, while the
        /// text fields go through DeserializeScalarStringNullable.
        /// </summary>
        public virtual NullableStruct<Guid> DomainGuid { get; set; }
        public virtual NullableStruct<string> Login { get; set; }
        public virtual NullableStruct<string> Firstname { get; set; }
        public virtual NullableStruct<string> Surname { get; set; }
        public virtual NullableStruct<string> Description { get; set; }
        /// <summary>
        /// ValidFrom and ValidTo wrap DateTime? rather than DateTime, which matches the
        /// DeserializeScalarDateTimeNullable call that fills them in Read.
        /// </summary>
        public virtual NullableStruct<DateTime?> ValidFrom { get; set; }
        public virtual NullableStruct<DateTime?> ValidTo { get; set; }
        public virtual NullableStruct<string> Email { get; set; }
        public virtual NullableStruct<string> Phone { get; set; }
        public virtual NullableStruct<string> Language { get; set; }
        /// <summary>
        /// Auth is the one nested object. Read fills it through
        /// context.DeserializeObject&lt;AmAuthWrite&gt; and Write emits it through
        /// SerializeObjectProperty&lt;AmAuthWrite&gt;, so AmAuthWrite's own members decide the
        /// inner JSON shape.
        /// </summary>
        public virtual NullableStruct<AmAuthWrite> Auth { get; set; }

        #endregion // Implementation (properties)

        #region IStjSerializable Members

        /// <summary>
        /// The alias is CreateUserRequest_Def.Name, the same constant Read passes to
        /// context.RethrowException when parsing fails.
        /// </summary>
        public virtual string GetAlias() => CreateUserRequest_Def.Name;
        /// <summary>
        /// Returns one static, read-only map shared by every instance of this type, so no caller
        /// can add or remove entries through it.
        /// </summary>
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition() => CreateUserRequest_Def.Properties;
        /// <summary>
        /// Expects the reader on this object's StartObject token and leaves it on the matching
        /// EndObject token, so the caller's next Read moves past the object. Properties may arrive
        /// in any order. A name repeated in the input is assigned each time, so the last occurrence
        /// wins.
        /// </summary>
        public virtual void Read(ref System.Text.Json.Utf8JsonReader reader, StjReadContext context)
        {
            // Holds the property being parsed so a failure can name it. It is null before the
            // first property name and between properties, so an error outside a value reports no
            // property.
            string currentPropertyName = null;
            // The try also covers the StartObject check, so even a wrong starting token is passed
            // to context.RethrowException together with this type's name.
            try
            {
                // Guards the precondition: a null, array, string or number token here throws
                // instead of being walked as if it held properties.
                if (reader.TokenType != System.Text.Json.JsonTokenType.StartObject) { throw new System.Text.Json.JsonException($@"Expected StartObject token but found {reader.TokenType}."); }
                reader.Read(); // Move past StartObject.

                // Runs while the current token is a property name. For an empty object {} the
                // first token after StartObject is EndObject, the body never runs, and every
                // property stays untouched.
                while (reader.TokenType == System.Text.Json.JsonTokenType.PropertyName)
                {
                    // GetString returns the unescaped name, so a name written with JSON escape
                    // sequences still matches its case label.
                    currentPropertyName = reader.GetString();
                    // Advances from the property name to the first token of its value; every case
                    // below starts on that token.
                    reader.Read();

                    // String switch matching is ordinal and case-sensitive: a key spelled Login or
                    // LOGIN falls to default and is skipped, leaving the Login property unchanged.
                    switch (currentPropertyName)
                    {
                        case @"domainGuid":
                            // The loop expects each DeserializeScalar call to leave the reader on
                            // the value's own token, because the Read after the switch is what
                            // moves on.
                            DomainGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        case @"login":
                            Login = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case @"firstname":
                            Firstname = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case @"surname":
                            Surname = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case @"description":
                            Description = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case @"validFrom":
                            ValidFrom = context.DeserializeScalarDateTimeNullable(ref reader);
                            break;
                        case @"validTo":
                            ValidTo = context.DeserializeScalarDateTimeNullable(ref reader);
                            break;
                        case @"email":
                            Email = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case @"phone":
                            Phone = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case @"language":
                            Language = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case @"auth":
                            // The value token here is the nested object's StartObject, and the
                            // loop expects the call to leave the reader on that object's
                            // EndObject.
                            Auth = context.DeserializeObject<AmAuthWrite>(ref reader);
                            break;
                        default:
                            // Unknown properties are discarded. Skip moves from a StartObject or
                            // StartArray to its matching end token and stays put on a primitive,
                            // so either way the reader ends on the value's last token.
                            // Utf8JsonReader.Skip throws when the reader holds partial input
                            // (IsFinalBlock false), so the whole object must be buffered.
                            reader.Skip();
                            break;
                    }
                    // Cleared before advancing, so an error on the next property name or the
                    // closing token is not reported against the property just finished.
                    currentPropertyName = null;
                    // Moves off the value's last token to the next property name or to EndObject.
                    // Trace for {"login":"a","x":[1]}: after login's String token this Read
                    // reaches PropertyName x. The next Read reaches StartArray, Skip lands on
                    // EndArray, and this Read reaches EndObject, ending the loop.
                    reader.Read();
                }
            }
            catch (Exception ex) { context.RethrowException(ex, CreateUserRequest_Def.Name, currentPropertyName); }
        }

        /// <summary>
        /// Writes properties in a fixed order, domainGuid through auth, whatever order they were
        /// read in. Each scalar call hands the JSON name, the _Def index, the wrapped value and a
        /// lambda that writes a bare value through StjScalarRW.Write.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // The domainGuid literal must equal the case label in Read, or an object written here
            // would not read back into DomainGuid.
            context.SerializeProperty(writer, @"domainGuid", CreateUserRequest_Def.DomainGuid_Index, this.DomainGuid, v => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, @"login", CreateUserRequest_Def.Login_Index, this.Login, v => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, @"firstname", CreateUserRequest_Def.Firstname_Index, this.Firstname, v => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, @"surname", CreateUserRequest_Def.Surname_Index, this.Surname, v => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, @"description", CreateUserRequest_Def.Description_Index, this.Description, v => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, @"validFrom", CreateUserRequest_Def.ValidFrom_Index, this.ValidFrom, v => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, @"validTo", CreateUserRequest_Def.ValidTo_Index, this.ValidTo, v => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, @"email", CreateUserRequest_Def.Email_Index, this.Email, v => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, @"phone", CreateUserRequest_Def.Phone_Index, this.Phone, v => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, @"language", CreateUserRequest_Def.Language_Index, this.Language, v => StjScalarRW.Write(writer, context, v));
            // Nested objects take no lambda here; this is the write-side counterpart of
            // DeserializeObject in Read.
            context.SerializeObjectProperty<AmAuthWrite>(writer, @"auth", CreateUserRequest_Def.Auth_Index, this.Auth);
            // Closes the object opened above, so Write always emits exactly one complete JSON
            // object that a caller can place as a property value or array element.
            writer.WriteEndObject();
        }
        #endregion // IStjSerializable Members
    }
    // class CreateUserRequest

    public static class CreateUserResponse_Def
    {
        /// <summary>
        /// Holds the constants for CreateUserResponse: its alias, plus an index and a JSON name for
        /// its one property.
        /// </summary>
        public const string Name = "CreateUserResponse";

        /// <summary>
        /// Index 0 pairs with JSON name guid; Properties maps the name to this index, and Write
        /// passes the same index to SerializeProperty.
        /// </summary>
        public const int Guid_Index = 0;
        public const string Guid_JsonName = "guid";

        /// <summary>
        /// Built once during static initialization. The ReadOnlyDictionary wraps a Dictionary
        /// created inline that no other code holds, so its entries cannot change afterwards.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>()
            {
                { Guid_JsonName, Guid_Index },
            });
    }

    /// <summary>
    /// Carries one Guid, read and written with the same token walk as CreateUserRequest.
    /// </summary>
    public class CreateUserResponse : IStjSerializable
    {
        #region Implementation (properties)

        /// <summary>
        /// The property shares its name with the System.Guid type. C# resolves Guid to the type in
        /// type positions such as NullableStruct&lt;Guid&gt; and to this property in Read's
        /// assignment.
        /// </summary>
        public virtual NullableStruct<Guid> Guid { get; set; }

        #endregion // Implementation (properties)

        #region IStjSerializable Members

        public virtual string GetAlias() => CreateUserResponse_Def.Name;
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition() => CreateUserResponse_Def.Properties;
        /// <summary>
        /// Same contract as CreateUserRequest.Read: starts on StartObject, ends on the matching
        /// EndObject, and recognizes only the guid name.
        /// </summary>
        public virtual void Read(ref System.Text.Json.Utf8JsonReader reader, StjReadContext context)
        {
            string currentPropertyName = null;
            try
            {
                if (reader.TokenType != System.Text.Json.JsonTokenType.StartObject) { throw new System.Text.Json.JsonException($@"Expected StartObject token but found {reader.TokenType}."); }
                reader.Read(); // Move past StartObject.

                while (reader.TokenType == System.Text.Json.JsonTokenType.PropertyName)
                {
                    currentPropertyName = reader.GetString();
                    reader.Read();

                    switch (currentPropertyName)
                    {
                        case @"guid":
                            // A repeated guid key assigns again, so the later value overwrites the
                            // earlier one.
                            Guid = context.DeserializeScalarGuid(ref reader);
                            break;
                        default:
                            // Any other name, including Guid with a capital G, is skipped and
                            // leaves the property unchanged.
                            reader.Skip();
                            break;
                    }
                    currentPropertyName = null;
                    reader.Read();
                }
            }
            catch (Exception ex) { context.RethrowException(ex, CreateUserResponse_Def.Name, currentPropertyName); }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // How an unset NullableStruct is written is decided inside SerializeProperty, not
            // here.
            context.SerializeProperty(writer, @"guid", CreateUserResponse_Def.Guid_Index, this.Guid, v => StjScalarRW.Write(writer, context, v));
            writer.WriteEndObject();
        }
        #endregion // IStjSerializable Members
    }
    // class CreateUserResponse

    public static class DeleteDomainPhysicallyRequest_Def
    {
        /// <summary>
        /// Constants for DeleteDomainPhysicallyRequest, which carries a single guid at index 0.
        /// </summary>
        public const string Name = "DeleteDomainPhysicallyRequest";

        public const int Guid_Index = 0;
        public const string Guid_JsonName = "guid";

        /// <summary>
        /// Same single-entry map as CreateUserResponse_Def; only the Name constant differs between
        /// the two.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>()
            {
                { Guid_JsonName, Guid_Index },
            });
    }

    /// <summary>
    /// Carries one Guid with exactly the JSON shape of CreateUserResponse, so the body alone cannot
    /// tell the two apart; only the alias and the _Def constants used differ.
    /// </summary>
    public class DeleteDomainPhysicallyRequest : IStjSerializable
    {
        #region Implementation (properties)

        public virtual NullableStruct<Guid> Guid { get; set; }

        #endregion // Implementation (properties)

        #region IStjSerializable Members

        public virtual string GetAlias() => DeleteDomainPhysicallyRequest_Def.Name;
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition() => DeleteDomainPhysicallyRequest_Def.Properties;
        /// <summary>
        /// Parsing errors are reported under the name DeleteDomainPhysicallyRequest, which keeps
        /// them distinct from the identical walk in CreateUserResponse.Read.
        /// </summary>
        public virtual void Read(ref System.Text.Json.Utf8JsonReader reader, StjReadContext context)
        {
            string currentPropertyName = null;
            try
            {
                if (reader.TokenType != System.Text.Json.JsonTokenType.StartObject) { throw new System.Text.Json.JsonException($@"Expected StartObject token but found {reader.TokenType}."); }
                reader.Read(); // Move past StartObject.

                while (reader.TokenType == System.Text.Json.JsonTokenType.PropertyName)
                {
                    currentPropertyName = reader.GetString();
                    reader.Read();

                    switch (currentPropertyName)
                    {
                        // The label guid must stay equal to Guid_JsonName in
                        // DeleteDomainPhysicallyRequest_Def and to the literal in Write.
                        case @"guid":
                            Guid = context.DeserializeScalarGuid(ref reader);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                    currentPropertyName = null;
                    reader.Read();
                }
            }
            catch (Exception ex) { context.RethrowException(ex, DeleteDomainPhysicallyRequest_Def.Name, currentPropertyName); }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // Writes the guid property at index 0, the only entry in this type's Properties map.
            context.SerializeProperty(writer, @"guid", DeleteDomainPhysicallyRequest_Def.Guid_Index, this.Guid, v => StjScalarRW.Write(writer, context, v));
            writer.WriteEndObject();
        }
        #endregion // IStjSerializable Members
    }
    // class DeleteDomainPhysicallyRequest

    public static class DeleteDomainPhysicallyResponse_Def
    {
        /// <summary>
        /// Constants for a response with no properties: only the alias name is defined.
        /// </summary>
        public const string Name = "DeleteDomainPhysicallyResponse";

        /// <summary>
        /// The empty initializer is valid C#, so GetDefinition returns a map with Count 0.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>()
            {
            });
    }

    /// <summary>
    /// Carries no data; its JSON form is the empty object.
    /// </summary>
    public class DeleteDomainPhysicallyResponse : IStjSerializable
    {
        #region Implementation (properties)

        #endregion // Implementation (properties)

        #region IStjSerializable Members

        public virtual string GetAlias() => DeleteDomainPhysicallyResponse_Def.Name;
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition() => DeleteDomainPhysicallyResponse_Def.Properties;
        /// <summary>
        /// Accepts any object and discards its contents. For {"status":"ok","items":[1,2]} the loop
        /// skips status's String, skips items from StartArray to EndArray, and stops on EndObject,
        /// setting nothing.
        /// </summary>
        public virtual void Read(ref System.Text.Json.Utf8JsonReader reader, StjReadContext context)
        {
            string currentPropertyName = null;
            try
            {
                if (reader.TokenType != System.Text.Json.JsonTokenType.StartObject) { throw new System.Text.Json.JsonException($@"Expected StartObject token but found {reader.TokenType}."); }
                reader.Read(); // Move past StartObject.

                while (reader.TokenType == System.Text.Json.JsonTokenType.PropertyName)
                {
                    currentPropertyName = reader.GetString();
                    reader.Read();

                    switch (currentPropertyName)
                    {
                        // With only a default branch, every property name is skipped, so extra
                        // fields in the input never cause an error.
                        default:
                            reader.Skip();
                            break;
                    }
                    currentPropertyName = null;
                    reader.Read();
                }
            }
            catch (Exception ex) { context.RethrowException(ex, DeleteDomainPhysicallyResponse_Def.Name, currentPropertyName); }
        }

        /// <summary>
        /// Always writes {} without reading anything from the instance.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            writer.WriteEndObject();
        }
        #endregion // IStjSerializable Members
    }
    // class DeleteDomainPhysicallyResponse

    public static class DeleteDomainVirtuallyRequest_Def
    {
        /// <summary>
        /// Constants for DeleteDomainVirtuallyRequest: again a single guid at index 0.
        /// </summary>
        public const string Name = "DeleteDomainVirtuallyRequest";

        public const int Guid_Index = 0;
        public const string Guid_JsonName = "guid";

        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>()
            {
                { Guid_JsonName, Guid_Index },
            });
    }

    /// <summary>
    /// Same one-Guid JSON shape as DeleteDomainPhysicallyRequest; the alias is what tells the two
    /// apart.
    /// </summary>
    public class DeleteDomainVirtuallyRequest : IStjSerializable
    {
        #region Implementation (properties)

        public virtual NullableStruct<Guid> Guid { get; set; }

        #endregion // Implementation (properties)

        #region IStjSerializable Members

        public virtual string GetAlias() => DeleteDomainVirtuallyRequest_Def.Name;
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition() => DeleteDomainVirtuallyRequest_Def.Properties;
        /// <summary>
        /// Follows the same token walk as the other single-Guid types, reporting failures under
        /// DeleteDomainVirtuallyRequest.
        /// </summary>
        public virtual void Read(ref System.Text.Json.Utf8JsonReader reader, StjReadContext context)
        {
            string currentPropertyName = null;
            try
            {
                if (reader.TokenType != System.Text.Json.JsonTokenType.StartObject) { throw new System.Text.Json.JsonException($@"Expected StartObject token but found {reader.TokenType}."); }
                reader.Read(); // Move past StartObject.

                while (reader.TokenType == System.Text.Json.JsonTokenType.PropertyName)
                {
                    currentPropertyName = reader.GetString();
                    reader.Read();

                    switch (currentPropertyName)
                    {
                        case @"guid":
                            // The reader is on the guid value's token here, and the loop expects
                            // DeserializeScalarGuid to leave it there.
                            Guid = context.DeserializeScalarGuid(ref reader);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                    currentPropertyName = null;
                    reader.Read();
                }
            }
            catch (Exception ex) { context.RethrowException(ex, DeleteDomainVirtuallyRequest_Def.Name, currentPropertyName); }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // The literal guid matches the case label in Read, so this object round-trips through
            // Write and Read.
            context.SerializeProperty(writer, @"guid", DeleteDomainVirtuallyRequest_Def.Guid_Index, this.Guid, v => StjScalarRW.Write(writer, context, v));
            writer.WriteEndObject();
        }
        #endregion // IStjSerializable Members
    }
    // class DeleteDomainVirtuallyRequest

    public static class DeleteDomainVirtuallyResponse_Def
    {
        /// <summary>
        /// Constants for a property-less response; only the alias is set.
        /// </summary>
        public const string Name = "DeleteDomainVirtuallyResponse";

        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>()
            {
            });
    }

    /// <summary>
    /// Carries no data; reads by skipping every property and writes {}.
    /// </summary>
    public class DeleteDomainVirtuallyResponse : IStjSerializable
    {
        #region Implementation (properties)

        #endregion // Implementation (properties)

        #region IStjSerializable Members

        public virtual string GetAlias() => DeleteDomainVirtuallyResponse_Def.Name;
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition() => DeleteDomainVirtuallyResponse_Def.Properties;
        /// <summary>
        /// Leaves the reader on the object's EndObject, whatever properties the input contains.
        /// </summary>
        public virtual void Read(ref System.Text.Json.Utf8JsonReader reader, StjReadContext context)
        {
            string currentPropertyName = null;
            try
            {
                if (reader.TokenType != System.Text.Json.JsonTokenType.StartObject) { throw new System.Text.Json.JsonException($@"Expected StartObject token but found {reader.TokenType}."); }
                reader.Read(); // Move past StartObject.

                while (reader.TokenType == System.Text.Json.JsonTokenType.PropertyName)
                {
                    currentPropertyName = reader.GetString();
                    reader.Read();

                    switch (currentPropertyName)
                    {
                        // Every name is skipped, including nested objects and arrays, which Skip
                        // passes over whole.
                        default:
                            reader.Skip();
                            break;
                    }
                    currentPropertyName = null;
                    reader.Read();
                }
            }
            catch (Exception ex) { context.RethrowException(ex, DeleteDomainVirtuallyResponse_Def.Name, currentPropertyName); }
        }

        /// <summary>
        /// Emits the empty object regardless of instance state.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            writer.WriteEndObject();
        }
        #endregion // IStjSerializable Members
    }
    // class DeleteDomainVirtuallyResponse

    public static class DeleteGroupPhysicallyRequest_Def
    {
        /// <summary>
        /// Constants for DeleteGroupPhysicallyRequest, one guid at index 0.
        /// </summary>
        public const string Name = "DeleteGroupPhysicallyRequest";

        public const int Guid_Index = 0;
        public const string Guid_JsonName = "guid";

        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>()
            {
                { Guid_JsonName, Guid_Index },
            });
    }

    /// <summary>
    /// One Guid with the same JSON shape as the domain delete requests; only the alias differs.
    /// </summary>
    public class DeleteGroupPhysicallyRequest : IStjSerializable
    {
        #region Implementation (properties)

        public virtual NullableStruct<Guid> Guid { get; set; }

        #endregion // Implementation (properties)

        #region IStjSerializable Members

        public virtual string GetAlias() => DeleteGroupPhysicallyRequest_Def.Name;
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition() => DeleteGroupPhysicallyRequest_Def.Properties;
        /// <summary>
        /// Starts on StartObject and ends on the matching EndObject, recognizing only guid.
        /// </summary>
        public virtual void Read(ref System.Text.Json.Utf8JsonReader reader, StjReadContext context)
        {
            string currentPropertyName = null;
            try
            {
                if (reader.TokenType != System.Text.Json.JsonTokenType.StartObject) { throw new System.Text.Json.JsonException($@"Expected StartObject token but found {reader.TokenType}."); }
                reader.Read(); // Move past StartObject.

                while (reader.TokenType == System.Text.Json.JsonTokenType.PropertyName)
                {
                    currentPropertyName = reader.GetString();
                    reader.Read();

                    switch (currentPropertyName)
                    {
                        case @"guid":
                            // A repeated guid key overwrites the earlier value.
                            Guid = context.DeserializeScalarGuid(ref reader);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                    currentPropertyName = null;
                    reader.Read();
                }
            }
            catch (Exception ex) { context.RethrowException(ex, DeleteGroupPhysicallyRequest_Def.Name, currentPropertyName); }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // Writes guid at index 0 from DeleteGroupPhysicallyRequest_Def.
            context.SerializeProperty(writer, @"guid", DeleteGroupPhysicallyRequest_Def.Guid_Index, this.Guid, v => StjScalarRW.Write(writer, context, v));
            writer.WriteEndObject();
        }
        #endregion // IStjSerializable Members
    }
    // class DeleteGroupPhysicallyRequest

    public static class DeleteGroupPhysicallyResponse_Def
    {
        /// <summary>
        /// Constants for a property-less response.
        /// </summary>
        public const string Name = "DeleteGroupPhysicallyResponse";

        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>()
            {
            });
    }

    /// <summary>
    /// Carries no data; its JSON form is {}.
    /// </summary>
    public class DeleteGroupPhysicallyResponse : IStjSerializable
    {
        #region Implementation (properties)

        #endregion // Implementation (properties)

        #region IStjSerializable Members

        public virtual string GetAlias() => DeleteGroupPhysicallyResponse_Def.Name;
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition() => DeleteGroupPhysicallyResponse_Def.Properties;
        /// <summary>
        /// Consumes the object without assigning anything, stopping on EndObject.
        /// </summary>
        public virtual void Read(ref System.Text.Json.Utf8JsonReader reader, StjReadContext context)
        {
            string currentPropertyName = null;
            try
            {
                if (reader.TokenType != System.Text.Json.JsonTokenType.StartObject) { throw new System.Text.Json.JsonException($@"Expected StartObject token but found {reader.TokenType}."); }
                reader.Read(); // Move past StartObject.

                while (reader.TokenType == System.Text.Json.JsonTokenType.PropertyName)
                {
                    currentPropertyName = reader.GetString();
                    reader.Read();

                    switch (currentPropertyName)
                    {
                        // All names fall through to Skip.
                        default:
                            reader.Skip();
                            break;
                    }
                    currentPropertyName = null;
                    reader.Read();
                }
            }
            catch (Exception ex) { context.RethrowException(ex, DeleteGroupPhysicallyResponse_Def.Name, currentPropertyName); }
        }

        /// <summary>
        /// Always writes {}.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            writer.WriteEndObject();
        }
        #endregion // IStjSerializable Members
    }
    // class DeleteGroupPhysicallyResponse

    public static class DeleteGroupVirtuallyRequest_Def
    {
        /// <summary>
        /// Constants for DeleteGroupVirtuallyRequest, one guid at index 0.
        /// </summary>
        public const string Name = "DeleteGroupVirtuallyRequest";

        public const int Guid_Index = 0;
        public const string Guid_JsonName = "guid";

        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>()
            {
                { Guid_JsonName, Guid_Index },
            });
    }

    /// <summary>
    /// Same one-Guid shape as DeleteGroupPhysicallyRequest; only the alias differs.
    /// </summary>
    public class DeleteGroupVirtuallyRequest : IStjSerializable
    {
        #region Implementation (properties)

        public virtual NullableStruct<Guid> Guid { get; set; }

        #endregion // Implementation (properties)

        #region IStjSerializable Members

        public virtual string GetAlias() => DeleteGroupVirtuallyRequest_Def.Name;
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition() => DeleteGroupVirtuallyRequest_Def.Properties;
        /// <summary>
        /// Failures are reported under DeleteGroupVirtuallyRequest with the property being parsed.
        /// </summary>
        public virtual void Read(ref System.Text.Json.Utf8JsonReader reader, StjReadContext context)
        {
            string currentPropertyName = null;
            try
            {
                if (reader.TokenType != System.Text.Json.JsonTokenType.StartObject) { throw new System.Text.Json.JsonException($@"Expected StartObject token but found {reader.TokenType}."); }
                reader.Read(); // Move past StartObject.

                while (reader.TokenType == System.Text.Json.JsonTokenType.PropertyName)
                {
                    currentPropertyName = reader.GetString();
                    reader.Read();

                    switch (currentPropertyName)
                    {
                        case @"guid":
                            // Assigns on each occurrence, so the last guid in the input wins.
                            Guid = context.DeserializeScalarGuid(ref reader);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                    currentPropertyName = null;
                    reader.Read();
                }
            }
            catch (Exception ex) { context.RethrowException(ex, DeleteGroupVirtuallyRequest_Def.Name, currentPropertyName); }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // The guid literal must stay in step with the case label in Read.
            context.SerializeProperty(writer, @"guid", DeleteGroupVirtuallyRequest_Def.Guid_Index, this.Guid, v => StjScalarRW.Write(writer, context, v));
            writer.WriteEndObject();
        }
        #endregion // IStjSerializable Members
    }
    // class DeleteGroupVirtuallyRequest

    public static class DeleteGroupVirtuallyResponse_Def
    {
        /// <summary>
        /// Constants for a property-less response.
        /// </summary>
        public const string Name = "DeleteGroupVirtuallyResponse";

        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>()
            {
            });
    }

    /// <summary>
    /// Carries no data; reads by skipping and writes {}.
    /// </summary>
    public class DeleteGroupVirtuallyResponse : IStjSerializable
    {
        #region Implementation (properties)

        #endregion // Implementation (properties)

        #region IStjSerializable Members

        public virtual string GetAlias() => DeleteGroupVirtuallyResponse_Def.Name;
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition() => DeleteGroupVirtuallyResponse_Def.Properties;
        /// <summary>
        /// Leaves the reader on the closing EndObject after skipping every property.
        /// </summary>
        public virtual void Read(ref System.Text.Json.Utf8JsonReader reader, StjReadContext context)
        {
            string currentPropertyName = null;
            try
            {
                if (reader.TokenType != System.Text.Json.JsonTokenType.StartObject) { throw new System.Text.Json.JsonException($@"Expected StartObject token but found {reader.TokenType}."); }
                reader.Read(); // Move past StartObject.

                while (reader.TokenType == System.Text.Json.JsonTokenType.PropertyName)
                {
                    currentPropertyName = reader.GetString();
                    reader.Read();

                    switch (currentPropertyName)
                    {
                        // Only a default branch, so any input property is discarded.
                        default:
                            reader.Skip();
                            break;
                    }
                    currentPropertyName = null;
                    reader.Read();
                }
            }
            catch (Exception ex) { context.RethrowException(ex, DeleteGroupVirtuallyResponse_Def.Name, currentPropertyName); }
        }

        /// <summary>
        /// Emits the empty object regardless of instance state.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            writer.WriteEndObject();
        }
        #endregion // IStjSerializable Members
    }
    // class DeleteGroupVirtuallyResponse

    public static class DeleteUserDeviceRequest_Def
    {
        /// <summary>
        /// Constants for the two-property DeleteUserDeviceRequest: userGuid at index 0 and
        /// deviceGuid at index 1.
        /// </summary>
        public const string Name = "DeleteUserDeviceRequest";

        public const int UserGuid_Index = 0;
        public const string UserGuid_JsonName = "userGuid";

        /// <summary>
        /// Indices follow declaration order, and Write emits the two properties in that same order.
        /// </summary>
        public const int DeviceGuid_Index = 1;
        public const string DeviceGuid_JsonName = "deviceGuid";

        /// <summary>
        /// The keys must be distinct: a duplicate name in this initializer would make
        /// Dictionary.Add throw during static initialization and fail the type's load.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>()
            {
                { UserGuid_JsonName, UserGuid_Index },
                { DeviceGuid_JsonName, DeviceGuid_Index },
            });
    }

    /// <summary>
    /// Carries two Guids, each read and written independently of the other.
    /// </summary>
    public class DeleteUserDeviceRequest : IStjSerializable
    {
        #region Implementation (properties)

        public virtual NullableStruct<Guid> UserGuid { get; set; }
        public virtual NullableStruct<Guid> DeviceGuid { get; set; }

        #endregion // Implementation (properties)

        #region IStjSerializable Members

        public virtual string GetAlias() => DeleteUserDeviceRequest_Def.Name;
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition() => DeleteUserDeviceRequest_Def.Properties;
        /// <summary>
        /// Reads the two Guids in whatever order the input gives them. With {"deviceGuid":...}
        /// alone, only DeviceGuid is assigned and UserGuid keeps its prior value.
        /// </summary>
        public virtual void Read(ref System.Text.Json.Utf8JsonReader reader, StjReadContext context)
        {
            string currentPropertyName = null;
            try
            {
                if (reader.TokenType != System.Text.Json.JsonTokenType.StartObject) { throw new System.Text.Json.JsonException($@"Expected StartObject token but found {reader.TokenType}."); }
                reader.Read(); // Move past StartObject.

                while (reader.TokenType == System.Text.Json.JsonTokenType.PropertyName)
                {
                    currentPropertyName = reader.GetString();
                    reader.Read();

                    switch (currentPropertyName)
                    {
                        // Both labels use the same Guid deserializer; only the target property
                        // differs.
                        case @"userGuid":
                            UserGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        case @"deviceGuid":
                            DeviceGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                    currentPropertyName = null;
                    reader.Read();
                }
            }
            catch (Exception ex) { context.RethrowException(ex, DeleteUserDeviceRequest_Def.Name, currentPropertyName); }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // userGuid is written before deviceGuid, matching the index order in
            // DeleteUserDeviceRequest_Def.
            context.SerializeProperty(writer, @"userGuid", DeleteUserDeviceRequest_Def.UserGuid_Index, this.UserGuid, v => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, @"deviceGuid", DeleteUserDeviceRequest_Def.DeviceGuid_Index, this.DeviceGuid, v => StjScalarRW.Write(writer, context, v));
            writer.WriteEndObject();
        }
        #endregion // IStjSerializable Members
    }
    // class DeleteUserDeviceRequest

    public static class DeleteUserDeviceResponse_Def
    {
        /// <summary>
        /// Constants for a property-less response.
        /// </summary>
        public const string Name = "DeleteUserDeviceResponse";

        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>()
            {
            });
    }

    /// <summary>
    /// Carries no data; its JSON form is {}.
    /// </summary>
    public class DeleteUserDeviceResponse : IStjSerializable
    {
        #region Implementation (properties)

        #endregion // Implementation (properties)

        #region IStjSerializable Members

        public virtual string GetAlias() => DeleteUserDeviceResponse_Def.Name;
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition() => DeleteUserDeviceResponse_Def.Properties;
        /// <summary>
        /// Skips every property and stops on the object's EndObject.
        /// </summary>
        public virtual void Read(ref System.Text.Json.Utf8JsonReader reader, StjReadContext context)
        {
            string currentPropertyName = null;
            try
            {
                if (reader.TokenType != System.Text.Json.JsonTokenType.StartObject) { throw new System.Text.Json.JsonException($@"Expected StartObject token but found {reader.TokenType}."); }
                reader.Read(); // Move past StartObject.

                while (reader.TokenType == System.Text.Json.JsonTokenType.PropertyName)
                {
                    currentPropertyName = reader.GetString();
                    reader.Read();

                    switch (currentPropertyName)
                    {
                        // All names, known elsewhere or not, are skipped here.
                        default:
                            reader.Skip();
                            break;
                    }
                    currentPropertyName = null;
                    reader.Read();
                }
            }
            catch (Exception ex) { context.RethrowException(ex, DeleteUserDeviceResponse_Def.Name, currentPropertyName); }
        }

        /// <summary>
        /// Always writes {} without reading anything from the instance.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            writer.WriteEndObject();
        }
        #endregion // IStjSerializable Members
    }
    // class DeleteUserDeviceResponse

    public static class DeleteUserPhysicallyRequest_Def
    {
        /// <summary>
        /// Constants for DeleteUserPhysicallyRequest: one guid at index 0.
        /// </summary>
        public const string Name = "DeleteUserPhysicallyRequest";

        public const int Guid_Index = 0;
        public const string Guid_JsonName = "guid";

        /// <summary>
        /// Same single-entry map as the other delete requests, pairing guid with index 0.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>()
            {
                { Guid_JsonName, Guid_Index },
            });
    }
}
