/*
 * Holds validity start and end dates, a ChangePwdFirst flag and a LastPwdChangeAt date for a
 * password, and converts them to and from JSON. Compared with AmPasswordAuthWrite it has no
 * AuthData property and adds LastPwdChangeAt, so the password string itself never appears in this
 * shape.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{

	public static class AmPasswordAuthRead_Def
	{
		public const string Name = "AmPasswordAuthRead";

		public const int ValidFrom_Index = 0;
		public const string ValidFrom_JsonName = "validFrom";

		public const int ValidTo_Index = 1;
		public const string ValidTo_JsonName = "validTo";

		public const int ChangePwdFirst_Index = 2;
		public const string ChangePwdFirst_JsonName = "changePwdFirst";

		public const int LastPwdChangeAt_Index = 3;
		public const string LastPwdChangeAt_JsonName = "lastPwdChangeAt";

		/// <summary>
		/// Indexes follow declaration order 0 to 3, and validFrom, validTo and changePwdFirst share
		/// their JSON names with AmPasswordAuthWrite_Def although their indexes there are one
		/// higher.
		/// </summary>
		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>()
	   {
			{ ValidFrom_JsonName, ValidFrom_Index},
			{ ValidTo_JsonName, ValidTo_Index},
			{ ChangePwdFirst_JsonName, ChangePwdFirst_Index},
			{ LastPwdChangeAt_JsonName, LastPwdChangeAt_Index},
	   });


	}
	public class AmPasswordAuthRead : IStjSerializable
	{

		/// <summary>
		/// The three dates wrap DateTime? and are read through the nullable DateTime reader, while
		/// ChangePwdFirst wraps a plain bool read by DeserializeScalarBool.
		/// </summary>
		public virtual NullableStruct<DateTime?> ValidFrom { get; set; }


		public virtual NullableStruct<DateTime?> ValidTo { get; set; }


		public virtual NullableStruct<bool> ChangePwdFirst { get; set; }


		public virtual NullableStruct<DateTime?> LastPwdChangeAt { get; set; }


		public AmPasswordAuthRead()
		{

		}

		#region Member functions

		public virtual string GetAlias() => nameof(AmPasswordAuthRead);

		public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmPasswordAuthRead_Def.Properties;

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
					// Example: for {"changePwdFirst":true,"x":5} ChangePwdFirst becomes true, Skip
					// leaves the reader on the number 5 because a primitive has no children, and
					// the loop's Read then lands on EndObject; all three dates keep their prior
					// values.
					switch (currentPropertyName)
					{
						case AmPasswordAuthRead_Def.ValidFrom_JsonName:
							ValidFrom = context.DeserializeScalarDateTimeNullable(ref reader);
							break;
						case AmPasswordAuthRead_Def.ValidTo_JsonName:
							ValidTo = context.DeserializeScalarDateTimeNullable(ref reader);
							break;
						case AmPasswordAuthRead_Def.ChangePwdFirst_JsonName:
							ChangePwdFirst = context.DeserializeScalarBool(ref reader);
							break;
						case AmPasswordAuthRead_Def.LastPwdChangeAt_JsonName:
							LastPwdChangeAt = context.DeserializeScalarDateTimeNullable(ref reader);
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
				// currentPropertyName is still set here only when the failure happened while that
				// member's value was being read; errors at the StartObject check or between
				// members pass null.
				context.RethrowException(ex, "AmPasswordAuthRead", currentPropertyName);
			}

			#endregion
		}

		public virtual void Write(System.Text.Json.Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();
			context.SerializeProperty(writer, AmPasswordAuthRead_Def.ValidFrom_JsonName, AmPasswordAuthRead_Def.ValidFrom_Index, this.ValidFrom,
				(v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, AmPasswordAuthRead_Def.ValidTo_JsonName, AmPasswordAuthRead_Def.ValidTo_Index, this.ValidTo,
				(v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, AmPasswordAuthRead_Def.ChangePwdFirst_JsonName, AmPasswordAuthRead_Def.ChangePwdFirst_Index, this.ChangePwdFirst,
				(v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, AmPasswordAuthRead_Def.LastPwdChangeAt_JsonName, AmPasswordAuthRead_Def.LastPwdChangeAt_Index, this.LastPwdChangeAt,
				(v) => StjScalarRW.Write(writer, context, v));
			writer.WriteEndObject();
		}


		#endregion
	}
}
