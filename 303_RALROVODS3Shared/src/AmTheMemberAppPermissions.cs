/*
 * Holds an Application string, an Order number and two string-keyed maps, Conditions with string
 * values and EffectivePerms with AmEffectivePermissionValue values, and converts them to and from
 * JSON. Both maps are read through DeserializeDictionaryOfScalars with a per-value reader function
 * and written through SerializeDictionaryOfScalarsProperty with a per-value writer. String values
 * and enum values therefore share one dictionary path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{

	public static class AmTheMemberAppPermissions_Def
	{
		public const string Name = "AmTheMemberAppPermissions";

		public const int Application_Index = 0;
		public const string Application_JsonName = "application";

		public const int Order_Index = 1;
		public const string Order_JsonName = "order";

		public const int Conditions_Index = 2;
		public const string Conditions_JsonName = "conditions";

		public const int EffectivePerms_Index = 3;
		public const string EffectivePerms_JsonName = "effectivePerms";

		/// <summary>
		/// Indexes 0 to 3 match the order of the SerializeProperty and
		/// SerializeDictionaryOfScalarsProperty calls in Write.
		/// </summary>
		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>()
	   {
			{ Application_JsonName, Application_Index},
			{ Order_JsonName, Order_Index},
			{ Conditions_JsonName, Conditions_Index},
			{ EffectivePerms_JsonName, EffectivePerms_Index},
	   });


	}
	public class AmTheMemberAppPermissions : IStjSerializable
	{

		public virtual NullableStruct<string> Application { get; set; }


		/// <summary>
		/// Order is read as Int32 with no range check, so any int, including a negative one, is
		/// accepted.
		/// </summary>
		public virtual NullableStruct<int> Order { get; set; }


		/// <summary>
		/// Conditions has string keys and string values; EffectivePerms keeps string keys but has
		/// enum values, which is why its read and write use the enum helpers.
		/// </summary>
		public virtual NullableStruct<Dictionary<string, string>> Conditions { get; set; }


		public virtual NullableStruct<Dictionary<string, AmEffectivePermissionValue>> EffectivePerms { get; set; }


		public AmTheMemberAppPermissions()
		{

		}

		#region Member functions

		public virtual string GetAlias() => nameof(AmTheMemberAppPermissions);

		public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmTheMemberAppPermissions_Def.Properties;

		public virtual void Read(ref System.Text.Json.Utf8JsonReader reader, StjReadContext context)
		{
			string currentPropertyName = null;
			#region Code

			try
			{
				if (reader.TokenType != System.Text.Json.JsonTokenType.StartObject)
					throw new System.Text.Json.JsonException($"Expected {nameof(System.Text.Json.JsonTokenType.StartObject)} token but found {reader.TokenType}.");

				reader.Read();
				while (reader.TokenType == System.Text.Json.JsonTokenType.PropertyName)
				{
					currentPropertyName = reader.GetString();
					reader.Read();
					switch (currentPropertyName)
					{
						case AmTheMemberAppPermissions_Def.Application_JsonName:
							Application = context.DeserializeScalarStringNullable(ref reader);
							break;
						case AmTheMemberAppPermissions_Def.Order_JsonName:
							Order = context.DeserializeScalarInt32(ref reader);
							break;
						case AmTheMemberAppPermissions_Def.Conditions_JsonName:
							// Each map value is read by the passed StjScalarRW.ReadStringNullable
							// method group, so the same dictionary routine serves both maps with
							// only the value reader changing.
							Conditions = (NullableStruct<Dictionary<string,string>>)context.DeserializeDictionaryOfScalars<string>(ref reader, StjScalarRW.ReadStringNullable);
							break;
						case AmTheMemberAppPermissions_Def.EffectivePerms_JsonName:
							// Here ReadEnum<AmEffectivePermissionValue> reads each value, so any
							// exception it raises is passed to RethrowException with
							// effectivePerms as the property name.
							EffectivePerms = (NullableStruct<Dictionary<string,AmEffectivePermissionValue>>)context.DeserializeDictionaryOfScalars<AmEffectivePermissionValue>(ref reader, StjScalarRW.ReadEnum<AmEffectivePermissionValue>);
							break;
						default:
							reader.Skip();
							break;
					}

					currentPropertyName = null;
					reader.Read();
				}
			}
			catch (System.Exception ex)
			{
				context.RethrowException(ex, "AmTheMemberAppPermissions", currentPropertyName);
			}

			#endregion
		}

		public virtual void Write(System.Text.Json.Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();
			context.SerializeProperty(writer, AmTheMemberAppPermissions_Def.Application_JsonName, AmTheMemberAppPermissions_Def.Application_Index, this.Application,
				(v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, AmTheMemberAppPermissions_Def.Order_JsonName, AmTheMemberAppPermissions_Def.Order_Index, this.Order,
				(v) => StjScalarRW.Write(writer, context, v));
			// Mirrors the read side: the writer lambda handles a single map value, using Write for
			// strings here and WriteEnum for EffectivePerms below.
			context.SerializeDictionaryOfScalarsProperty(writer, AmTheMemberAppPermissions_Def.Conditions_JsonName, AmTheMemberAppPermissions_Def.Conditions_Index, this.Conditions,
				(v) => StjScalarRW.Write(writer, context, v));
			context.SerializeDictionaryOfScalarsProperty(writer, AmTheMemberAppPermissions_Def.EffectivePerms_JsonName, AmTheMemberAppPermissions_Def.EffectivePerms_Index, this.EffectivePerms,
				(v) => StjScalarRW.WriteEnum(writer, context, v));
			writer.WriteEndObject();
		}


		#endregion
	}
}
