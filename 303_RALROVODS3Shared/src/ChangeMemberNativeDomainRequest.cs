/*
 * Moves a four-field request between JSON and objects: a member type enum, a member Guid, a new
 * native domain Guid and a flag. ChangeMemberNativeDomainRequest_Def numbers them 0 to 3 and maps
 * their JSON names to those numbers. Read fills only the properties that are present, matching
 * names exactly and skipping others, and Write emits all four in index order through the write
 * context. The enum goes through dedicated enum readers and writers rather than the scalar ones
 * used for Guid and bool.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
	public static class ChangeMemberNativeDomainRequest_Def
	{
		public const string Name = "ChangeMemberNativeDomainRequest";

		public const int MemberType_Index = 0;
		public const string MemberType_JsonName = "memberType";

		public const int MemberGuid_Index = 1;
		public const string MemberGuid_JsonName = "memberGuid";

		public const int NewNativeDomainGuid_Index = 2;
		public const string NewNativeDomainGuid_JsonName = "newNativeDomainGuid";

		public const int MakeDirectRelationWithOriginDomain_Index = 3;
		public const string MakeDirectRelationWithOriginDomain_JsonName = "makeDirectRelationWithOriginDomain";

		/// <summary>
		/// The dictionary does not itself keep or enforce that order, and a repeated JSON name
		/// would make the static field's initialization throw.
		/// </summary>
		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>
		(
			new System.Collections.Generic.Dictionary<string, int>
			{
				//order by index
				{ MemberType_JsonName, MemberType_Index },
				{ MemberGuid_JsonName, MemberGuid_Index },
				{ NewNativeDomainGuid_JsonName, NewNativeDomainGuid_Index },
				{ MakeDirectRelationWithOriginDomain_JsonName, MakeDirectRelationWithOriginDomain_Index },
			}
		);
	}

	public class ChangeMemberNativeDomainRequest : IStjSerializable
	{
		#region props
		/// <summary>
		/// Typed as the enum AmMemberType, which is why Read and Write use the Enum variants
		/// instead of the plain scalar calls.
		/// </summary>
		public virtual NullableStruct<AmMemberType> MemberType { get; set; }
		public virtual NullableStruct<System.Guid> MemberGuid { get; set; }
		public virtual NullableStruct<System.Guid> NewNativeDomainGuid { get; set; }
		public virtual NullableStruct<bool> MakeDirectRelationWithOriginDomain { get; set; }
		#endregion

		#region ctor
		public ChangeMemberNativeDomainRequest()
		{
		}
		#endregion

		#region New shared serializer (StjSerializable)
		public virtual string GetAlias() => "ChangeMemberNativeDomainRequest";
		public virtual ReadOnlyDictionary<string, int> GetDefinition() => ChangeMemberNativeDomainRequest_Def.Properties;
		/// <summary>
		/// Fields missing from the JSON keep whatever they held before, so reading into a reused
		/// instance can mix old and new values. For example, {"memberGuid":...} alone leaves
		/// MemberType, NewNativeDomainGuid and the flag as they were.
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
						case "memberType":
							MemberType = context.DeserializeScalarEnum<AmMemberType>(ref reader);
							break;
						case "memberGuid":
							MemberGuid = context.DeserializeScalarGuid(ref reader);
							break;
						case "newNativeDomainGuid":
							NewNativeDomainGuid = context.DeserializeScalarGuid(ref reader);
							break;
						case "makeDirectRelationWithOriginDomain":
							MakeDirectRelationWithOriginDomain = context.DeserializeScalarBool(ref reader);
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
				// Exceptions from the enum, Guid or bool readers arrive here with the name of the
				// property being read, such as memberType.
				context.RethrowException(ex, $"ChangeMemberNativeDomainRequest", propName);
			}
		}
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();
			// The member type goes through StjScalarRW.WriteEnum, the counterpart of
			// DeserializeScalarEnum in Read.
			context.SerializeProperty(writer, "memberType", ChangeMemberNativeDomainRequest_Def.MemberType_Index, MemberType, (AmMemberType v) => StjScalarRW.WriteEnum(writer, context, v));
			context.SerializeProperty(writer, "memberGuid", ChangeMemberNativeDomainRequest_Def.MemberGuid_Index, MemberGuid, (System.Guid v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, "newNativeDomainGuid", ChangeMemberNativeDomainRequest_Def.NewNativeDomainGuid_Index, NewNativeDomainGuid, (System.Guid v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, "makeDirectRelationWithOriginDomain", ChangeMemberNativeDomainRequest_Def.MakeDirectRelationWithOriginDomain_Index, MakeDirectRelationWithOriginDomain, (bool v) => StjScalarRW.Write(writer, context, v));
			writer.WriteEndObject();
		}
		#endregion
	}
}
