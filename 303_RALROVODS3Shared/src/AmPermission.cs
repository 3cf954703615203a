/*
 * Describes one permission by Guid, name and AmPermissionSection value and converts it to and from
 * JSON. Read accepts the three members in any order and skips others, and Write emits them in
 * index order 0, 1, 2 using the names from AmPermission_Def.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{

	public static class AmPermission_Def
	{
		public const string Name = "AmPermission";

		public const int PermissionGuid_Index = 0;
		public const string PermissionGuid_JsonName = "permissionGuid";

		public const int PermissionName_Index = 1;
		public const string PermissionName_JsonName = "permissionName";

		public const int PermissionSection_Index = 2;
		public const string PermissionSection_JsonName = "permissionSection";

		/// <summary>
		/// Maps each JSON name to its index; GetDefinition hands this single read-only instance to
		/// every caller, so it cannot be altered through that reference.
		/// </summary>
		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>()
	   {
			{ PermissionGuid_JsonName, PermissionGuid_Index},
			{ PermissionName_JsonName, PermissionName_Index},
			{ PermissionSection_JsonName, PermissionSection_Index},
	   });


	}
	public class AmPermission : IStjSerializable
	{

		/// <summary>
		/// The three properties use three different read paths: a Guid reader, a nullable string
		/// reader and the generic enum reader for PermissionSection.
		/// </summary>
		public virtual NullableStruct<Guid> PermissionGuid { get; set; }


		public virtual NullableStruct<string> PermissionName { get; set; }


		public virtual NullableStruct<AmPermissionSection> PermissionSection { get; set; }


		public AmPermission()
		{

		}

		#region Member functions

		public virtual string GetAlias() => nameof(AmPermission);

		public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmPermission_Def.Properties;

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
					// The switch compares names as case-sensitive ordinal strings, so
					// "PermissionGuid" with a capital P falls to default and is skipped rather
					// than read.
					switch (currentPropertyName)
					{
						case AmPermission_Def.PermissionGuid_JsonName:
							PermissionGuid = context.DeserializeScalarGuid(ref reader);
							break;
						case AmPermission_Def.PermissionName_JsonName:
							PermissionName = context.DeserializeScalarStringNullable(ref reader);
							break;
						case AmPermission_Def.PermissionSection_JsonName:
							PermissionSection = context.DeserializeScalarEnum<AmPermissionSection>(ref reader);
							break;
						default:
							reader.Skip();
							break;
					}

					currentPropertyName = null;
					// Reading past the value here, after the switch, is why each case must leave
					// the reader on its value's final token.
					reader.Read();
				}
			}
			catch (System.Exception ex)
			{
				context.RethrowException(ex, "AmPermission", currentPropertyName);
			}

			#endregion
		}

		public virtual void Write(System.Text.Json.Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();
			context.SerializeProperty(writer, AmPermission_Def.PermissionGuid_JsonName, AmPermission_Def.PermissionGuid_Index, this.PermissionGuid,
				(v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, AmPermission_Def.PermissionName_JsonName, AmPermission_Def.PermissionName_Index, this.PermissionName,
				(v) => StjScalarRW.Write(writer, context, v));
			// The enum goes through WriteEnum rather than Write, matching the
			// DeserializeScalarEnum call used to read it.
			context.SerializeProperty(writer, AmPermission_Def.PermissionSection_JsonName, AmPermission_Def.PermissionSection_Index, this.PermissionSection,
				(v) => StjScalarRW.WriteEnum(writer, context, v));
			writer.WriteEndObject();
		}


		#endregion
	}
}
