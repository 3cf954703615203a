/*
 * Carries two Guids, domainGuid and newParentDomainGuid, to and from JSON.
 * ChangeDomainParentDomainRequest_Def gives them indexes 0 and 1 and builds the name map that
 * GetDefinition returns. Read assigns whichever of them appears, in any order, and skips the rest,
 * while Write always passes both, in index order, to the write context.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
	public static class ChangeDomainParentDomainRequest_Def
	{
		public const string Name = "ChangeDomainParentDomainRequest";

		public const int DomainGuid_Index = 0;
		public const string DomainGuid_JsonName = "domainGuid";

		/// <summary>
		/// Indexes run from 0 without gaps in declaration order. A new property takes the next free
		/// number here and in the map below.
		/// </summary>
		public const int NewParentDomainGuid_Index = 1;
		public const string NewParentDomainGuid_JsonName = "newParentDomainGuid";

		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>
		(
			new System.Collections.Generic.Dictionary<string, int>
			{
				//order by index
				{ DomainGuid_JsonName, DomainGuid_Index },
				{ NewParentDomainGuid_JsonName, NewParentDomainGuid_Index },
			}
		);
	}

	public class ChangeDomainParentDomainRequest : IStjSerializable
	{
		#region props
		public virtual NullableStruct<System.Guid> DomainGuid { get; set; }
		public virtual NullableStruct<System.Guid> NewParentDomainGuid { get; set; }
		#endregion

		#region ctor
		public ChangeDomainParentDomainRequest()
		{
		}
		#endregion

		#region New shared serializer (StjSerializable)
		public virtual string GetAlias() => "ChangeDomainParentDomainRequest";
		public virtual ReadOnlyDictionary<string, int> GetDefinition() => ChangeDomainParentDomainRequest_Def.Properties;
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
					// Matching is by exact, case-sensitive name, so "DomainGuid" would fall to the
					// default branch and be skipped.
					switch (propName)
					{
						case "domainGuid":
							DomainGuid = context.DeserializeScalarGuid(ref reader);
							break;
						case "newParentDomainGuid":
							NewParentDomainGuid = context.DeserializeScalarGuid(ref reader);
							break;
						default:
							reader.Skip();
							break;
					}
					// Resetting here keeps an error from the following Read from naming the
					// property that was already read.
					propName = null;
					reader.Read();
				}
			}
			catch (Exception ex)
			{
				context.RethrowException(ex, $"ChangeDomainParentDomainRequest", propName);
			}
		}
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();
			context.SerializeProperty(writer, "domainGuid", ChangeDomainParentDomainRequest_Def.DomainGuid_Index, DomainGuid, (System.Guid v) => StjScalarRW.Write(writer, context, v));
			// Written after domainGuid, so the output follows index order, not the order in which
			// the JSON was read.
			context.SerializeProperty(writer, "newParentDomainGuid", ChangeDomainParentDomainRequest_Def.NewParentDomainGuid_Index, NewParentDomainGuid, (System.Guid v) => StjScalarRW.Write(writer, context, v));
			writer.WriteEndObject();
		}
		#endregion
	}
}
