/*
 * Defines JSON request and response payloads for cloning users and for creating domains, groups,
 * user devices and users. Each payload is read and written by hand through System.Text.Json's
 * Utf8JsonReader and Utf8JsonWriter. Payload classes get their name-to-index table from a
 * companion static _Def class, which also lists the type name and each property's JSON name and
 * index. Read walks one JSON object token by token and sends each known property to a typed helper
 * on the StjReadContext. Write emits the properties in index order through the StjWriteContext,
 * passing the same indices the _Def table lists.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Text.Json;
using RALROVO.Service.Shared;
using RALROVO.Service.Shared.SerializationStj;
namespace RALROVO.DS3.Shared
{
	/// <summary>
	/// Carries a source user GUID plus the same login, name, validity, contact, language and auth
	/// fields that CreateUserRequest_Def lists, without domainGuid.
	/// </summary>
	public class CloneUserRequest : IStjSerializable
	{
		/// <summary>
		/// Every property is a NullableStruct wrapper that Read assigns only when its JSON name
		/// appears, so a property absent from the input keeps whatever value it held before Read
		/// ran.
		/// </summary>
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<System.Guid> SourceUserGuid { get; set; } 
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<string> Login { get; set; } 
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<string> Firstname { get; set; } 
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<string> Surname { get; set; } 
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<string> Description { get; set; } 
		/// <summary>
		/// The date fields wrap a nullable DateTime, while the GUID wraps a plain Guid. That is why
		/// dates are read with the Nullable helper and written through a DateTime? lambda.
		/// </summary>
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<System.Nullable<System.DateTime>> ValidFrom { get; set; } 
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<System.Nullable<System.DateTime>> ValidTo { get; set; } 
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<string> Email { get; set; } 
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<string> Phone { get; set; } 
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<string> Language { get; set; } 
		/// <summary>
		/// This is the only nested object in the type: it is read with
		/// DeserializeObject&lt;AmAuthWrite&gt; and written with SerializeObjectProperty rather
		/// than a scalar lambda.
		/// </summary>
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<AmAuthWrite> Auth { get; set; } 
		public CloneUserRequest() { }
		/// <summary>
		/// Returns the same literal that Read passes to RethrowException as the type label.
		/// </summary>
		public virtual string GetAlias()
		{
			return "CloneUserRequest";
		}
		/// <summary>
		/// Hands out the one static table shared by all instances; ReadOnlyDictionary gives callers
		/// no way to add or change entries.
		/// </summary>
		public virtual ReadOnlyDictionary<string, int> GetDefinition()
		{
			return DS3.Shared.CloneUserRequest_Def.Properties;
		}
		/// <summary>
		/// Expects the reader to sit on the object's StartObject token. It leaves the reader on the
		/// token that ended the property loop, which for well-formed input is the matching
		/// EndObject, so an enclosing reader can carry on from there.
		/// </summary>
		public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			// Holds the name of the property whose value is being read, so a failure can be
			// reported against it; it is null between properties.
			string tmpPropName = null;
			try
			{
				// Enforces the precondition: a null literal, an array or a scalar here raises
				// JsonException, and the catch below routes that through RethrowException like any
				// other error.
				if (reader.TokenType != JsonTokenType.StartObject)
				{
					throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));
				}
				// Moves onto the first property name, or straight to EndObject for {}, in which
				// case the loop body never runs and no property is assigned.
				reader.Read();
				// The loop stops at the first token that is not a property name.
				while (reader.TokenType == JsonTokenType.PropertyName)
				{
					tmpPropName = reader.GetString();
					// Steps from the name to its value token, where the scalar helpers start
					// reading and where an object value sits on its StartObject.
					reader.Read();
					// Matching is ordinal and case-sensitive, so "Login" or "LOGIN" falls to the
					// default branch and is skipped, leaving Login untouched. A name repeated in
					// the input is assigned twice, and the later value wins.
					switch (tmpPropName)
					{
						// sourceUserGuid uses the non-nullable Guid helper, while the text fields
						// use the Nullable string variant.
						case "sourceUserGuid": SourceUserGuid = context.DeserializeScalarGuid(ref reader); break;
						case "login": Login = context.DeserializeScalarStringNullable(ref reader); break;
						case "firstname": Firstname = context.DeserializeScalarStringNullable(ref reader); break;
						case "surname": Surname = context.DeserializeScalarStringNullable(ref reader); break;
						case "description": Description = context.DeserializeScalarStringNullable(ref reader); break;
						case "validFrom": ValidFrom = context.DeserializeScalarDateTimeNullable(ref reader); break;
						case "validTo": ValidTo = context.DeserializeScalarDateTimeNullable(ref reader); break;
						case "email": Email = context.DeserializeScalarStringNullable(ref reader); break;
						case "phone": Phone = context.DeserializeScalarStringNullable(ref reader); break;
						case "language": Language = context.DeserializeScalarStringNullable(ref reader); break;
						case "auth": Auth = context.DeserializeObject<AmAuthWrite>(ref reader); break;
						default:
							// On a primitive value, Skip leaves the reader where it is; on an
							// object or array, it moves to the matching end token. Either way the
							// reader ends on the value's last token, as the other branches are
							// expected to.
							reader.Skip(); break;
					}
					// Cleared before advancing, so an error raised by the next Read is not blamed
					// on the property just finished.
					tmpPropName = null;
					// Advances past the value's last token to the next property name or the
					// closing EndObject. This relies on every helper above leaving the reader on
					// its value's final token; a helper that moved one token further would make
					// the loop step over the next property name.
					reader.Read();
				}
			}
			catch (System.Exception e)
			{
				// Every exception, including the JsonException thrown above, is passed on with the
				// type alias and the current property name, which is null when the failure
				// happened outside a property value.
				context.RethrowException(e, "CloneUserRequest", tmpPropName);
			}
		}
		/// <summary>
		/// Writes one JSON object with the properties in index order, 0 through 10. Each call
		/// passes the JSON name, the index that matches the definition table, the wrapper itself,
		/// and a lambda that writes a bare value, leaving the context to decide what to emit for
		/// the wrapper's state.
		/// </summary>
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();
			context.SerializeProperty<System.Guid>(writer, "sourceUserGuid", 0, SourceUserGuid, (System.Guid v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<string>(writer, "login", 1, Login, (string v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<string>(writer, "firstname", 2, Firstname, (string v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<string>(writer, "surname", 3, Surname, (string v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<string>(writer, "description", 4, Description, (string v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<System.DateTime?>(writer, "validFrom", 5, ValidFrom, (System.DateTime? v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<System.DateTime?>(writer, "validTo", 6, ValidTo, (System.DateTime? v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<string>(writer, "email", 7, Email, (string v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<string>(writer, "phone", 8, Phone, (string v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<string>(writer, "language", 9, Language, (string v) => StjScalarRW.Write(writer, context, v));
			// The nested auth object goes through the object overload at index 10 with no value
			// lambda, so the AmAuthWrite payload is responsible for writing its own fields.
			context.SerializeObjectProperty<AmAuthWrite>(writer, "auth", 10, Auth);
			writer.WriteEndObject();
		}
	}
	/// <summary>
	/// Definition for CloneUserResponse: a single guid property at index 0. Name repeats the
	/// literal that GetAlias returns, and the _Index and _JsonName constants must agree with the
	/// Properties entries and with the arguments used in Write.
	/// </summary>
	public static class CloneUserResponse_Def
	{
		public const string Name = "CloneUserResponse";
		public const int Guid_Index = 0;
		public const string Guid_JsonName = "guid";
		/// <summary>
		/// The table is built once, during static initialisation, by wrapping a new Dictionary, and
		/// is exposed only through the read-only view.
		/// </summary>
		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>() { { "guid", 0 } });
	}
	/// <summary>
	/// Carries one GUID back. Read and Write follow the same token walk and call pattern as
	/// CloneUserRequest, with a single case.
	/// </summary>
	public class CloneUserResponse : IStjSerializable
	{
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<System.Guid> Guid { get; set; } 
		public CloneUserResponse() { }
		public virtual string GetAlias()
		{
			return "CloneUserResponse";
		}
		public virtual ReadOnlyDictionary<string, int> GetDefinition()
		{
			return DS3.Shared.CloneUserResponse_Def.Properties;
		}
		public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			string tmpPropName = null;
			try
			{
				if (reader.TokenType != JsonTokenType.StartObject)
				{
					throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));
				}
				reader.Read();
				while (reader.TokenType == JsonTokenType.PropertyName)
				{
					tmpPropName = reader.GetString();
					reader.Read();
					switch (tmpPropName)
					{
						// A "Guid" key or any other name is skipped, so an object without an exact
						// "guid" key leaves Guid unassigned.
						case "guid": Guid = context.DeserializeScalarGuid(ref reader); break;
						default:
							reader.Skip(); break;
					}
					tmpPropName = null;
					reader.Read();
				}
			}
			catch (System.Exception e)
			{
				context.RethrowException(e, "CloneUserResponse", tmpPropName);
			}
		}
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();
			// Index 0 here must match Guid_Index and the single Properties entry above.
			context.SerializeProperty<System.Guid>(writer, "guid", 0, Guid, (System.Guid v) => StjScalarRW.Write(writer, context, v));
			writer.WriteEndObject();
		}
	}
	/// <summary>
	/// Indices run from 0 to 4 in the order Write emits the properties. Adding a field means adding
	/// a constant pair, a Properties entry, a Read case and a Write call, all with the same name
	/// and index.
	/// </summary>
	public static class CreateDomainRequest_Def
	{
		public const string Name = "CreateDomainRequest";
		public const int ParentDomainGuid_Index = 0;
		public const string ParentDomainGuid_JsonName = "parentDomainGuid";
		/// <summary>
		/// Name_Index and Name_JsonName describe the payload's name property, while the constant
		/// Name above holds the type name.
		/// </summary>
		public const int Name_Index = 1;
		public const string Name_JsonName = "name";
		public const int Description_Index = 2;
		public const string Description_JsonName = "description";
		public const int ValidFrom_Index = 3;
		public const string ValidFrom_JsonName = "validFrom";
		public const int ValidTo_Index = 4;
		public const string ValidTo_JsonName = "validTo";
		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>() { { "parentDomainGuid", 0 }, { "name", 1 }, { "description", 2 }, { "validFrom", 3 }, { "validTo", 4 } });
	}
	/// <summary>
	/// Carries a parent domain GUID, a name, a description and a validity window. All five are
	/// optional on input: Read assigns only the ones that are present.
	/// </summary>
	public class CreateDomainRequest : IStjSerializable
	{
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<System.Guid> ParentDomainGuid { get; set; } 
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<string> Name { get; set; } 
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<string> Description { get; set; } 
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<System.Nullable<System.DateTime>> ValidFrom { get; set; } 
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<System.Nullable<System.DateTime>> ValidTo { get; set; } 
		public CreateDomainRequest() { }
		public virtual string GetAlias()
		{
			return "CreateDomainRequest";
		}
		public virtual ReadOnlyDictionary<string, int> GetDefinition()
		{
			return DS3.Shared.CreateDomainRequest_Def.Properties;
		}
		/// <summary>
		/// This is the same token walk as CloneUserRequest.Read, with only the case labels changed,
		/// so the same reader-position rules and case-sensitive matching apply.
		/// </summary>
		public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			string tmpPropName = null;
			try
			{
				if (reader.TokenType != JsonTokenType.StartObject)
				{
					throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));
				}
				reader.Read();
				while (reader.TokenType == JsonTokenType.PropertyName)
				{
					tmpPropName = reader.GetString();
					reader.Read();
					switch (tmpPropName)
					{
						case "parentDomainGuid": ParentDomainGuid = context.DeserializeScalarGuid(ref reader); break;
						case "name": Name = context.DeserializeScalarStringNullable(ref reader); break;
						case "description": Description = context.DeserializeScalarStringNullable(ref reader); break;
						// validFrom and validTo are read separately, and nothing here checks that
						// one comes before the other.
						case "validFrom": ValidFrom = context.DeserializeScalarDateTimeNullable(ref reader); break;
						case "validTo": ValidTo = context.DeserializeScalarDateTimeNullable(ref reader); break;
						default:
							reader.Skip(); break;
					}
					tmpPropName = null;
					reader.Read();
				}
			}
			catch (System.Exception e)
			{
				context.RethrowException(e, "CreateDomainRequest", tmpPropName);
			}
		}
		/// <summary>
		/// The five calls use indices 0 to 4, matching CreateDomainRequest_Def; reordering them
		/// changes the key order in the output JSON.
		/// </summary>
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();
			context.SerializeProperty<System.Guid>(writer, "parentDomainGuid", 0, ParentDomainGuid, (System.Guid v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<string>(writer, "name", 1, Name, (string v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<string>(writer, "description", 2, Description, (string v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<System.DateTime?>(writer, "validFrom", 3, ValidFrom, (System.DateTime? v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<System.DateTime?>(writer, "validTo", 4, ValidTo, (System.DateTime? v) => StjScalarRW.Write(writer, context, v));
			writer.WriteEndObject();
		}
	}
	/// <summary>
	/// Single-property definition with the same shape as CloneUserResponse_Def.
	/// </summary>
	public static class CreateDomainResponse_Def
	{
		public const string Name = "CreateDomainResponse";
		public const int Guid_Index = 0;
		public const string Guid_JsonName = "guid";
		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>() { { "guid", 0 } });
	}
	/// <summary>
	/// Returns the GUID under the same "guid" key, at index 0, as the other response types in this
	/// file.
	/// </summary>
	public class CreateDomainResponse : IStjSerializable
	{
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<System.Guid> Guid { get; set; } 
		public CreateDomainResponse() { }
		public virtual string GetAlias()
		{
			return "CreateDomainResponse";
		}
		public virtual ReadOnlyDictionary<string, int> GetDefinition()
		{
			return DS3.Shared.CreateDomainResponse_Def.Properties;
		}
		public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			string tmpPropName = null;
			try
			{
				if (reader.TokenType != JsonTokenType.StartObject)
				{
					throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));
				}
				reader.Read();
				while (reader.TokenType == JsonTokenType.PropertyName)
				{
					tmpPropName = reader.GetString();
					reader.Read();
					switch (tmpPropName)
					{
						case "guid": Guid = context.DeserializeScalarGuid(ref reader); break;
						default:
							reader.Skip(); break;
					}
					tmpPropName = null;
					reader.Read();
				}
			}
			catch (System.Exception e)
			{
				context.RethrowException(e, "CreateDomainResponse", tmpPropName);
			}
		}
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();
			context.SerializeProperty<System.Guid>(writer, "guid", 0, Guid, (System.Guid v) => StjScalarRW.Write(writer, context, v));
			writer.WriteEndObject();
		}
	}
	/// <summary>
	/// Three properties: domainGuid at 0, name at 1 and description at 2, which must line up with
	/// the Read cases and Write indices of CreateGroupRequest.
	/// </summary>
	public static class CreateGroupRequest_Def
	{
		public const string Name = "CreateGroupRequest";
		public const int DomainGuid_Index = 0;
		public const string DomainGuid_JsonName = "domainGuid";
		public const int Name_Index = 1;
		public const string Name_JsonName = "name";
		public const int Description_Index = 2;
		public const string Description_JsonName = "description";
		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>() { { "domainGuid", 0 }, { "name", 1 }, { "description", 2 } });
	}
	/// <summary>
	/// Carries the owning domain's GUID and the group's name and description; unlike
	/// CreateDomainRequest, it has no validity window.
	/// </summary>
	public class CreateGroupRequest : IStjSerializable
	{
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<System.Guid> DomainGuid { get; set; } 
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<string> Name { get; set; } 
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<string> Description { get; set; } 
		public CreateGroupRequest() { }
		public virtual string GetAlias()
		{
			return "CreateGroupRequest";
		}
		public virtual ReadOnlyDictionary<string, int> GetDefinition()
		{
			return DS3.Shared.CreateGroupRequest_Def.Properties;
		}
		/// <summary>
		/// An object with only unknown keys, such as {"foo":1}, runs the default branch once and
		/// leaves all three properties unassigned.
		/// </summary>
		public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			string tmpPropName = null;
			try
			{
				if (reader.TokenType != JsonTokenType.StartObject)
				{
					throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));
				}
				reader.Read();
				while (reader.TokenType == JsonTokenType.PropertyName)
				{
					tmpPropName = reader.GetString();
					reader.Read();
					switch (tmpPropName)
					{
						case "domainGuid": DomainGuid = context.DeserializeScalarGuid(ref reader); break;
						case "name": Name = context.DeserializeScalarStringNullable(ref reader); break;
						case "description": Description = context.DeserializeScalarStringNullable(ref reader); break;
						default:
							reader.Skip(); break;
					}
					tmpPropName = null;
					reader.Read();
				}
			}
			catch (System.Exception e)
			{
				context.RethrowException(e, "CreateGroupRequest", tmpPropName);
			}
		}
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();
			context.SerializeProperty<System.Guid>(writer, "domainGuid", 0, DomainGuid, (System.Guid v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<string>(writer, "name", 1, Name, (string v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<string>(writer, "description", 2, Description, (string v) => StjScalarRW.Write(writer, context, v));
			writer.WriteEndObject();
		}
	}
	/// <summary>
	/// Single guid property at index 0, matching the other response definitions.
	/// </summary>
	public static class CreateGroupResponse_Def
	{
		public const string Name = "CreateGroupResponse";
		public const int Guid_Index = 0;
		public const string Guid_JsonName = "guid";
		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>() { { "guid", 0 } });
	}
	/// <summary>
	/// Same shape as CreateGroupResponse's siblings: one GUID read from and written to the "guid"
	/// key.
	/// </summary>
	public class CreateGroupResponse : IStjSerializable
	{
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<System.Guid> Guid { get; set; } 
		public CreateGroupResponse() { }
		public virtual string GetAlias()
		{
			return "CreateGroupResponse";
		}
		public virtual ReadOnlyDictionary<string, int> GetDefinition()
		{
			return DS3.Shared.CreateGroupResponse_Def.Properties;
		}
		public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			string tmpPropName = null;
			try
			{
				if (reader.TokenType != JsonTokenType.StartObject)
				{
					throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));
				}
				reader.Read();
				while (reader.TokenType == JsonTokenType.PropertyName)
				{
					tmpPropName = reader.GetString();
					reader.Read();
					switch (tmpPropName)
					{
						case "guid": Guid = context.DeserializeScalarGuid(ref reader); break;
						default:
							reader.Skip(); break;
					}
					tmpPropName = null;
					reader.Read();
				}
			}
			catch (System.Exception e)
			{
				context.RethrowException(e, "CreateGroupResponse", tmpPropName);
			}
		}
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();
			context.SerializeProperty<System.Guid>(writer, "guid", 0, Guid, (System.Guid v) => StjScalarRW.Write(writer, context, v));
			writer.WriteEndObject();
		}
	}
	/// <summary>
	/// Seven properties, indexed 0 to 6. The expiry field is named validTill here rather than
	/// validTo, and enable is the only boolean in the file.
	/// </summary>
	public static class CreateUserDeviceRequest_Def
	{
		public const string Name = "CreateUserDeviceRequest";
		public const int UserGuid_Index = 0;
		public const string UserGuid_JsonName = "userGuid";
		public const int Enable_Index = 1;
		public const string Enable_JsonName = "enable";
		public const int Description_Index = 2;
		public const string Description_JsonName = "description";
		public const int Application_Index = 3;
		public const string Application_JsonName = "application";
		public const int Platform_Index = 4;
		public const string Platform_JsonName = "platform";
		public const int ValidTill_Index = 5;
		public const string ValidTill_JsonName = "validTill";
		public const int DeviceIdentifier_Index = 6;
		public const string DeviceIdentifier_JsonName = "deviceIdentifier";
		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>() { { "userGuid", 0 }, { "enable", 1 }, { "description", 2 }, { "application", 3 }, { "platform", 4 }, { "validTill", 5 }, { "deviceIdentifier", 6 } });
	}
	/// <summary>
	/// Carries the owning user's GUID, an enable flag, descriptive text fields, an expiry time and
	/// a device identifier string.
	/// </summary>
	public class CreateUserDeviceRequest : IStjSerializable
	{
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<System.Guid> UserGuid { get; set; } 
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<bool> Enable { get; set; } 
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<string> Description { get; set; } 
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<string> Application { get; set; } 
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<string> Platform { get; set; } 
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<System.Nullable<System.DateTime>> ValidTill { get; set; } 
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<string> DeviceIdentifier { get; set; } 
		public CreateUserDeviceRequest() { }
		public virtual string GetAlias()
		{
			return "CreateUserDeviceRequest";
		}
		public virtual ReadOnlyDictionary<string, int> GetDefinition()
		{
			return DS3.Shared.CreateUserDeviceRequest_Def.Properties;
		}
		public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			string tmpPropName = null;
			try
			{
				if (reader.TokenType != JsonTokenType.StartObject)
				{
					throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));
				}
				reader.Read();
				while (reader.TokenType == JsonTokenType.PropertyName)
				{
					tmpPropName = reader.GetString();
					reader.Read();
					switch (tmpPropName)
					{
						case "userGuid": UserGuid = context.DeserializeScalarGuid(ref reader); break;
						// The only boolean read in the file goes through DeserializeScalarBool, so
						// a JSON value that the helper does not accept as a bool fails inside the
						// try and is reported with tmpPropName set to "enable".
						case "enable": Enable = context.DeserializeScalarBool(ref reader); break;
						case "description": Description = context.DeserializeScalarStringNullable(ref reader); break;
						case "application": Application = context.DeserializeScalarStringNullable(ref reader); break;
						case "platform": Platform = context.DeserializeScalarStringNullable(ref reader); break;
						// The key is validTill: a client that sends validTo would have it skipped
						// by the default branch.
						case "validTill": ValidTill = context.DeserializeScalarDateTimeNullable(ref reader); break;
						case "deviceIdentifier": DeviceIdentifier = context.DeserializeScalarStringNullable(ref reader); break;
						default:
							reader.Skip(); break;
					}
					tmpPropName = null;
					reader.Read();
				}
			}
			catch (System.Exception e)
			{
				context.RethrowException(e, "CreateUserDeviceRequest", tmpPropName);
			}
		}
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();
			context.SerializeProperty<System.Guid>(writer, "userGuid", 0, UserGuid, (System.Guid v) => StjScalarRW.Write(writer, context, v));
			// The bool lambda at index 1 mirrors the DeserializeScalarBool case in Read.
			context.SerializeProperty<bool>(writer, "enable", 1, Enable, (bool v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<string>(writer, "description", 2, Description, (string v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<string>(writer, "application", 3, Application, (string v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<string>(writer, "platform", 4, Platform, (string v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<System.DateTime?>(writer, "validTill", 5, ValidTill, (System.DateTime? v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<string>(writer, "deviceIdentifier", 6, DeviceIdentifier, (string v) => StjScalarRW.Write(writer, context, v));
			writer.WriteEndObject();
		}
	}
	/// <summary>
	/// Here the single key is deviceGuid rather than guid, unlike the other response definitions.
	/// </summary>
	public static class CreateUserDeviceResponse_Def
	{
		public const string Name = "CreateUserDeviceResponse";
		public const int DeviceGuid_Index = 0;
		public const string DeviceGuid_JsonName = "deviceGuid";
		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>() { { "deviceGuid", 0 } });
	}
	/// <summary>
	/// Returns the created device's GUID under the deviceGuid key.
	/// </summary>
	public class CreateUserDeviceResponse : IStjSerializable
	{
		public virtual RALROVO.Service.Shared.Rest.V3.NullableStruct<System.Guid> DeviceGuid { get; set; } 
		public CreateUserDeviceResponse() { }
		public virtual string GetAlias()
		{
			return "CreateUserDeviceResponse";
		}
		public virtual ReadOnlyDictionary<string, int> GetDefinition()
		{
			return DS3.Shared.CreateUserDeviceResponse_Def.Properties;
		}
		public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			string tmpPropName = null;
			try
			{
				if (reader.TokenType != JsonTokenType.StartObject)
				{
					throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));
				}
				reader.Read();
				while (reader.TokenType == JsonTokenType.PropertyName)
				{
					tmpPropName = reader.GetString();
					reader.Read();
					switch (tmpPropName)
					{
						// A response carrying "guid" instead of "deviceGuid" is skipped and leaves
						// DeviceGuid unassigned.
						case "deviceGuid": DeviceGuid = context.DeserializeScalarGuid(ref reader); break;
						default:
							reader.Skip(); break;
					}
					tmpPropName = null;
					reader.Read();
				}
			}
			catch (System.Exception e)
			{
				context.RethrowException(e, "CreateUserDeviceResponse", tmpPropName);
			}
		}
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();
			// Index 0 matches DeviceGuid_Index in the definition above.
			context.SerializeProperty<System.Guid>(writer, "deviceGuid", 0, DeviceGuid, (System.Guid v) => StjScalarRW.Write(writer, context, v));
			writer.WriteEndObject();
		}
	}
	/// <summary>
	/// Same names and indices as CloneUserRequest's Write, except that domainGuid takes index 0
	/// where CloneUserRequest writes sourceUserGuid; login through auth keep indices 1 to 10.
	/// </summary>
	public static class CreateUserRequest_Def
	{
		public const string Name = "CreateUserRequest";
		public const int DomainGuid_Index = 0;
		public const string DomainGuid_JsonName = "domainGuid";
		public const int Login_Index = 1;
		public const string Login_JsonName = "login";
		public const int Firstname_Index = 2;
		public const string Firstname_JsonName = "firstname";
		public const int Surname_Index = 3;
		public const string Surname_JsonName = "surname";
		public const int Description_Index = 4;
		public const string Description_JsonName = "description";
		public const int ValidFrom_Index = 5;
		public const string ValidFrom_JsonName = "validFrom";
		public const int ValidTo_Index = 6;
		public const string ValidTo_JsonName = "validTo";
		public const int Email_Index = 7;
		public const string Email_JsonName = "email";
		public const int Phone_Index = 8;
		public const string Phone_JsonName = "phone";
		public const int Language_Index = 9;
		public const string Language_JsonName = "language";
		/// <summary>
		/// auth at index 10 is the one nested object among these properties, and the one that
		/// CloneUserRequest writes with SerializeObjectProperty.
		/// </summary>
		public const int Auth_Index = 10;
		public const string Auth_JsonName = "auth";
		/// <summary>
		/// The dictionary keys must be unique JSON names, because a duplicate key would make the
		/// Dictionary initializer throw during static initialisation.
		/// </summary>
		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>() { { "domainGuid", 0 }, { "login", 1 }, { "firstname", 2 }, { "surname", 3 }, { "description", 4 }, { "validFrom", 5 }, { "validTo", 6 }, { "email", 7 }, { "phone", 8 }, { "language", 9 }, { "auth", 10 } });
	}
}
