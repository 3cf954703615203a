/*
 * Represents one validation failure on a named item and renders it as text or JSON.
 * MessageOrProblem supplies a fixed English sentence for each ValidationProblem when Message is
 * null, and ToResponseMessage builds on it. ToLogMessage and the static ToLog build diagnostic
 * text that also includes the limits. Read and Write map the five fields to camelCase JSON
 * properties through the IStjSerializable contract, and Write leaves out blank optional strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.Json;
using RALROVO.Core.Collections;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.Service.Shared.Rest.V3
{
	public class ModelItemValidationProblem : IStjSerializable
	{
		public string Item;
		public ValidationProblem Problem;
		public string Message;
		public string LoLimit;
		public string HiLimit;

		/// <summary>
		/// Only Item, Problem and Message feed the hash, and a null string contributes 1. The
		/// fields are mutable, so changing one after the object is placed in a hashed collection
		/// changes its hash.
		/// </summary>
		public override int GetHashCode()
		{
			// ReSharper disable NonReadonlyMemberInGetHashCode
			return HashUtils.CombineHashCodes((Item?.GetHashCode() ?? 1), Problem.GetHashCode(), (Message?.GetHashCode() ?? 1));
			// ReSharper restore NonReadonlyMemberInGetHashCode
		}

		public string MessageOrProblem()
		{
			if (Message == null)
			{
				switch (Problem)
				{
					case ValidationProblem.Missing:
						return "Must not be missing.";
					case ValidationProblem.Empty:
						return "Must not be empty.";
					case ValidationProblem.TooShort:
						return "It is too short.";
					case ValidationProblem.TooLong:
						return "It is too long.";
					case ValidationProblem.TooLow:
						return "It is too low.";
					case ValidationProblem.TooHigh:
						return "It is too high.";
					case ValidationProblem.UnallowedChars:
						return "Must not contains unallowed characters.";
					case ValidationProblem.UnknownEnum:
						return "Unknown enum value.";
					case ValidationProblem.BadFormat:
						return "Bad format.";
				}
			}
			// Reached when Message is set, or when Problem matches no case above, in which case
			// the result is null.
			return Message;
		}

		public string ToResponseMessage()
		{
			var problem = MessageOrProblem();
			// Example: Item "name", Problem TooLong and a null Message give "Item 'name' - It is
			// too long."
			return "Item '" + Item + "' - " + problem;
		}

		public override string ToString()
		{
			return ToLogMessage();
		}

		public string ToLogMessage()
		{
			var sb = new StringBuilder();
			sb.Append("Item '");
			sb.Append(Item);
			sb.Append("' - ");
			// Appends the enum member name, such as TooLow, rather than the sentence from
			// MessageOrProblem.
			sb.Append(Problem);
			if (!string.IsNullOrEmpty(Message) || 
				 !string.IsNullOrEmpty(LoLimit) ||
				 !string.IsNullOrEmpty(HiLimit))
			{
				sb.Append(" (");
				if (!string.IsNullOrEmpty(Message))
				{
					sb.Append("Message: '");
					sb.Append(Message);
					sb.Append("', ");
				}
				if (!string.IsNullOrEmpty(LoLimit))
				{
					sb.Append("LoLimit: ");
					sb.Append(LoLimit);
					sb.Append(", ");
				}
				if (!string.IsNullOrEmpty(HiLimit))
				{
					sb.Append("HiLimit: ");
					sb.Append(HiLimit);
					sb.Append(", ");
				}
				// Every part ends with ", ", and the outer check ensures at least one part exists,
				// so dropping two characters removes the last separator. Example: only LoLimit "1"
				// gives "Item 'x' - TooLow (LoLimit: 1)."
				sb.Length -= 2;
				sb.Append(")");
			}
			sb.Append(".");
			return sb.ToString();
		}

		public static string ToLog(IEnumerable<ModelItemValidationProblem> problems)
		{
			if (problems == null)
			{
				return string.Empty;
			}
			var sb = new StringBuilder();
			var isFirst = true;
			foreach (var problem in problems)
			{
				if (isFirst)
				{
					// A line break is written once, before the first problem, so the list starts
					// on its own line. A null or empty sequence yields an empty string.
					sb.AppendLine();
					isFirst = false;
				}
				sb.AppendLine(problem.ToLogMessage());
			}
			var result = sb.ToString();
			if (!string.IsNullOrEmpty(result))
			{
				return result;
			}
			return string.Empty;
		}

		#region Implementation of IStjSerializable

		public string GetAlias()
		{
			return null;
		}

		public ReadOnlyDictionary<string, int> GetDefinition()
		{
			return null;
		}

		/// <summary>
		/// The reader must be on the object's StartObject, and the method stops on its EndObject.
		/// An unknown property is passed over with one Read, so the loop expects every value to be
		/// a single token.
		/// </summary>
		public void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			if (reader.TokenType != JsonTokenType.StartObject)
			{
				throw new System.Text.Json.JsonException("Expected object 'ModelValidationItemError'.");
			}

			reader.Read();

			while (reader.TokenType == JsonTokenType.PropertyName)
			{
				string propertyName = reader.GetString();
				reader.Read();

				switch (propertyName)
				{
					case "item":
						Item = reader.TokenType != JsonTokenType.Null ?
							reader.GetString() : null;
						break;
					case "problem":
						// Enum.Parse expects a member name such as the one Write emits; a JSON
						// null or an unknown name throws.
						Problem = (ValidationProblem)Enum.Parse(typeof(ValidationProblem), reader.GetString());
						break;
					case "message":
						Message = reader.TokenType != JsonTokenType.Null ?
							reader.GetString() : null;
						break;
					case "loLimit":
						LoLimit = reader.TokenType != JsonTokenType.Null ?
							reader.GetString() : null;
						break;
					case "hiLimit":
						HiLimit = reader.TokenType != JsonTokenType.Null ?
							reader.GetString() : null;
						break;
				}

				reader.Read();
			}
		}

		public void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();
			
			//item
			writer.WriteString("item", Item);

			//problem
			writer.WriteString("problem", Problem.ToString());

			//message
			if (!string.IsNullOrWhiteSpace(Message))
			{
				writer.WriteString("message", Message);
			}

			//loLimit
			if (!string.IsNullOrWhiteSpace(LoLimit))
			{
				writer.WriteString("loLimit", LoLimit);
			}

			//hiLimit
			if (!string.IsNullOrWhiteSpace(HiLimit))
			{
				writer.WriteString("hiLimit", HiLimit);
			}

			writer.WriteEndObject();
		}

		#endregion Implementation of IStjSerializable
	}
}
