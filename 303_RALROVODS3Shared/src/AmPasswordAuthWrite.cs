/*
 * Groups a nested AmPasswordAuthData with ValidFrom and ValidTo dates and a ChangePwdFirst flag,
 * and converts them to and from JSON. The nested object goes through the context's object helpers,
 * DeserializeObject and SerializeObjectProperty, rather than through a scalar reader or a writer
 * lambda like the other three properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{

	public static class AmPasswordAuthWrite_Def
	{
		public const string Name = "AmPasswordAuthWrite";

		public const int AuthData_Index = 0;
		public const string AuthData_JsonName = "authData";

		public const int ValidFrom_Index = 1;
		public const string ValidFrom_JsonName = "validFrom";

		public const int ValidTo_Index = 2;
		public const string ValidTo_JsonName = "validTo";

		public const int ChangePwdFirst_Index = 3;
		public const string ChangePwdFirst_JsonName = "changePwdFirst";

		/// <summary>
		/// Indexes run 0 to 3 in declaration order with AuthData first, so the shared names
		/// validFrom, validTo and changePwdFirst sit one index higher than in
		/// AmPasswordAuthRead_Def.
		/// </summary>
		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>()
	   {
			{ AuthData_JsonName, AuthData_Index},
			{ ValidFrom_JsonName, ValidFrom_Index},
			{ ValidTo_JsonName, ValidTo_Index},
			{ ChangePwdFirst_JsonName, ChangePwdFirst_Index},
	   });


	}
	public class AmPasswordAuthWrite : IStjSerializable
	{

		/// <summary>
		/// Unlike the other properties this wraps a reference type that is itself IStjSerializable,
		/// holding the Alg and Password pair.
		/// </summary>
		public virtual NullableStruct<AmPasswordAuthData> AuthData { get; set; }


		public virtual NullableStruct<DateTime?> ValidFrom { get; set; }


		public virtual NullableStruct<DateTime?> ValidTo { get; set; }


		public virtual NullableStruct<bool> ChangePwdFirst { get; set; }


		public AmPasswordAuthWrite()
		{

		}

		#region Member functions

		public virtual string GetAlias() => nameof(AmPasswordAuthWrite);

		public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmPasswordAuthWrite_Def.Properties;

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
						case AmPasswordAuthWrite_Def.AuthData_JsonName:
							// DeserializeObject receives the reader positioned on the authData
							// value, the StartObject token that AmPasswordAuthData.Read requires;
							// any exception it raises is passed on with authData as the property
							// name.
							AuthData = context.DeserializeObject<AmPasswordAuthData>(ref reader);
							break;
						case AmPasswordAuthWrite_Def.ValidFrom_JsonName:
							ValidFrom = context.DeserializeScalarDateTimeNullable(ref reader);
							break;
						case AmPasswordAuthWrite_Def.ValidTo_JsonName:
							ValidTo = context.DeserializeScalarDateTimeNullable(ref reader);
							break;
						case AmPasswordAuthWrite_Def.ChangePwdFirst_JsonName:
							ChangePwdFirst = context.DeserializeScalarBool(ref reader);
							break;
						default:
							reader.Skip();
							break;
					}

					currentPropertyName = null;
					// This advance follows every member, including a nested authData, so reading
					// the nested object must leave the reader on its EndObject for the next name
					// to be found.
					reader.Read();
				}
			}
			catch (System.Exception ex)
			{
				context.RethrowException(ex, "AmPasswordAuthWrite", currentPropertyName);
			}

			#endregion
		}

		public virtual void Write(System.Text.Json.Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();
			// The nested object is an IStjSerializable with its own Write, so no writer lambda is
			// passed here, while the three scalar properties below still supply StjScalarRW
			// callbacks.
			context.SerializeObjectProperty(writer, AmPasswordAuthWrite_Def.AuthData_JsonName, AmPasswordAuthWrite_Def.AuthData_Index, this.AuthData);
			context.SerializeProperty(writer, AmPasswordAuthWrite_Def.ValidFrom_JsonName, AmPasswordAuthWrite_Def.ValidFrom_Index, this.ValidFrom,
				(v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, AmPasswordAuthWrite_Def.ValidTo_JsonName, AmPasswordAuthWrite_Def.ValidTo_Index, this.ValidTo,
				(v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, AmPasswordAuthWrite_Def.ChangePwdFirst_JsonName, AmPasswordAuthWrite_Def.ChangePwdFirst_Index, this.ChangePwdFirst,
				(v) => StjScalarRW.Write(writer, context, v));
			writer.WriteEndObject();
		}


		#endregion
	}
}
