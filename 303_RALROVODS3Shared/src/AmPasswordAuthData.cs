/*
 * Carries an Alg string and a Password string and converts them to and from JSON, with
 * AmPasswordAuthData_Def supplying the JSON names, the indexes and the name-to-index map that
 * GetDefinition exposes. Read fills the two properties from an object and skips any other member,
 * and Write emits them in index order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{

	public static class AmPasswordAuthData_Def
	{
		public const string Name = "AmPasswordAuthData";

		public const int Alg_Index = 0;
		public const string Alg_JsonName = "alg";

		public const int Password_Index = 1;
		public const string Password_JsonName = "password";

		/// <summary>
		/// Built with collection-initializer Add calls, so two entries sharing a JSON name would
		/// throw when the type is first initialized rather than silently overwrite one another.
		/// </summary>
		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>()
	   {
			{ Alg_JsonName, Alg_Index},
			{ Password_JsonName, Password_Index},
	   });


	}
	public class AmPasswordAuthData : IStjSerializable
	{

		public virtual NullableStruct<string> Alg { get; set; }


		public virtual NullableStruct<string> Password { get; set; }


		public AmPasswordAuthData()
		{

		}

		#region Member functions

		public virtual string GetAlias() => nameof(AmPasswordAuthData);

		public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmPasswordAuthData_Def.Properties;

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
					// Example: for {"alg":"a","extra":{"n":1},"password":"p"} both strings are
					// set, and Skip moves past the whole nested extra object so the loop's Read
					// lands on the password name.
					switch (currentPropertyName)
					{
						case AmPasswordAuthData_Def.Alg_JsonName:
							Alg = context.DeserializeScalarStringNullable(ref reader);
							break;
						case AmPasswordAuthData_Def.Password_JsonName:
							Password = context.DeserializeScalarStringNullable(ref reader);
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
				// The error label is a literal type name, not GetAlias, so overriding GetAlias in
				// a subclass does not change how read failures are labelled.
				context.RethrowException(ex, "AmPasswordAuthData", currentPropertyName);
			}

			#endregion
		}

		public virtual void Write(System.Text.Json.Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();
			context.SerializeProperty(writer, AmPasswordAuthData_Def.Alg_JsonName, AmPasswordAuthData_Def.Alg_Index, this.Alg,
				(v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, AmPasswordAuthData_Def.Password_JsonName, AmPasswordAuthData_Def.Password_Index, this.Password,
				(v) => StjScalarRW.Write(writer, context, v));
			writer.WriteEndObject();
		}


		#endregion
	}
}
