/*
 * Carries one integer count, removedObjectsAndItems, to and from JSON. ClearCacheResponse_Def
 * assigns it index 0 and builds the name map. Read fills the count when it is present and skips
 * other properties, and Write passes it with that index to the write context.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
	public static class ClearCacheResponse_Def
	{
		public const string Name = "ClearCacheResponse";

		public const int RemovedObjectsAndItems_Index = 0;
		public const string RemovedObjectsAndItems_JsonName = "removedObjectsAndItems";

		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>
		(
			new System.Collections.Generic.Dictionary<string, int>
			{
				//order by index
				{ RemovedObjectsAndItems_JsonName, RemovedObjectsAndItems_Index },
			}
		);
	}

	public class ClearCacheResponse : IStjSerializable
	{
		#region props
		/// <summary>
		/// Read leaves this untouched when the JSON has no removedObjectsAndItems, so a fresh
		/// instance keeps its initial value.
		/// </summary>
		public virtual NullableStruct<int> RemovedObjectsAndItems { get; set; }
		#endregion

		#region ctor
		public ClearCacheResponse()
		{
		}
		#endregion

		#region New shared serializer (StjSerializable)
		public virtual string GetAlias() => "ClearCacheResponse";
		public virtual ReadOnlyDictionary<string, int> GetDefinition() => ClearCacheResponse_Def.Properties;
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
						case "removedObjectsAndItems":
							// Any exception the context raises while reading the number is
							// reported with removedObjectsAndItems as the property name.
							RemovedObjectsAndItems = context.DeserializeScalarInt32(ref reader);
							break;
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
				context.RethrowException(ex, $"ClearCacheResponse", propName);
			}
		}
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();
			// The lambda takes an int, not the wrapper; unwrapping is left to SerializeProperty.
			context.SerializeProperty(writer, "removedObjectsAndItems", ClearCacheResponse_Def.RemovedObjectsAndItems_Index, RemovedObjectsAndItems, (int v) => StjScalarRW.Write(writer, context, v));
			writer.WriteEndObject();
		}
		#endregion
	}
}
