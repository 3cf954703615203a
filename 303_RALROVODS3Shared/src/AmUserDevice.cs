/*
 * Maps a user-device record to and from JSON. Read walks the object token by token, sends each
 * known camelCase property to a typed reader on the read context and skips the rest. Write emits
 * the same eight properties in fixed order, each with its index from AmUserDevice_Def, whose
 * name-to-index map GetDefinition returns.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Text;
using System.Text.Json;
using RALROVO.Service.Shared;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
	public class AmUserDevice : IStjSerializable
	{
		#region props
		public virtual NullableStruct<string> DeviceIdentifier { get; set; }
		public virtual NullableStruct<System.Guid> DeviceGuid { get; set; }
		public virtual NullableStruct<AmUserBase> User { get; set; }
		public virtual NullableStruct<bool> Enable { get; set; }
		public virtual NullableStruct<string> Description { get; set; }
		public virtual NullableStruct<string> Application { get; set; }
		public virtual NullableStruct<string> Platform { get; set; }
		/// <summary>
		/// The inner type is itself DateTime?, which matches the Nullable reader in Read and the
		/// DateTime? lambda in Write.
		/// </summary>
		public virtual NullableStruct<System.DateTime?> ValidTill { get; set; }
		#endregion

		#region ctor
		public AmUserDevice()
		{

		}
		#endregion

		#region New shared serializer (StjSerializable)
		public virtual string GetAlias() => "AmUserDevice";
		public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmUserDevice_Def.Properties;
		/// <summary>
		/// Expects the reader on StartObject and stops on the first token that is not a property
		/// name, which for a well-formed object is the closing brace. Properties absent from the
		/// JSON keep their current values, and a repeated property is assigned again, so the last
		/// one wins: {"enable":true,"x":1} sets Enable and skips x.
		/// </summary>
		public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			string propName = null;
			try
			{
				if (reader.TokenType != JsonTokenType.StartObject)
					throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
				reader.Read();
				while (reader.TokenType == JsonTokenType.PropertyName)
				{
					propName = reader.GetString();
					reader.Read();
					switch (propName)
					{
						case "deviceIdentifier":
							DeviceIdentifier = context.DeserializeScalarStringNullable(ref reader);
							break;
						case "deviceGuid":
							DeviceGuid = context.DeserializeScalarGuid(ref reader);
							break;
						case "user":
							// user is a nested object, so it is read through DeserializeObject
							// rather than a scalar reader and written through
							// SerializeObjectProperty.
							User = context.DeserializeObject<AmUserBase>(ref reader);
							break;
						case "enable":
							Enable = context.DeserializeScalarBool(ref reader);
							break;
						case "description":
							Description = context.DeserializeScalarStringNullable(ref reader);
							break;
						case "application":
							Application = context.DeserializeScalarStringNullable(ref reader);
							break;
						case "platform":
							Platform = context.DeserializeScalarStringNullable(ref reader);
							break;
						case "validTill":
							ValidTill = context.DeserializeScalarDateTimeNullable(ref reader);
							break;
						default:
							reader.Skip();
							break;
					}
					// Cleared before advancing so that an error from the next Read is not blamed
					// on the property just handled.
					propName = null;
					// Moves from the value's last token, where each branch and Skip leave the
					// reader, to the next property name or the closing brace.
					reader.Read();
				}
			}
			catch (Exception ex)
			{
				context.RethrowException(ex, $"AmUserDevice", propName);
			}
		}
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();
			// Each call gets the JSON name, the index, the NullableStruct wrapper and a lambda
			// that writes only the inner value; whether and how the property is emitted is left to
			// the context.
			context.SerializeProperty(writer, "deviceIdentifier", AmUserDevice_Def.DeviceIdentifier_Index, DeviceIdentifier, (string v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, "deviceGuid", AmUserDevice_Def.DeviceGuid_Index, DeviceGuid, (System.Guid v) => StjScalarRW.Write(writer, context, v));
			context.SerializeObjectProperty(writer, "user", AmUserDevice_Def.User_Index, User);
			context.SerializeProperty(writer, "enable", AmUserDevice_Def.Enable_Index, Enable, (bool v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, "description", AmUserDevice_Def.Description_Index, Description, (string v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, "application", AmUserDevice_Def.Application_Index, Application, (string v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, "platform", AmUserDevice_Def.Platform_Index, Platform, (string v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, "validTill", AmUserDevice_Def.ValidTill_Index, ValidTill, (System.DateTime? v) => StjScalarRW.Write(writer, context, v));
			writer.WriteEndObject();
		}
		#endregion
	}
}
