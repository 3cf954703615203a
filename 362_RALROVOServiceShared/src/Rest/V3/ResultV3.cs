/*
 * Status record of a V3 response: a numeric code with optional text, sub-code and message, plus
 * validation problems and nested results that form a tree. Constructors taking V3BaseResultCode
 * set CodeTxt to the enum name and Code to its numeric value. Read and Write map the properties to
 * camelCase JSON. Nested lists go through StjReadContext and StjWriteContext, so inner results are
 * handled recursively.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Collections.Generic;
using System.Text.Json;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.Service.Shared.Rest.V3
{
	public sealed class ResultV3 : IStjSerializable
	{
		public int Code { get; set; }

		public string CodeTxt { get; set; }

		public int? SubCode { get; set; }

		public string Message { get; set; }

		public ModelItemValidationProblem[] ValidationProblems { get; set; }

		public List<ResultV3> InnerResults { get; set; }

		public string InnerResultContext { get; set; }

		public string ResultSource { get; set; }

		public ResultV3()
		{
		}

		public ResultV3(int code, int? subCode, string message)
		{
			Code = code;
			SubCode = subCode;
			Message = message;
		}

		public ResultV3(string codeTxt, int code, int? subCode, string message)
		{
			CodeTxt = codeTxt;
			Code = code;
			SubCode = subCode;
			Message = message;
		}

		public ResultV3(int code, string message)
			: this(code, null, message)
		{
		}

		public ResultV3(string codeTxt, int code, string message)
			: this(codeTxt, code, null, message)
		{
		}

		/// <summary>
		/// The message is an empty string rather than null, and Write then leaves it out.
		/// </summary>
		public ResultV3(V3BaseResultCode code)
			: this(code.ToString(), (int)code, null, String.Empty)
		{
		}

		public ResultV3(V3BaseResultCode code, string desc)
			: this(code.ToString(), (int)code, null, desc)
		{
		}

		public ResultV3(V3BaseResultCode code, int subCode, string desc)
			: this(code.ToString(), (int)code, subCode, desc)
		{
		}

		public override string ToString()
		{
			// Example: Code 5, CodeTxt "X", a null SubCode and Message "m" give "5[X]()m", because
			// a null SubCode formats as empty.
			return string.Format("{0}{1}({2}){3}", Code,
				CodeTxt == null ? "" : string.Format("[{0}]", CodeTxt), SubCode, Message);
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
		/// Uses the same loop as the other readers: start on StartObject, end on EndObject, skip
		/// unknown single-token values, and keep the current value of any property that is absent.
		/// </summary>
		public void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			if (reader.TokenType != JsonTokenType.StartObject)
			{
				throw new System.Text.Json.JsonException("Expected object 'ResultV3'.");
			}

			reader.Read();

			while (reader.TokenType == JsonTokenType.PropertyName)
			{
				var propertyName = reader.GetString();
				reader.Read();

				switch (propertyName)
				{
					case "code":
						// GetInt32 throws when the token is not a number, JSON null included.
						Code = reader.GetInt32();
						break;
					case "codeTxt":
						CodeTxt = reader.GetString();
						break;
					case "subCode":
						SubCode = reader.TokenType != JsonTokenType.Null
							? reader.GetInt32()
							: (int?)null;
						break;
					case "message":
						Message = reader.TokenType != JsonTokenType.Null
							? reader.GetString()
							: null;
						break;
					case "resultSource":
						ResultSource = reader.TokenType != JsonTokenType.Null
							? reader.GetString()
							: null;
						break;
					case "validationProblems":
						if (reader.TokenType != JsonTokenType.Null)
						{
							var problems = context.DeserializeListOfObjects<ModelItemValidationProblem>(ref reader);
							// The context returns a wrapper that may hold null, and a null value
							// leaves ValidationProblems null. Otherwise the list is copied to an
							// array.
							ValidationProblems = problems.HasNotNullValue ? problems.Value.ToArray() : null;
						}
						else
						{
							ValidationProblems = null;
						}
						break;
					case "innerResults":
						if (reader.TokenType != JsonTokenType.Null)
						{
							// Each inner result is read by this same method, so nesting can go to
							// any depth.
							var innerResults = context.DeserializeListOfObjects<ResultV3>(ref reader);
							InnerResults = innerResults.HasNotNullValue ? innerResults.Value : null;
						}
						else
						{
							InnerResults = null;
						}
						break;
					case "innerResultContext":
						if (reader.TokenType == JsonTokenType.Null)
								InnerResultContext = null;
							else 
								InnerResultContext = reader.GetString();
						break;
				}

				reader.Read();
			}
		}

		public void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();

			//code
			writer.WriteNumber("code", Code);

			//codeTxt
			if (!string.IsNullOrWhiteSpace(CodeTxt))
			{
				writer.WriteString("codeTxt", CodeTxt);
			}
			
			//subCode
			if (SubCode.HasValue)
			{
				writer.WriteNumber("subCode", SubCode.Value);
			}

			//message
			if (!string.IsNullOrWhiteSpace(Message))
			{
				writer.WriteString("message", Message);
			}

			// Calls from Administration to the Manager contains the information about the API component which is acked.
			if (!string.IsNullOrWhiteSpace(ResultSource))
			{
				writer.WriteString("resultSource", ResultSource);
			}

			//validationProblems
			if (ValidationProblems != null && ValidationProblems.Length > 0)
			{
				writer.WritePropertyName("validationProblems");
				context.WriteCollectionOfObjects(writer, "validationProblems", ValidationProblems);
			}

			//innerResults
			if (InnerResults != null && InnerResults.Count > 0)
			{
				writer.WritePropertyName("innerResults");
				context.WriteCollectionOfObjects(writer, "innerResults", InnerResults);
			}

			//innerResultContext
			if (!string.IsNullOrWhiteSpace(InnerResultContext))
			{
				writer.WriteString("innerResultContext", InnerResultContext);
			}

			writer.WriteEndObject();
		}

		#endregion Implementation of IStjSerializable
	}
}
