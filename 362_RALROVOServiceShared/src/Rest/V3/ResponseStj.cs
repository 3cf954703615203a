/*
 * Adds System.Text.Json reading and writing to ResponseV3 for three data shapes: a single object,
 * a sequence and a string-keyed dictionary, plus a data type with no content. Each Write emits
 * result, data, segmentation and dataSpecification in that order, skips any that are null, and
 * leaves the value output to StjWriteContext. Only the single-object variant reads. It creates
 * each non-null part with new and lets the part read itself from the same reader.
 */
using System;
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.ExceptionServices;
using System.Text.Json;

namespace RALROVO.Service.Shared.Rest.V3
{
	/// <summary>
	/// The new() constraint lets Read create the data object before asking it to read itself.
	/// </summary>
	public class ResponseV3Stj<T> : ResponseV3<T>, IStjSerializable where T: IStjSerializable, new()
	{
		public ResponseV3Stj()
		{
		}

		public ResponseV3Stj(ResultV3 result)
			: base(result)
		{
		}

		public ResponseV3Stj(ResultV3 result, T data)
			: base(result, data)
		{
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
		/// The reader must be on StartObject, and the loop ends on the closing EndObject. A
		/// property missing from the JSON keeps its current value, so a response without "result"
		/// keeps the Ok result set by the base parameterless constructor.
		/// </summary>
		public void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			if (reader.TokenType != JsonTokenType.StartObject)
			{
				throw new JsonException("Expected object 'RequestV3'.");
			}

			reader.Read();

			while (reader.TokenType == JsonTokenType.PropertyName)
			{
				var propertyName = reader.GetString();
				reader.Read();

				switch (propertyName)
				{
					case "result":
						if (reader.TokenType != JsonTokenType.Null)
						{
							Result = new ResultV3();
							// A nested Read leaves the reader on the nested EndObject, and the
							// Read at the end of the loop then moves on to the next property name.
							Result.Read(ref reader, context);
						}
						else
						{
							Result = null;
						}
						break;

					case "data":
						if (reader.TokenType != JsonTokenType.Null)
						{
							// A JSON null gives Data its default value. Otherwise a fresh T reads
							// its own content.
							Data = new T();
							var data = Data;
							data.Read(ref reader, context);
						}
						else
						{
							Data = default;
						}
						break;

					case "segmentation":
						if (reader.TokenType != JsonTokenType.Null)
						{
							Segmentation = new RequestResponseSegmentation();
							Segmentation.Read(ref reader, context);
						}
						else
						{
							Segmentation = null;
						}
						break;

					case "dataSpecification":
						if (reader.TokenType != JsonTokenType.Null)
						{
							DataSpecification = new ResponseDataSpecification();
							DataSpecification.Read(ref reader, context);
						}
						else
						{
							DataSpecification = null;

						}
						break;
				}

				reader.Read();
			}
		}

		public void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();

			//result
			if (Result != null)
			{
				// The property name is written here, so the context writes only the value.
				writer.WritePropertyName("result");
				context.WriteObject(writer, "result", Result);
			}

			//data
			if (Data != null)
			{
				writer.WritePropertyName("data");
				// The data passes an empty string as the name argument, while the other parts pass
				// their own property names.
				context.WriteObject(writer, string.Empty, Data);
			}

			//segmentation
			if (Segmentation != null)
			{
				writer.WritePropertyName("segmentation");
				context.WriteObject(writer, "segmentation", Segmentation);
			}

			//dataSpecification
			if (DataSpecification != null)
			{
				writer.WritePropertyName("dataSpecification");
				context.WriteObject(writer, "dataSpecification", DataSpecification);
			}

			writer.WriteEndObject();
		}

		#endregion Implementation of IStjSerializable
	}

	/// <summary>
	/// Response whose data is a sequence of serializable items, handed to WriteCollectionOfObjects
	/// when written.
	/// </summary>
	public class ResponseV3CollectionStj<T> : ResponseV3<IEnumerable<T>>, IStjSerializable where T : IStjSerializable, new()
	{
		public ResponseV3CollectionStj()
		{
		}

		public ResponseV3CollectionStj(ResultV3 result)
			: base(result)
		{
		}

		public ResponseV3CollectionStj(ResultV3 result, IEnumerable<T> data)
			: base(result, data)
		{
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

		public void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			throw new NotImplementedException();
		}

		public void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();

			//result
			if (Result != null)
			{
				writer.WritePropertyName("result");
				context.WriteObject(writer, "result", Result);
			}

			//data
			if (Data != null)
			{
				writer.WritePropertyName("data");
				context.WriteCollectionOfObjects(writer, string.Empty, Data);
			}

			//segmentation
			if (Segmentation != null)
			{
				writer.WritePropertyName("segmentation");
				context.WriteObject(writer, "segmentation", Segmentation);
			}

			//dataSpecification
			if (DataSpecification != null)
			{
				writer.WritePropertyName("dataSpecification");
				context.WriteObject(writer, "dataSpecification", DataSpecification);
			}

			writer.WriteEndObject();
		}

		#endregion Implementation of IStjSerializable
	}



	/// <summary>
	/// Response whose data is a string-keyed dictionary of serializable items, handed to
	/// WriteDictionaryOfObjects when written.
	/// </summary>
	public class ResponseV3DictionaryStj<T> : ResponseV3<Dictionary<string, T>>, IStjSerializable where T : IStjSerializable, new()
	{
		public ResponseV3DictionaryStj()
		{
		}

		public ResponseV3DictionaryStj(ResultV3 result)
			: base(result)
		{
		}

		public ResponseV3DictionaryStj(ResultV3 result, Dictionary<string, T> data)
			: base(result, data)
		{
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

		public void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			throw new NotImplementedException();
		}

		public void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();

			//result
			if (Result != null)
			{
				writer.WritePropertyName("result");
				context.WriteObject(writer, "result", Result);
			}

			//data
			if (Data != null)
			{
				writer.WritePropertyName("data");
				context.WriteDictionaryOfObjects(writer, string.Empty, Data);
			}

			//segmentation
			if (Segmentation != null)
			{
				writer.WritePropertyName("segmentation");
				context.WriteObject(writer, "segmentation", Segmentation);
			}

			//dataSpecification
			if (DataSpecification != null)
			{
				writer.WritePropertyName("dataSpecification");
				context.WriteObject(writer, "dataSpecification", DataSpecification);
			}

			writer.WriteEndObject();
		}

		#endregion Implementation of IStjSerializable
	}

	/// <summary>
	/// Data type with empty Read and Write bodies, so it neither advances the reader nor writes
	/// anything itself.
	/// </summary>
	public class EmptyResponseV3StjData: IStjSerializable
	{
		#region Implementation of IStjSerializable

		public string GetAlias()
		{
			return null;
		}

		public System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition()
		{
			return null;
		}

		public void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
		}

		public void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
		}

		#endregion Implementation of IStjSerializable
	}
}
