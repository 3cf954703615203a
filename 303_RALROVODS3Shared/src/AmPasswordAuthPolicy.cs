/*
 * Describes a password policy as five integer settings and one Requirements enum, and converts it
 * to and from JSON. AmPasswordAuthPolicy_Def fixes each property's JSON name and index and the map
 * GetDefinition returns; Read dispatches on those names and Write emits the properties in the same
 * index order, 0 through 5. Adding a setting means a new name and index constant, a map entry, a
 * property, a Read case and a Write call, all kept in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{

	public static class AmPasswordAuthPolicy_Def
	{
		public const string Name = "AmPasswordAuthPolicy";

		public const int MinLength_Index = 0;
		public const string MinLength_JsonName = "minLength";

		public const int Repetition_Index = 1;
		public const string Repetition_JsonName = "repetition";

		public const int ValidityDayCount_Index = 2;
		public const string ValidityDayCount_JsonName = "validityDayCount";

		public const int Requirements_Index = 3;
		public const string Requirements_JsonName = "requirements";

		public const int MaxNumberOfInvalidLogins_Index = 4;
		public const string MaxNumberOfInvalidLogins_JsonName = "maxNumberOfInvalidLogins";

		public const int UnusedTokenLifetimeMinutes_Index = 5;
		public const string UnusedTokenLifetimeMinutes_JsonName = "unusedTokenLifetimeMinutes";

		/// <summary>
		/// The indexes run 0 to 5 without gaps and match the order in which Write passes them, so a
		/// new entry would take the next index, 6, to keep that sequence.
		/// </summary>
		public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>()
	   {
			{ MinLength_JsonName, MinLength_Index},
			{ Repetition_JsonName, Repetition_Index},
			{ ValidityDayCount_JsonName, ValidityDayCount_Index},
			{ Requirements_JsonName, Requirements_Index},
			{ MaxNumberOfInvalidLogins_JsonName, MaxNumberOfInvalidLogins_Index},
			{ UnusedTokenLifetimeMinutes_JsonName, UnusedTokenLifetimeMinutes_Index},
	   });


	}
	public class AmPasswordAuthPolicy : IStjSerializable
	{

		/// <summary>
		/// None of the integer settings is range-checked here: a negative or zero value read from
		/// JSON is stored as given.
		/// </summary>
		public virtual NullableStruct<int> MinLength { get; set; }


		public virtual NullableStruct<int> Repetition { get; set; }


		public virtual NullableStruct<int> ValidityDayCount { get; set; }


		/// <summary>
		/// Requirements is an enum read and written through the enum helpers, unlike the five int
		/// settings around it.
		/// </summary>
		public virtual NullableStruct<AmPasswordAuthPolicyRequirements> Requirements { get; set; }


		public virtual NullableStruct<int> MaxNumberOfInvalidLogins { get; set; }


		public virtual NullableStruct<int> UnusedTokenLifetimeMinutes { get; set; }


		public AmPasswordAuthPolicy()
		{

		}

		#region Member functions

		public virtual string GetAlias() => nameof(AmPasswordAuthPolicy);

		public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmPasswordAuthPolicy_Def.Properties;

		public virtual void Read(ref System.Text.Json.Utf8JsonReader reader, StjReadContext context)
		{
			string currentPropertyName = null;
			#region Code

			try
			{
				// This needs the reader on StartObject; an array or scalar in its place fails
				// before any property is touched, so every property keeps its prior value.
				if (reader.TokenType != System.Text.Json.JsonTokenType.StartObject)
					throw new System.Text.Json.JsonException($"Expected {nameof(System.Text.Json.JsonTokenType.StartObject)} token but found {reader.TokenType}.");

				reader.Read();
				while (reader.TokenType == System.Text.Json.JsonTokenType.PropertyName)
				{
					currentPropertyName = reader.GetString();
					reader.Read();
					// Example: for {"minLength":8,"foo":[1,2],"repetition":3} MinLength becomes 8,
					// Skip passes the whole foo array, Repetition becomes 3, and the loop stops on
					// EndObject with the other four settings left as they were.
					switch (currentPropertyName)
					{
						case AmPasswordAuthPolicy_Def.MinLength_JsonName:
							// A repeated minLength member is simply assigned again, so the last
							// occurrence in the JSON wins.
							MinLength = context.DeserializeScalarInt32(ref reader);
							break;
						case AmPasswordAuthPolicy_Def.Repetition_JsonName:
							Repetition = context.DeserializeScalarInt32(ref reader);
							break;
						case AmPasswordAuthPolicy_Def.ValidityDayCount_JsonName:
							ValidityDayCount = context.DeserializeScalarInt32(ref reader);
							break;
						case AmPasswordAuthPolicy_Def.Requirements_JsonName:
							Requirements = context.DeserializeScalarEnum<AmPasswordAuthPolicyRequirements>(ref reader);
							break;
						case AmPasswordAuthPolicy_Def.MaxNumberOfInvalidLogins_JsonName:
							MaxNumberOfInvalidLogins = context.DeserializeScalarInt32(ref reader);
							break;
						case AmPasswordAuthPolicy_Def.UnusedTokenLifetimeMinutes_JsonName:
							UnusedTokenLifetimeMinutes = context.DeserializeScalarInt32(ref reader);
							break;
						default:
							reader.Skip();
							break;
					}

					currentPropertyName = null;
					// Moves off the value's last token to the next property name or to EndObject;
					// the loop then ends on any non-name token and leaves the reader on it.
					reader.Read();
				}
			}
			catch (System.Exception ex)
			{
				context.RethrowException(ex, "AmPasswordAuthPolicy", currentPropertyName);
			}

			#endregion
		}

		public virtual void Write(System.Text.Json.Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();
			context.SerializeProperty(writer, AmPasswordAuthPolicy_Def.MinLength_JsonName, AmPasswordAuthPolicy_Def.MinLength_Index, this.MinLength,
				(v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, AmPasswordAuthPolicy_Def.Repetition_JsonName, AmPasswordAuthPolicy_Def.Repetition_Index, this.Repetition,
				(v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, AmPasswordAuthPolicy_Def.ValidityDayCount_JsonName, AmPasswordAuthPolicy_Def.ValidityDayCount_Index, this.ValidityDayCount,
				(v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, AmPasswordAuthPolicy_Def.Requirements_JsonName, AmPasswordAuthPolicy_Def.Requirements_Index, this.Requirements,
				(v) => StjScalarRW.WriteEnum(writer, context, v));
			context.SerializeProperty(writer, AmPasswordAuthPolicy_Def.MaxNumberOfInvalidLogins_JsonName, AmPasswordAuthPolicy_Def.MaxNumberOfInvalidLogins_Index, this.MaxNumberOfInvalidLogins,
				(v) => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty(writer, AmPasswordAuthPolicy_Def.UnusedTokenLifetimeMinutes_JsonName, AmPasswordAuthPolicy_Def.UnusedTokenLifetimeMinutes_Index, this.UnusedTokenLifetimeMinutes,
				(v) => StjScalarRW.Write(writer, context, v));
			writer.WriteEndObject();
		}


		#endregion
	}
}
