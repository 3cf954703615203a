/*
 * Serializes a response that carries no fields. Its definition map is empty, Read consumes any
 * JSON object by skipping each property and leaves the instance as it was, and Write always
 * produces {}.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
	public static class ChangeMemberNativeDomainResponse_Def
	{
		public const string Name = "ChangeMemberNativeDomainResponse";

		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>
		(
			new System.Collections.Generic.Dictionary<string, int>
			{
			}
		);
	}

	public class ChangeMemberNativeDomainResponse : IStjSerializable
	{
		#region ctor
		public ChangeMemberNativeDomainResponse()
		{
		}
		#endregion

		#region New shared serializer (StjSerializable)
		public virtual string GetAlias() => "ChangeMemberNativeDomainResponse";
		public virtual ReadOnlyDictionary<string, int> GetDefinition() => ChangeMemberNativeDomainResponse_Def.Properties;
		/// <summary>
		/// The reader must be on StartObject. After the loop it rests on the object's closing
		/// brace, so a further Read moves past this object.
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
						default:
							reader.Skip();
							break;
					}
					propName = null;
					reader.Read();
				}
			}
			catch (Exception ex)
			{
				context.RethrowException(ex, $"ChangeMemberNativeDomainResponse", propName);
			}
		}
		/// <summary>
		/// Nothing is written between the braces, whatever JSON the instance was read from.
		/// </summary>
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();
			writer.WriteEndObject();
		}
		#endregion
	}
}
