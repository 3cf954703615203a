/*
 * JSON readers and writers for the login and user request and response classes, built on
 * Utf8JsonReader and Utf8JsonWriter. Each message pairs a static _Def class with GetAlias,
 * GetDefinition, Read and Write that use it. The _Def class holds the message alias, the index of
 * each property and a map from JSON name to index. Read takes properties in whatever order they
 * arrive and hands each known value to the StjReadContext; Write emits every property through the
 * StjWriteContext in index order. A read error goes to the context together with the alias and the
 * property being read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

// The serializers DS3.Shared.LoginAndUserRequests.cs asks to be generated for its classes ([StjSerializableObject(GenerateDefinitionClass
// = true)]): no generator runs here, so they are written out in the form of the generated ones beside them (wire names:
// the property names in camel case).
namespace RALROVO.DS3.Shared
{
    // GetTokensInfoRequest_Def stands in RequestResponseStjModels.cs.
    public partial class GetTokensInfoRequest
    {
        /// <summary>
        /// The alias is the message name from the definition, the same text passed to
        /// RethrowException when a read fails.
        /// </summary>
        public virtual string GetAlias() => GetTokensInfoRequest_Def.Name;

        /// <summary>
        /// Returns the shared read-only map of JSON name to index; every instance gets the same
        /// dictionary.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition() => GetTokensInfoRequest_Def.Properties;

        /// <summary>
        /// Expects the reader on the object's StartObject and ends on the token that closes the
        /// loop, EndObject for well-formed input. Only properties present in the JSON are assigned,
        /// so absent ones keep the values they held before the call.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            // Holds the property whose value is being read, so a failure can be reported against
            // it.
            string name = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                // Moves to the first property name, or straight to EndObject for {}, in which case
                // the loop body never runs.
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    // Moves from the name onto the value's first token, where the context's
                    // deserializers and Skip expect the reader to be.
                    reader.Read();
                    switch (name)
                    {
                        // Names are matched case-sensitively against the camel-case wire names,
                        // and each list element is read by StjScalarRW.ReadStringNullable.
                        case "foreignTokens": ForeignTokens = context.DeserializeListOfScalars<string>(ref reader, StjScalarRW.ReadStringNullable); break;
                        // An unknown property is skipped whole, nested object or array included,
                        // so extra fields do not fail the read.
                        default: reader.Skip(); break;
                    }
                    // Cleared once the value is done, so an error while advancing is not charged
                    // to this property.
                    name = null;
                    // Steps past the value's last token to the next name or to EndObject, which
                    // ends the loop. This relies on each deserializer leaving the reader on that
                    // last token, as Skip does.
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                // The property name is null when the failure happened outside a value, for example
                // on a wrong start token.
                context.RethrowException(e, GetTokensInfoRequest_Def.Name, name);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // The list is written under foreignTokens with its index from the definition, each
            // element written by StjScalarRW.Write.
            context.SerializeListOfScalarsProperty(writer, "foreignTokens", GetTokensInfoRequest_Def.ForeignTokens_Index, ForeignTokens, v => { StjScalarRW.Write(writer, context, v); });
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// The definition of GetUserRequest: its alias, a single property guid at index 0, and the
    /// name-to-index map built from those constants.
    /// </summary>
    public static class GetUserRequest_Def
    {
        public const string Name = "GetUserRequest";
        public const int Guid_Index = 0;
        public const string Guid_JsonName = "guid";
        /// <summary>
        /// Built once for the type and wrapped read-only. Adding a property means adding its index
        /// and JSON name here, plus a matching case in Read and a call in Write.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            { Guid_JsonName, Guid_Index },
        });
    }

    public partial class GetUserRequest
    {
        public virtual string GetAlias() => GetUserRequest_Def.Name;

        public virtual ReadOnlyDictionary<string, int> GetDefinition() => GetUserRequest_Def.Properties;

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    switch (name)
                    {
                        // The case text repeats Guid_JsonName rather than using it, so renaming
                        // the wire name means changing both. If the JSON repeats the name, the
                        // later value replaces the earlier one.
                        case "guid": Guid = context.DeserializeScalarGuid(ref reader); break;
                        default: reader.Skip(); break;
                    }
                    name = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                context.RethrowException(e, GetUserRequest_Def.Name, name);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // Index 0 identifies the property to the write context alongside its JSON name, and
            // StjScalarRW.Write writes the value.
            context.SerializeProperty(writer, "guid", GetUserRequest_Def.Guid_Index, Guid, v => { StjScalarRW.Write(writer, context, v); });
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// Same shape as GetUserRequest_Def, with the single property userGuid at index 0.
    /// </summary>
    public static class GetUserDevicesRequest_Def
    {
        public const string Name = "GetUserDevicesRequest";
        public const int UserGuid_Index = 0;
        public const string UserGuid_JsonName = "userGuid";
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            { UserGuid_JsonName, UserGuid_Index },
        });
    }

    public partial class GetUserDevicesRequest
    {
        public virtual string GetAlias() => GetUserDevicesRequest_Def.Name;

        public virtual ReadOnlyDictionary<string, int> GetDefinition() => GetUserDevicesRequest_Def.Properties;

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    switch (name)
                    {
                        // userGuid is read as a Guid through the context; a field named guid, as
                        // GetUserRequest uses, is skipped here.
                        case "userGuid": UserGuid = context.DeserializeScalarGuid(ref reader); break;
                        default: reader.Skip(); break;
                    }
                    name = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                context.RethrowException(e, GetUserDevicesRequest_Def.Name, name);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // Written under userGuid with index 0, the only property of this message.
            context.SerializeProperty(writer, "userGuid", GetUserDevicesRequest_Def.UserGuid_Index, UserGuid, v => { StjScalarRW.Write(writer, context, v); });
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// Two string properties, domainName at 0 and login at 1, each paired with its JSON name in the
    /// map.
    /// </summary>
    public static class GetUserByFullnameRequest_Def
    {
        public const string Name = "GetUserByFullnameRequest";
        public const int DomainName_Index = 0;
        public const string DomainName_JsonName = "domainName";
        public const int Login_Index = 1;
        public const string Login_JsonName = "login";
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            { DomainName_JsonName, DomainName_Index },
            { Login_JsonName, Login_Index },
        });
    }

    public partial class GetUserByFullnameRequest
    {
        public virtual string GetAlias() => GetUserByFullnameRequest_Def.Name;

        public virtual ReadOnlyDictionary<string, int> GetDefinition() => GetUserByFullnameRequest_Def.Properties;

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    switch (name)
                    {
                        // Both strings go through DeserializeScalarStringNullable and may arrive
                        // in either order.
                        case "domainName": DomainName = context.DeserializeScalarStringNullable(ref reader); break;
                        case "login": Login = context.DeserializeScalarStringNullable(ref reader); break;
                        default: reader.Skip(); break;
                    }
                    name = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                context.RethrowException(e, GetUserByFullnameRequest_Def.Name, name);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // Written in index order, domainName then login, whatever order they were read in.
            context.SerializeProperty(writer, "domainName", GetUserByFullnameRequest_Def.DomainName_Index, DomainName, v => { StjScalarRW.Write(writer, context, v); });
            context.SerializeProperty(writer, "login", GetUserByFullnameRequest_Def.Login_Index, Login, v => { StjScalarRW.Write(writer, context, v); });
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// Same two-property layout as GetUserByFullnameRequest_Def, here for the domain and login of
    /// the user to impersonate.
    /// </summary>
    public static class ImpersonateRequest_Def
    {
        public const string Name = "ImpersonateRequest";
        public const int ImpersonatedUserDomain_Index = 0;
        public const string ImpersonatedUserDomain_JsonName = "impersonatedUserDomain";
        public const int ImpersonatedUserLogin_Index = 1;
        public const string ImpersonatedUserLogin_JsonName = "impersonatedUserLogin";
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            { ImpersonatedUserDomain_JsonName, ImpersonatedUserDomain_Index },
            { ImpersonatedUserLogin_JsonName, ImpersonatedUserLogin_Index },
        });
    }

    public partial class ImpersonateRequest
    {
        public virtual string GetAlias() => ImpersonateRequest_Def.Name;

        public virtual ReadOnlyDictionary<string, int> GetDefinition() => ImpersonateRequest_Def.Properties;

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    switch (name)
                    {
                        // Each field is read independently, so a JSON object carrying only one of
                        // them leaves the other untouched.
                        case "impersonatedUserDomain": ImpersonatedUserDomain = context.DeserializeScalarStringNullable(ref reader); break;
                        case "impersonatedUserLogin": ImpersonatedUserLogin = context.DeserializeScalarStringNullable(ref reader); break;
                        default: reader.Skip(); break;
                    }
                    name = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                context.RethrowException(e, ImpersonateRequest_Def.Name, name);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // Both strings are written with their indices 0 and 1, domain first.
            context.SerializeProperty(writer, "impersonatedUserDomain", ImpersonateRequest_Def.ImpersonatedUserDomain_Index, ImpersonatedUserDomain, v => { StjScalarRW.Write(writer, context, v); });
            context.SerializeProperty(writer, "impersonatedUserLogin", ImpersonateRequest_Def.ImpersonatedUserLogin_Index, ImpersonatedUserLogin, v => { StjScalarRW.Write(writer, context, v); });
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// token at 0 and the nested impersonatedUser at 1.
    /// </summary>
    public static class ImpersonateResponse_Def
    {
        public const string Name = "ImpersonateResponse";
        public const int Token_Index = 0;
        public const string Token_JsonName = "token";
        public const int ImpersonatedUser_Index = 1;
        public const string ImpersonatedUser_JsonName = "impersonatedUser";
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            { Token_JsonName, Token_Index },
            { ImpersonatedUser_JsonName, ImpersonatedUser_Index },
        });
    }

    public partial class ImpersonateResponse
    {
        public virtual string GetAlias() => ImpersonateResponse_Def.Name;

        public virtual ReadOnlyDictionary<string, int> GetDefinition() => ImpersonateResponse_Def.Properties;

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    switch (name)
                    {
                        case "token": Token = context.DeserializeScalarStringNullable(ref reader); break;
                        // A nested AmUser is read by the context as a whole object, leaving the
                        // reader on its closing brace so the Read after the switch reaches the
                        // next property.
                        case "impersonatedUser": ImpersonatedUser = context.DeserializeObject<AmUser>(ref reader); break;
                        default: reader.Skip(); break;
                    }
                    name = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                context.RethrowException(e, ImpersonateResponse_Def.Name, name);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            context.SerializeProperty(writer, "token", ImpersonateResponse_Def.Token_Index, Token, v => { StjScalarRW.Write(writer, context, v); });
            // The nested user is written through SerializeObjectProperty<AmUser>, not through the
            // scalar callback used for token.
            context.SerializeObjectProperty<AmUser>(writer, "impersonatedUser", ImpersonateResponse_Def.ImpersonatedUser_Index, ImpersonatedUser);
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// A message with no properties, so its map is empty.
    /// </summary>
    public static class InvalidateUserTokensRequest_Def
    {
        public const string Name = "InvalidateUserTokensRequest";
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
        });
    }

    public partial class InvalidateUserTokensRequest
    {
        public virtual string GetAlias() => InvalidateUserTokensRequest_Def.Name;

        public virtual ReadOnlyDictionary<string, int> GetDefinition() => InvalidateUserTokensRequest_Def.Properties;

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    switch (name)
                    {
                        // With no known properties every field is skipped, so Read only checks
                        // that the value is a JSON object and consumes it.
                        default: reader.Skip(); break;
                    }
                    name = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                context.RethrowException(e, InvalidateUserTokensRequest_Def.Name, name);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            // Always writes an empty object {}.
            writer.WriteStartObject();
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// Same empty definition as the request, under its own alias so read errors name the response.
    /// </summary>
    public static class InvalidateUserTokensResponse_Def
    {
        public const string Name = "InvalidateUserTokensResponse";
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
        });
    }

    public partial class InvalidateUserTokensResponse
    {
        public virtual string GetAlias() => InvalidateUserTokensResponse_Def.Name;

        public virtual ReadOnlyDictionary<string, int> GetDefinition() => InvalidateUserTokensResponse_Def.Properties;

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    switch (name)
                    {
                        // Every field is skipped, as in the request.
                        default: reader.Skip(); break;
                    }
                    name = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                context.RethrowException(e, InvalidateUserTokensResponse_Def.Name, name);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// The same two properties and indices as ImpersonateRequest_Def, under its own alias. The
    /// tables are separate, so a change to one leaves the other as it was.
    /// </summary>
    public static class LoginImpersonatedRequest_Def
    {
        public const string Name = "LoginImpersonatedRequest";
        public const int ImpersonatedUserDomain_Index = 0;
        public const string ImpersonatedUserDomain_JsonName = "impersonatedUserDomain";
        public const int ImpersonatedUserLogin_Index = 1;
        public const string ImpersonatedUserLogin_JsonName = "impersonatedUserLogin";
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            { ImpersonatedUserDomain_JsonName, ImpersonatedUserDomain_Index },
            { ImpersonatedUserLogin_JsonName, ImpersonatedUserLogin_Index },
        });
    }

    public partial class LoginImpersonatedRequest
    {
        public virtual string GetAlias() => LoginImpersonatedRequest_Def.Name;

        public virtual ReadOnlyDictionary<string, int> GetDefinition() => LoginImpersonatedRequest_Def.Properties;

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    switch (name)
                    {
                        // Either string may be absent and keep its previous value; a repeated name
                        // keeps the last value read.
                        case "impersonatedUserDomain": ImpersonatedUserDomain = context.DeserializeScalarStringNullable(ref reader); break;
                        case "impersonatedUserLogin": ImpersonatedUserLogin = context.DeserializeScalarStringNullable(ref reader); break;
                        default: reader.Skip(); break;
                    }
                    name = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                context.RethrowException(e, LoginImpersonatedRequest_Def.Name, name);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // Domain at index 0 then login at index 1, matching the definition above.
            context.SerializeProperty(writer, "impersonatedUserDomain", LoginImpersonatedRequest_Def.ImpersonatedUserDomain_Index, ImpersonatedUserDomain, v => { StjScalarRW.Write(writer, context, v); });
            context.SerializeProperty(writer, "impersonatedUserLogin", LoginImpersonatedRequest_Def.ImpersonatedUserLogin_Index, ImpersonatedUserLogin, v => { StjScalarRW.Write(writer, context, v); });
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// Three properties: token at 0, loggedUser at 1 and impersonatedUser at 2, the two users being
    /// nested AmUser objects.
    /// </summary>
    public static class LoginImpersonatedResponse_Def
    {
        public const string Name = "LoginImpersonatedResponse";
        public const int Token_Index = 0;
        public const string Token_JsonName = "token";
        public const int LoggedUser_Index = 1;
        public const string LoggedUser_JsonName = "loggedUser";
        public const int ImpersonatedUser_Index = 2;
        public const string ImpersonatedUser_JsonName = "impersonatedUser";
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            { Token_JsonName, Token_Index },
            { LoggedUser_JsonName, LoggedUser_Index },
            { ImpersonatedUser_JsonName, ImpersonatedUser_Index },
        });
    }

    public partial class LoginImpersonatedResponse
    {
        public virtual string GetAlias() => LoginImpersonatedResponse_Def.Name;

        public virtual ReadOnlyDictionary<string, int> GetDefinition() => LoginImpersonatedResponse_Def.Properties;

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    switch (name)
                    {
                        case "token": Token = context.DeserializeScalarStringNullable(ref reader); break;
                        // loggedUser and impersonatedUser are read independently through
                        // DeserializeObject<AmUser>, and either may be absent.
                        case "loggedUser": LoggedUser = context.DeserializeObject<AmUser>(ref reader); break;
                        case "impersonatedUser": ImpersonatedUser = context.DeserializeObject<AmUser>(ref reader); break;
                        default: reader.Skip(); break;
                    }
                    name = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                context.RethrowException(e, LoginImpersonatedResponse_Def.Name, name);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            context.SerializeProperty(writer, "token", LoginImpersonatedResponse_Def.Token_Index, Token, v => { StjScalarRW.Write(writer, context, v); });
            // Both users are written as nested objects in index order, after token.
            context.SerializeObjectProperty<AmUser>(writer, "loggedUser", LoginImpersonatedResponse_Def.LoggedUser_Index, LoggedUser);
            context.SerializeObjectProperty<AmUser>(writer, "impersonatedUser", LoginImpersonatedResponse_Def.ImpersonatedUser_Index, ImpersonatedUser);
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// An empty definition; these methods read and write no properties for LoginRequest.
    /// </summary>
    public static class LoginRequest_Def
    {
        public const string Name = "LoginRequest";
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
        });
    }

    public partial class LoginRequest
    {
        public virtual string GetAlias() => LoginRequest_Def.Name;

        public virtual ReadOnlyDictionary<string, int> GetDefinition() => LoginRequest_Def.Properties;

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    switch (name)
                    {
                        // Every field is skipped, so any JSON object is accepted and consumed.
                        default: reader.Skip(); break;
                    }
                    name = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                context.RethrowException(e, LoginRequest_Def.Name, name);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            // Always writes an empty object {}.
            writer.WriteStartObject();
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// token at 0, changePwdBefore at 1 and the nested loggedUser at 2.
    /// </summary>
    public static class LoginResponse_Def
    {
        public const string Name = "LoginResponse";
        public const int Token_Index = 0;
        public const string Token_JsonName = "token";
        public const int ChangePwdBefore_Index = 1;
        public const string ChangePwdBefore_JsonName = "changePwdBefore";
        public const int LoggedUser_Index = 2;
        public const string LoggedUser_JsonName = "loggedUser";
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            { Token_JsonName, Token_Index },
            { ChangePwdBefore_JsonName, ChangePwdBefore_Index },
            { LoggedUser_JsonName, LoggedUser_Index },
        });
    }

    public partial class LoginResponse
    {
        public virtual string GetAlias() => LoginResponse_Def.Name;

        public virtual ReadOnlyDictionary<string, int> GetDefinition() => LoginResponse_Def.Properties;

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    switch (name)
                    {
                        case "token": Token = context.DeserializeScalarStringNullable(ref reader); break;
                        // changePwdBefore is read with DeserializeScalarDateTimeNullable, the only
                        // date among these messages.
                        case "changePwdBefore": ChangePwdBefore = context.DeserializeScalarDateTimeNullable(ref reader); break;
                        case "loggedUser": LoggedUser = context.DeserializeObject<AmUser>(ref reader); break;
                        default: reader.Skip(); break;
                    }
                    name = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                context.RethrowException(e, LoginResponse_Def.Name, name);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            context.SerializeProperty(writer, "token", LoginResponse_Def.Token_Index, Token, v => { StjScalarRW.Write(writer, context, v); });
            // The same StjScalarRW.Write callback form serves the date, with the overload picked
            // by the compiler from the value's type.
            context.SerializeProperty(writer, "changePwdBefore", LoginResponse_Def.ChangePwdBefore_Index, ChangePwdBefore, v => { StjScalarRW.Write(writer, context, v); });
            context.SerializeObjectProperty<AmUser>(writer, "loggedUser", LoginResponse_Def.LoggedUser_Index, LoggedUser);
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// An empty definition under the LogoutRequest alias.
    /// </summary>
    public static class LogoutRequest_Def
    {
        public const string Name = "LogoutRequest";
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
        });
    }

    public partial class LogoutRequest
    {
        public virtual string GetAlias() => LogoutRequest_Def.Name;

        public virtual ReadOnlyDictionary<string, int> GetDefinition() => LogoutRequest_Def.Properties;

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    switch (name)
                    {
                        // Every field is skipped; only the object shape is checked.
                        default: reader.Skip(); break;
                    }
                    name = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                context.RethrowException(e, LogoutRequest_Def.Name, name);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            // Always writes an empty object {}.
            writer.WriteStartObject();
            writer.WriteEndObject();
        }
    }

}
