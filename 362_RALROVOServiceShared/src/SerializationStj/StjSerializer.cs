/*
 * Builds the shared JsonSerializerOptions and provides entry points that serialize
 * IStjSerializable objects or collections to a Utf8JsonWriter, a stream or a file. Single objects
 * go through a new StjWriteContext carrying the options and cancellation token, and collections go
 * through StjConverter_Collection. A small holder class pairs a name and a flag with a writer
 * delegate.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Core.Persistence.Json.Stj;

namespace RALROVO.Service.Shared.SerializationStj
	{
	public static class StjSerializer
		{
		/// <summary>
		/// Both are built once in the static constructor from the same settings and differ only in
		/// indentation.
		/// </summary>
		public readonly static JsonSerializerOptions DefaultJsonSerializerOptions;
		public readonly static JsonSerializerOptions DefaultJsonSerializerOptionsWithIndent;

		static StjSerializer()
			{
			DefaultJsonSerializerOptions = CreateJsonOptions(Array.Empty<JsonConverter>());
			DefaultJsonSerializerOptionsWithIndent = CreateJsonOptions(Array.Empty<JsonConverter>());
			// This is set before either object reaches a serializer, because JsonSerializerOptions
			// becomes read-only after first use.
			DefaultJsonSerializerOptionsWithIndent.WriteIndented = true;
			}

		public static JsonSerializerOptions CreateJsonOptions(params JsonConverter[] converters)
			{
			var options = new JsonSerializerOptions();
			// A null converters array is accepted and adds none; converters passed in are added
			// after ModifySettings has run.
			SystemTextJsonHelper.ModifySettings(options);
			options.IgnoreNullValues = true;
			if (converters != null)
				{
				foreach (var converter in converters) options.Converters!.Add(converter);
				}

			return options;
			}

		public static void SerializeToWriter<T>(Utf8JsonWriter writer, T part, System.Threading.CancellationToken cancellationToken) where T : IStjSerializable, new()
			{
			SerializeToWriter<T>(writer, part, DefaultJsonSerializerOptions, cancellationToken);
			}

		public static void SerializeToWriter<T>(Utf8JsonWriter writer, T part, JsonSerializerOptions options, System.Threading.CancellationToken cancellationToken) where T : IStjSerializable, new()
			{
			// Each call gets a fresh context, and the root object is written with an empty
			// property name.
			var ctx = new StjWriteContext(cancellationToken) { Options = options };
			ctx.WriteObject(writer, string.Empty, part);
			}

		public static async Task SerializeObjectToStream<T>(Stream utf8Stream, T data, bool writeIndented, CancellationToken cancellationToken = default) where T : IStjSerializable, new()
			{
			var opts = writeIndented ? DefaultJsonSerializerOptionsWithIndent : DefaultJsonSerializerOptions;
			// The writer's indentation is taken from the chosen options, so one flag controls
			// both.
			await using (var writer = new Utf8JsonWriter(utf8Stream, new JsonWriterOptions { Indented = opts.WriteIndented }))
				{
				SerializeToWriter<T>(writer, data, opts, cancellationToken);
				// The flush pushes buffered output to the stream before the writer is disposed.
				if (writer != null) await writer.FlushAsync(cancellationToken);
				}
			}

		public static async Task SerializeObjectToFile<T>(string path, T data) where T : IStjSerializable, new()
			{
			// FileMode.Create replaces any existing file, and file output is always indented.
			using (var stream = new FileStream(path, FileMode.Create))
				await SerializeObjectToStream(stream, data, true);
			}

		public static async Task SerializeCollectionToStream<T>(Stream utf8Stream, IEnumerable<T> data, bool writeIndented) where T : IStjSerializable, new()
			{
			var opts = writeIndented ? DefaultJsonSerializerOptionsWithIndent : DefaultJsonSerializerOptions;
			var collConverter = new StjConverter_Collection<T>();
			await using (var writer = new Utf8JsonWriter(utf8Stream, new JsonWriterOptions { Indented = opts.WriteIndented }))
				{
				// The converter writes all items itself; disposing the writer at the end of the
				// block commits any remaining output.
				collConverter.Write(writer, data, opts);
				}
			}

		public static async Task SerializeCollectionToFile<T>(string path, IEnumerable<T> data) where T : IStjSerializable, new()
			{
			using (var stream = new FileStream(path, FileMode.Create))
				await SerializeCollectionToStream(stream, data, true);
			}
		}

	public class StjSystemTypeInfoForWriter
		{
		public string Name;
		public bool AlwaysWithType;
		public Action<Utf8JsonWriter, StjWriteContext, object> Writer;
		public StjSystemTypeInfoForWriter(string name, bool alwaysWithType, Action<Utf8JsonWriter, StjWriteContext, object> writer)
			{
			Name = name;
			AlwaysWithType = alwaysWithType;
			Writer = writer;
			}
		}
	}
