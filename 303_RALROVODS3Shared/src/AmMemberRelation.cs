/*
 * Holds one relation between a parent and a child, each side given by a type, a Guid and a native
 * domain Guid, and converts it to and from JSON with System.Text.Json. Read walks an object token
 * by token and fills the matching properties, and Write emits the six properties in index order
 * through the write context. Both depend on the JSON names, indexes and property map kept in
 * AmMemberRelation_Def, so a renamed or added property must change there and in both Read and
 * Write.
 */
using System;
using System.Collections.ObjectModel;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
	public class AmMemberRelation : IStjSerializable
	{

		/// <summary>
		/// The parent side uses AmExtendedMemberType while the child side uses AmMemberType, so the
		/// two type properties are read and written with different enum types.
		/// </summary>
		public virtual NullableStruct<AmExtendedMemberType> ParentType { get; set; }

		public virtual NullableStruct<Guid> ParentGuid { get; set; }

		public virtual NullableStruct<Guid> ParentNativeDomainGuid { get; set; }

		public virtual NullableStruct<AmMemberType> ChildType { get; set; }

		public virtual NullableStruct<Guid> ChildGuid { get; set; }

		public virtual NullableStruct<Guid> ChildNativeDomainGuid { get; set; }


		public AmMemberRelation()
		{

		}

		#region Member functions

		public virtual string GetAlias() => nameof(AmMemberRelation);

		/// <summary>
		/// Returns the shared static map from AmMemberRelation_Def, which is the same read-only
		/// instance for every object rather than a per-object copy.
		/// </summary>
		public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmMemberRelation_Def.Properties;

		public virtual void Read(ref System.Text.Json.Utf8JsonReader reader, StjReadContext context)
		{
			string currentPropertyName = null;
			#region Code

			try
			{
				// The reader must already sit on the object's StartObject token; any other token
				// raises a JsonException that the catch below hands to the context with a null
				// property name.
				if (reader.TokenType != System.Text.Json.JsonTokenType.StartObject)
					throw new System.Text.Json.JsonException($"Expected {nameof(System.Text.Json.JsonTokenType.StartObject)} token but found {reader.TokenType}.");

				reader.Read();
				while (reader.TokenType == System.Text.Json.JsonTokenType.PropertyName)
				{
					currentPropertyName = reader.GetString();
					reader.Read();
					switch (currentPropertyName)
					{
						case AmMemberRelation_Def.ParentType_JsonName:
							ParentType = context.DeserializeScalarEnum<AmExtendedMemberType>(ref reader);
							break;
						case AmMemberRelation_Def.ParentGuid_JsonName:
							ParentGuid = context.DeserializeScalarGuid(ref reader);
							break;
						case AmMemberRelation_Def.ParentNativeDomainGuid_JsonName:
							ParentNativeDomainGuid = context.DeserializeScalarGuid(ref reader);
							break;
						case AmMemberRelation_Def.ChildType_JsonName:
							ChildType = context.DeserializeScalarEnum<AmMemberType>(ref reader);
							break;
						case AmMemberRelation_Def.ChildGuid_JsonName:
							ChildGuid = context.DeserializeScalarGuid(ref reader);
							break;
						case AmMemberRelation_Def.ChildNativeDomainGuid_JsonName:
							ChildNativeDomainGuid = context.DeserializeScalarGuid(ref reader);
							break;
						default:
							reader.Skip();
							break;
					}

					// Clearing the name before advancing means an error raised by the next Read,
					// or by a bad property name token, is reported without blaming the property
					// just finished.
					currentPropertyName = null;
					reader.Read();
				}
			}
			catch (System.Exception ex)
			{
				context.RethrowException(ex, "AmMemberRelation", currentPropertyName);
			}

			#endregion
		}

		public virtual void Write(System.Text.Json.Utf8JsonWriter writer, StjWriteContext context)
		{
			// Writes the six members in index order, ParentType through ChildNativeDomainGuid;
			// whether an unset value is emitted is left to SerializeProperty.
			writer.WriteStartObject();
			context.SerializeProperty(writer, AmMemberRelation_Def.ParentType_JsonName, AmMemberRelation_Def.ParentType_Index, this.ParentType,
				(v) => StjScalarRW.WriteEnum(writer, context, v));
			context.SerializeProperty(writer, AmMemberRelation_Def.ParentGuid_JsonName, AmMemberRelation_Def.ParentGuid_Index, this.ParentGuid,
				(v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, AmMemberRelation_Def.ParentNativeDomainGuid_JsonName, AmMemberRelation_Def.ParentNativeDomainGuid_Index, this.ParentNativeDomainGuid,
				(v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, AmMemberRelation_Def.ChildType_JsonName, AmMemberRelation_Def.ChildType_Index, this.ChildType,
				(v) => StjScalarRW.WriteEnum(writer, context, v));
			context.SerializeProperty(writer, AmMemberRelation_Def.ChildGuid_JsonName, AmMemberRelation_Def.ChildGuid_Index, this.ChildGuid,
				(v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, AmMemberRelation_Def.ChildNativeDomainGuid_JsonName, AmMemberRelation_Def.ChildNativeDomainGuid_Index, this.ChildNativeDomainGuid,
				(v) => StjScalarRW.Write(writer, context, v));
			writer.WriteEndObject();
		}


		#endregion
	}
}
