/*
 * Defines the JSON form of a request carrying one Guid under "guid". BlockDomainRequest_Def fixes
 * its name and index, and the request class reads and writes that single property through the
 * shared read and write contexts, skipping any other property it meets.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
	public static class BlockDomainRequest_Def
	{
		public const string Name = "BlockDomainRequest";

		public const int Guid_Index = 0;
		public const string Guid_JsonName = "guid";

		/// <summary>
		/// Maps each JSON name to its index. The collection initializer throws during type
		/// initialization if two entries share a name, so a new property needs a unique name and
		/// the next free index.
		/// </summary>
		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>
		(
			new System.Collections.Generic.Dictionary<string, int>
			{
				//order by index
				{ Guid_JsonName, Guid_Index },
			}
		);
	}

	public class BlockDomainRequest : IStjSerializable
	{
		#region props
		public virtual NullableStruct<System.Guid> Guid { get; set; }
		#endregion

		#region ctor
		public BlockDomainRequest()
		{
		}
		#endregion

		#region New shared serializer (StjSerializable)
		public virtual string GetAlias() => "BlockDomainRequest";
		public virtual ReadOnlyDictionary<string, int> GetDefinition() => BlockDomainRequest_Def.Properties;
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
						case "guid":
							// A guid that appears twice is read twice, and the later value stays.
							Guid = context.DeserializeScalarGuid(ref reader);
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
				// Reports the failure with the type name and, if one was being read, the property
				// name.
				context.RethrowException(ex, $"BlockDomainRequest", propName);
			}
		}
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();
			context.SerializeProperty(writer, "guid", BlockDomainRequest_Def.Guid_Index, Guid, (System.Guid v) => StjScalarRW.Write(writer, context, v));
			writer.WriteEndObject();
		}
		#endregion
	}
}
