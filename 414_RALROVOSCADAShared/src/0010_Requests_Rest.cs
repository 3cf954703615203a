using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RALROVO.SCADA.Shared
{
#pragma warning disable 1591
	/// <summary>
	/// Request naming one project by its id for a properties reload. A reduced copy is NoValue when
	/// the id carries nothing.
	/// </summary>
	public class ReloadProjectPropertiesRequest : IStjSerializable, IReducible<ReloadProjectPropertiesRequest>
	{

// reduce ///////////////////////////////////////////////////////

		/// <summary>
		/// Reduces the object so that empty and null-subtrees are removed.
		/// </summary>
		public virtual NullableStruct<ReloadProjectPropertiesRequest> Reduce()
		{
			// Whether to return a copy or NoValue depends only on the id. So a request with no id
			// set collapses entirely.
			if (HasAnySubValue)
			{
				// Builds a fresh instance instead of returning this. The caller's object is left
				// unchanged.
				return new ReloadProjectPropertiesRequest()
				{
					ProjectId = ProjectId.Reduce(),
				};
			}

			return NullableStruct<ReloadProjectPropertiesRequest>.NoValue;
		}

		#region Properties

		public virtual NullableStruct<Guid> ProjectId
		{
			get;
			set;
		}
		#endregion Properties

		#region HasAnyValue

		/// <summary>
		/// Indicates whether any of the properties or object slots carries either a value or is an object that is not empty.
		/// </summary>
		public virtual Boolean HasAnySubValue
		{
			get
			{
				return ProjectId.HasAnySubValue;
			}
		}
		#endregion HasAnyValue

// serialize ///////////////////////////////////////////////////////

		public ReloadProjectPropertiesRequest()
		{
		}

		public virtual String GetAlias()
		{
			return "ReloadProjectPropertiesRequest";
		}

		public virtual System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> GetDefinition()
		{
			return ReloadProjectPropertiesRequest_Def.Properties;
		}

		// this is customized for max performance
		public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			String name = null;

			try
			{
				// Precondition: the caller positions the reader on the object's opening brace. Any
				// other token fails here, before a property is touched.
				if (reader.TokenType != JsonTokenType.StartObject)
				{
					throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
				}

				// From here the loop expects the reader to sit on a property name. On an empty
				// object it sits on EndObject and the loop runs zero times.
				reader.Read();  // advance to property name or EndObject
				while (reader.TokenType == JsonTokenType.PropertyName)
				{
					// A property that appears twice is assigned twice. The last occurrence wins.
					name = reader.GetString();
					reader.Read();  // advance to property value

					switch(name)
					{
						case "projectId":
							// The next Read assumes this call leaves the reader on the last token
							// of the value, as Skip does.
							ProjectId = context.DeserializeScalarGuid(ref reader);
							break;

						default:
							// Unknown properties are skipped with their whole subtree, nested
							// objects included. Extra fields from a newer sender do not fail the
							// read. A property that never appears keeps whatever value it had
							// before Read.
							reader.Skip();
							break;
					}

					// Cleared so that a failure outside any property value is reported without a
					// stale property name.
					name = null;

					// When the loop exits, the reader rests on this object's EndObject. The
					// enclosing reader continues from there.
					reader.Read();  // advance to the next property name or EndObject
				}
			}
			catch (Exception ex)
			{
				// Every failure, including the StartObject check above, is routed through the
				// context. The type name and, when known, the property being read are attached.
				context.RethrowException(ex, "ReloadProjectPropertiesRequest", name);
			}
		}

		// this is customized for max performance
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();

			// Always writes an object, even when ProjectId carries nothing. What goes inside for
			// an absent id is left to SerializeProperty.
			context.SerializeProperty<Guid>(writer, "projectId", 0, this.ProjectId, v => StjScalarRW.Write(writer, context, v));
			writer.WriteEndObject();
		}
	}
#pragma warning restore 1591


#pragma warning disable 1591
	#region Schema

	/// <summary>
	/// Schema of a reply with no fields. The empty map means every incoming property is unknown and
	/// skipped.
	/// </summary>
	public static class ReloadProjectPropertiesResponse_Def
	{
		public const String Name = "ReloadProjectPropertiesResponse";

		public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> Properties = new
					System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32>(new Dictionary<String, Int32>()
					{
					});
	}
	#endregion Schema

	/// <summary>
	/// Empty reply. It exists so the operation has a typed result.
	/// </summary>
	public class ReloadProjectPropertiesResponse : IStjSerializable, IReducible<ReloadProjectPropertiesResponse>
	{

// reduce ///////////////////////////////////////////////////////

		/// <summary>
		/// Reduces the object so that empty and null-subtrees are removed.
		/// </summary>
		public virtual NullableStruct<ReloadProjectPropertiesResponse> Reduce()
		{
			// HasAnySubValue is constantly false, so Reduce always yields NoValue.
			if (HasAnySubValue)
			{
				return new ReloadProjectPropertiesResponse();
			}

			return NullableStruct<ReloadProjectPropertiesResponse>.NoValue;
		}

		#region HasAnyValue

		/// <summary>
		/// Indicates whether any of the properties or object slots carries either a value or is an object that is not empty.
		/// </summary>
		public virtual Boolean HasAnySubValue
		{
			get
			{
				return false;
			}
		}
		#endregion HasAnyValue

// serialize ///////////////////////////////////////////////////////

		public ReloadProjectPropertiesResponse()
		{
		}

		public virtual String GetAlias()
		{
			return "ReloadProjectPropertiesResponse";
		}

		public virtual System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> GetDefinition()
		{
			return ReloadProjectPropertiesResponse_Def.Properties;
		}

		// this is customized for max performance
		public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			String name = null;

			try
			{
				if (reader.TokenType != JsonTokenType.StartObject)
				{
					throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
				}

				reader.Read();  // advance to property name or EndObject
				// No case matches a name here. Every property in the payload is skipped, and the
				// body stays tolerant of any content.
				while (reader.TokenType == JsonTokenType.PropertyName)
				{
					name = reader.GetString();
					reader.Read();  // advance to property value

					switch(name)
					{
						default:
							reader.Skip();
							break;
					}

					name = null;

					reader.Read();  // advance to the next property name or EndObject
				}
			}
			catch (Exception ex)
			{
				context.RethrowException(ex, "ReloadProjectPropertiesResponse", name);
			}
		}

		// this is customized for max performance
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			// Always writes "{}".
			writer.WriteStartObject();

			writer.WriteEndObject();
		}
	}
#pragma warning restore 1591


#pragma warning disable 1591
	#region Schema

	/// <summary>
	/// Maps the JSON name of each field to its index. Keys must be unique, otherwise the Dictionary
	/// initializer throws and the type fails to initialize.
	/// </summary>
	public static class ResetAlarmSettingsRequest_Def
	{
		public const String Name = "ResetAlarmSettingsRequest";

		/// <summary>
		/// Index passed to the write context together with the name. It must stay paired with
		/// Id_JsonName in the map below.
		/// </summary>
		public const Int32 Id_Index = 0;
		public const String Id_JsonName = "id";

		public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> Properties = new
					System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32>(new Dictionary<String, Int32>()
					{
						{ Id_JsonName, Id_Index },
					});
	}
	#endregion Schema

	/// <summary>
	/// Request that identifies the datapoint whose alarm settings are to be reset.
	/// </summary>
	public class ResetAlarmSettingsRequest : IStjSerializable, IReducible<ResetAlarmSettingsRequest>
	{

// reduce ///////////////////////////////////////////////////////

		/// <summary>
		/// Reduces the object so that empty and null-subtrees are removed.
		/// </summary>
		public virtual NullableStruct<ResetAlarmSettingsRequest> Reduce()
		{
			// Id.Reduce prunes empty subtrees inside the identification. A request whose id
			// reduces to nothing becomes NoValue.
			if (HasAnySubValue)
			{
				return new ResetAlarmSettingsRequest()
				{
					Id = Id.Reduce(),
				};
			}

			return NullableStruct<ResetAlarmSettingsRequest>.NoValue;
		}

		#region Properties

		public virtual NullableStruct<AmDatapointIdentification> Id
		{
			get;
			set;
		}
		#endregion Properties

		#region HasAnyValue

		/// <summary>
		/// Indicates whether any of the properties or object slots carries either a value or is an object that is not empty.
		/// </summary>
		public virtual Boolean HasAnySubValue
		{
			get
			{
				// Emptiness is delegated to the nested object, so an identification with all
				// fields unset counts as empty.
				return Id.HasAnySubValue;
			}
		}
		#endregion HasAnyValue

// serialize ///////////////////////////////////////////////////////

		public ResetAlarmSettingsRequest()
		{
		}

		public virtual String GetAlias()
		{
			return "ResetAlarmSettingsRequest";
		}

		public virtual System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> GetDefinition()
		{
			return ResetAlarmSettingsRequest_Def.Properties;
		}

		// this is customized for max performance
		public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			String name = null;

			try
			{
				if (reader.TokenType != JsonTokenType.StartObject)
				{
					throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
				}

				reader.Read();  // advance to property name or EndObject
				while (reader.TokenType == JsonTokenType.PropertyName)
				{
					name = reader.GetString();
					reader.Read();  // advance to property value

					switch(name)
					{
						// The case label uses the schema constant, so it must remain a
						// compile-time const.
						case ResetAlarmSettingsRequest_Def.Id_JsonName:
							// The nested object is parsed by its own Read, and that Read leaves
							// the reader on the nested EndObject.
							Id = context.DeserializeObject<AmDatapointIdentification>(ref reader);
							break;

						default:
							reader.Skip();
							break;
					}

					name = null;

					reader.Read();  // advance to the next property name or EndObject
				}
			}
			catch (Exception ex)
			{
				context.RethrowException(ex, "ResetAlarmSettingsRequest", name);
			}
		}

		// this is customized for max performance
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();

			// Uses the same name and index pair as the schema, so reading and writing stay
			// symmetric.
			context.SerializeObjectProperty<AmDatapointIdentification>(writer, ResetAlarmSettingsRequest_Def.Id_JsonName, ResetAlarmSettingsRequest_Def.Id_Index, this.Id);
			writer.WriteEndObject();
		}
	}
#pragma warning restore 1591


#pragma warning disable 1591
	#region Schema

	public static class ResetAlarmSettingsResponse_Def
	{
		public const String Name = "ResetAlarmSettingsResponse";

		public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> Properties = new
					System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32>(new Dictionary<String, Int32>()
					{
					});
	}
	#endregion Schema

	public class ResetAlarmSettingsResponse : IStjSerializable, IReducible<ResetAlarmSettingsResponse>
	{

// reduce ///////////////////////////////////////////////////////

		/// <summary>
		/// Reduces the object so that empty and null-subtrees are removed.
		/// </summary>
		public virtual NullableStruct<ResetAlarmSettingsResponse> Reduce()
		{
			if (HasAnySubValue)
			{
				return new ResetAlarmSettingsResponse();
			}

			return NullableStruct<ResetAlarmSettingsResponse>.NoValue;
		}

		#region HasAnyValue

		/// <summary>
		/// Indicates whether any of the properties or object slots carries either a value or is an object that is not empty.
		/// </summary>
		public virtual Boolean HasAnySubValue
		{
			get
			{
				return false;
			}
		}
		#endregion HasAnyValue

// serialize ///////////////////////////////////////////////////////

		public ResetAlarmSettingsResponse()
		{
		}

		public virtual String GetAlias()
		{
			return "ResetAlarmSettingsResponse";
		}

		public virtual System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> GetDefinition()
		{
			return ResetAlarmSettingsResponse_Def.Properties;
		}

		// this is customized for max performance
		public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			String name = null;

			try
			{
				if (reader.TokenType != JsonTokenType.StartObject)
				{
					throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
				}

				reader.Read();  // advance to property name or EndObject
				while (reader.TokenType == JsonTokenType.PropertyName)
				{
					name = reader.GetString();
					reader.Read();  // advance to property value

					switch(name)
					{
						default:
							reader.Skip();
							break;
					}

					name = null;

					reader.Read();  // advance to the next property name or EndObject
				}
			}
			catch (Exception ex)
			{
				context.RethrowException(ex, "ResetAlarmSettingsResponse", name);
			}
		}

		// this is customized for max performance
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();

			writer.WriteEndObject();
		}
	}
#pragma warning restore 1591


#pragma warning disable 1591
	#region Schema

	/// <summary>
	/// Schema for starting a project. Its only field is projectId at index 0.
	/// </summary>
	public static class StartProjectRequest_Def
	{
		public const String Name = "StartProjectRequest";

		public const Int32 ProjectId_Index = 0;
		public const String ProjectId_JsonName = "projectId";

		public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> Properties = new
					System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32>(new Dictionary<String, Int32>()
					{
						{ ProjectId_JsonName, ProjectId_Index },
					});
	}
	#endregion Schema

	/// <summary>
	/// Request naming the project to start.
	/// </summary>
	public class StartProjectRequest : IStjSerializable, IReducible<StartProjectRequest>
	{

// reduce ///////////////////////////////////////////////////////

		/// <summary>
		/// Reduces the object so that empty and null-subtrees are removed.
		/// </summary>
		public virtual NullableStruct<StartProjectRequest> Reduce()
		{
			// Reduces to NoValue when no project id is carried.
			if (HasAnySubValue)
			{
				return new StartProjectRequest()
				{
					ProjectId = ProjectId.Reduce(),
				};
			}

			return NullableStruct<StartProjectRequest>.NoValue;
		}

		#region Properties

		public virtual NullableStruct<Guid> ProjectId
		{
			get;
			set;
		}
		#endregion Properties

		#region HasAnyValue

		/// <summary>
		/// Indicates whether any of the properties or object slots carries either a value or is an object that is not empty.
		/// </summary>
		public virtual Boolean HasAnySubValue
		{
			get
			{
				return ProjectId.HasAnySubValue;
			}
		}
		#endregion HasAnyValue

// serialize ///////////////////////////////////////////////////////

		public StartProjectRequest()
		{
		}

		public virtual String GetAlias()
		{
			return "StartProjectRequest";
		}

		public virtual System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> GetDefinition()
		{
			return StartProjectRequest_Def.Properties;
		}

		// this is customized for max performance
		public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			String name = null;

			try
			{
				if (reader.TokenType != JsonTokenType.StartObject)
				{
					throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
				}

				reader.Read();  // advance to property name or EndObject
				while (reader.TokenType == JsonTokenType.PropertyName)
				{
					name = reader.GetString();
					reader.Read();  // advance to property value

					switch(name)
					{
						case StartProjectRequest_Def.ProjectId_JsonName:
							// Missing or skipped input leaves ProjectId at its prior state.
							// Nothing here rejects an absent id.
							ProjectId = context.DeserializeScalarGuid(ref reader);
							break;

						default:
							reader.Skip();
							break;
					}

					name = null;

					reader.Read();  // advance to the next property name or EndObject
				}
			}
			catch (Exception ex)
			{
				context.RethrowException(ex, "StartProjectRequest", name);
			}
		}

		// this is customized for max performance
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();

			// Name and index come from StartProjectRequest_Def. A renamed field needs changes in
			// one place only.
			context.SerializeProperty<Guid>(writer, StartProjectRequest_Def.ProjectId_JsonName, StartProjectRequest_Def.ProjectId_Index, this.ProjectId, v => StjScalarRW.Write(writer, context, v));
			writer.WriteEndObject();
		}
	}
#pragma warning restore 1591


#pragma warning disable 1591
	#region Schema

	public static class StartProjectResponse_Def
	{
		public const String Name = "StartProjectResponse";

		public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> Properties = new
					System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32>(new Dictionary<String, Int32>()
					{
					});
	}
	#endregion Schema

	/// <summary>
	/// Empty reply for a start. Reduce always yields NoValue.
	/// </summary>
	public class StartProjectResponse : IStjSerializable, IReducible<StartProjectResponse>
	{

// reduce ///////////////////////////////////////////////////////

		/// <summary>
		/// Reduces the object so that empty and null-subtrees are removed.
		/// </summary>
		public virtual NullableStruct<StartProjectResponse> Reduce()
		{
			if (HasAnySubValue)
			{
				return new StartProjectResponse();
			}

			return NullableStruct<StartProjectResponse>.NoValue;
		}

		#region HasAnyValue

		/// <summary>
		/// Indicates whether any of the properties or object slots carries either a value or is an object that is not empty.
		/// </summary>
		public virtual Boolean HasAnySubValue
		{
			get
			{
				return false;
			}
		}
		#endregion HasAnyValue

// serialize ///////////////////////////////////////////////////////

		public StartProjectResponse()
		{
		}

		public virtual String GetAlias()
		{
			return "StartProjectResponse";
		}

		public virtual System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> GetDefinition()
		{
			return StartProjectResponse_Def.Properties;
		}

		// this is customized for max performance
		public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			String name = null;

			try
			{
				if (reader.TokenType != JsonTokenType.StartObject)
				{
					throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
				}

				reader.Read();  // advance to property name or EndObject
				while (reader.TokenType == JsonTokenType.PropertyName)
				{
					name = reader.GetString();
					reader.Read();  // advance to property value

					switch(name)
					{
						default:
							reader.Skip();
							break;
					}

					name = null;

					reader.Read();  // advance to the next property name or EndObject
				}
			}
			catch (Exception ex)
			{
				context.RethrowException(ex, "StartProjectResponse", name);
			}
		}

		// this is customized for max performance
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();

			writer.WriteEndObject();
		}
	}
#pragma warning restore 1591


#pragma warning disable 1591
	#region Schema

	/// <summary>
	/// Schema for stopping a project. The indices 0 to 2 follow the order of the fields.
	/// </summary>
	public static class StopProjectRequest_Def
	{
		public const String Name = "StopProjectRequest";

		public const Int32 ProjectId_Index = 0;
		public const String ProjectId_JsonName = "projectId";
		public const Int32 DeleteDataX_Index = 1;
		public const String DeleteDataX_JsonName = "deleteDataX";
		public const Int32 DeleteDataXAlarms_Index = 2;
		public const String DeleteDataXAlarms_JsonName = "deleteDataXAlarms";

		/// <summary>
		/// Adding a field means adding its const pair, its map entry, its read case, its write
		/// call, its Reduce line and its HasAnySubValue term together.
		/// </summary>
		public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> Properties = new
					System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32>(new Dictionary<String, Int32>()
					{
						{ ProjectId_JsonName, ProjectId_Index },
						{ DeleteDataX_JsonName, DeleteDataX_Index },
						{ DeleteDataXAlarms_JsonName, DeleteDataXAlarms_Index },
					});
	}
	#endregion Schema

	/// <summary>
	/// Request to stop a project. Two optional flags go with it, and each of them is read and
	/// written independently.
	/// </summary>
	public class StopProjectRequest : IStjSerializable, IReducible<StopProjectRequest>
	{

// reduce ///////////////////////////////////////////////////////

		/// <summary>
		/// Reduces the object so that empty and null-subtrees are removed.
		/// </summary>
		public virtual NullableStruct<StopProjectRequest> Reduce()
		{
			// A request carrying only one flag still survives reduction. Any of the three fields
			// is enough.
			if (HasAnySubValue)
			{
				return new StopProjectRequest()
				{
					ProjectId = ProjectId.Reduce(),
					DeleteDataX = DeleteDataX.Reduce(),
					DeleteDataXAlarms = DeleteDataXAlarms.Reduce(),
				};
			}

			return NullableStruct<StopProjectRequest>.NoValue;
		}

		#region Properties

		public virtual NullableStruct<Guid> ProjectId
		{
			get;
			set;
		}
		public virtual NullableStruct<Boolean> DeleteDataX
		{
			get;
			set;
		}
		public virtual NullableStruct<Boolean> DeleteDataXAlarms
		{
			get;
			set;
		}
		#endregion Properties

		#region HasAnyValue

		/// <summary>
		/// Indicates whether any of the properties or object slots carries either a value or is an object that is not empty.
		/// </summary>
		public virtual Boolean HasAnySubValue
		{
			get
			{
				// Short-circuits on the first field that carries a value.
				return ProjectId.HasAnySubValue || DeleteDataX.HasAnySubValue || DeleteDataXAlarms.HasAnySubValue;
			}
		}
		#endregion HasAnyValue

// serialize ///////////////////////////////////////////////////////

		public StopProjectRequest()
		{
		}

		public virtual String GetAlias()
		{
			return "StopProjectRequest";
		}

		public virtual System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> GetDefinition()
		{
			return StopProjectRequest_Def.Properties;
		}

		// this is customized for max performance
		public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			String name = null;

			try
			{
				if (reader.TokenType != JsonTokenType.StartObject)
				{
					throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
				}

				reader.Read();  // advance to property name or EndObject
				while (reader.TokenType == JsonTokenType.PropertyName)
				{
					name = reader.GetString();
					reader.Read();  // advance to property value

					switch(name)
					{
						case StopProjectRequest_Def.ProjectId_JsonName:
							ProjectId = context.DeserializeScalarGuid(ref reader);
							break;

						case StopProjectRequest_Def.DeleteDataX_JsonName:
							// The JSON value is read as a boolean through the context.
							DeleteDataX = context.DeserializeScalarBool(ref reader);
							break;

						case StopProjectRequest_Def.DeleteDataXAlarms_JsonName:
							DeleteDataXAlarms = context.DeserializeScalarBool(ref reader);
							break;

						default:
							reader.Skip();
							break;
					}

					name = null;

					reader.Read();  // advance to the next property name or EndObject
				}
			}
			catch (Exception ex)
			{
				context.RethrowException(ex, "StopProjectRequest", name);
			}
		}

		// this is customized for max performance
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();

			// The fields are written in index order: id, then the two flags.
			context.SerializeProperty<Guid>(writer, StopProjectRequest_Def.ProjectId_JsonName, StopProjectRequest_Def.ProjectId_Index, this.ProjectId, v => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<Boolean>(writer, StopProjectRequest_Def.DeleteDataX_JsonName, StopProjectRequest_Def.DeleteDataX_Index, this.DeleteDataX, v => StjScalarRW.Write(writer, context, v));
			context.SerializeProperty<Boolean>(writer, StopProjectRequest_Def.DeleteDataXAlarms_JsonName, StopProjectRequest_Def.DeleteDataXAlarms_Index, this.DeleteDataXAlarms, v => StjScalarRW.Write(writer, context, v));
			writer.WriteEndObject();
		}
	}
#pragma warning restore 1591


#pragma warning disable 1591
	#region Schema

	/// <summary>
	/// Empty reply for a stop.
	/// </summary>
	public static class StopProjectResponse_Def
	{
		public const String Name = "StopProjectResponse";

		public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> Properties = new
					System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32>(new Dictionary<String, Int32>()
					{
					});
	}
	#endregion Schema

	public class StopProjectResponse : IStjSerializable, IReducible<StopProjectResponse>
	{

// reduce ///////////////////////////////////////////////////////

		/// <summary>
		/// Reduces the object so that empty and null-subtrees are removed.
		/// </summary>
		public virtual NullableStruct<StopProjectResponse> Reduce()
		{
			if (HasAnySubValue)
			{
				return new StopProjectResponse();
			}

			return NullableStruct<StopProjectResponse>.NoValue;
		}

		#region HasAnyValue

		/// <summary>
		/// Indicates whether any of the properties or object slots carries either a value or is an object that is not empty.
		/// </summary>
		public virtual Boolean HasAnySubValue
		{
			get
			{
				return false;
			}
		}
		#endregion HasAnyValue

// serialize ///////////////////////////////////////////////////////

		public StopProjectResponse()
		{
		}

		public virtual String GetAlias()
		{
			return "StopProjectResponse";
		}

		public virtual System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> GetDefinition()
		{
			return StopProjectResponse_Def.Properties;
		}

		// this is customized for max performance
		public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			String name = null;

			try
			{
				if (reader.TokenType != JsonTokenType.StartObject)
				{
					throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
				}

				reader.Read();  // advance to property name or EndObject
				while (reader.TokenType == JsonTokenType.PropertyName)
				{
					name = reader.GetString();
					reader.Read();  // advance to property value

					switch(name)
					{
						default:
							reader.Skip();
							break;
					}

					name = null;

					reader.Read();  // advance to the next property name or EndObject
				}
			}
			catch (Exception ex)
			{
				context.RethrowException(ex, "StopProjectResponse", name);
			}
		}

		// this is customized for max performance
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();

			writer.WriteEndObject();
		}
	}
#pragma warning restore 1591


#pragma warning disable 1591
	#region Schema

	/// <summary>
	/// Schema for unloading a project. It has the same single field as starting one.
	/// </summary>
	public static class UnloadProjectRequest_Def
	{
		public const String Name = "UnloadProjectRequest";

		public const Int32 ProjectId_Index = 0;
		public const String ProjectId_JsonName = "projectId";

		public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> Properties = new
					System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32>(new Dictionary<String, Int32>()
					{
						{ ProjectId_JsonName, ProjectId_Index },
					});
	}
	#endregion Schema

	/// <summary>
	/// Request naming the project to unload.
	/// </summary>
	public class UnloadProjectRequest : IStjSerializable, IReducible<UnloadProjectRequest>
	{

// reduce ///////////////////////////////////////////////////////

		/// <summary>
		/// Reduces the object so that empty and null-subtrees are removed.
		/// </summary>
		public virtual NullableStruct<UnloadProjectRequest> Reduce()
		{
			if (HasAnySubValue)
			{
				return new UnloadProjectRequest()
				{
					ProjectId = ProjectId.Reduce(),
				};
			}

			return NullableStruct<UnloadProjectRequest>.NoValue;
		}

		#region Properties

		public virtual NullableStruct<Guid> ProjectId
		{
			get;
			set;
		}
		#endregion Properties

		#region HasAnyValue

		/// <summary>
		/// Indicates whether any of the properties or object slots carries either a value or is an object that is not empty.
		/// </summary>
		public virtual Boolean HasAnySubValue
		{
			get
			{
				return ProjectId.HasAnySubValue;
			}
		}
		#endregion HasAnyValue

// serialize ///////////////////////////////////////////////////////

		public UnloadProjectRequest()
		{
		}

		public virtual String GetAlias()
		{
			return "UnloadProjectRequest";
		}

		public virtual System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> GetDefinition()
		{
			return UnloadProjectRequest_Def.Properties;
		}

		// this is customized for max performance
		public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			String name = null;

			try
			{
				if (reader.TokenType != JsonTokenType.StartObject)
				{
					throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
				}

				reader.Read();  // advance to property name or EndObject
				while (reader.TokenType == JsonTokenType.PropertyName)
				{
					name = reader.GetString();
					reader.Read();  // advance to property value

					switch(name)
					{
						case UnloadProjectRequest_Def.ProjectId_JsonName:
							// As with the other requests, an absent projectId leaves the property
							// unchanged.
							ProjectId = context.DeserializeScalarGuid(ref reader);
							break;

						default:
							reader.Skip();
							break;
					}

					name = null;

					reader.Read();  // advance to the next property name or EndObject
				}
			}
			catch (Exception ex)
			{
				context.RethrowException(ex, "UnloadProjectRequest", name);
			}
		}

		// this is customized for max performance
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();

			context.SerializeProperty<Guid>(writer, UnloadProjectRequest_Def.ProjectId_JsonName, UnloadProjectRequest_Def.ProjectId_Index, this.ProjectId, v => StjScalarRW.Write(writer, context, v));
			writer.WriteEndObject();
		}
	}
#pragma warning restore 1591


#pragma warning disable 1591
	#region Schema

	public static class UnloadProjectResponse_Def
	{
		public const String Name = "UnloadProjectResponse";

		public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> Properties = new
					System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32>(new Dictionary<String, Int32>()
					{
					});
	}
	#endregion Schema

	/// <summary>
	/// Empty reply for an unload. It reduces to NoValue every time.
	/// </summary>
	public class UnloadProjectResponse : IStjSerializable, IReducible<UnloadProjectResponse>
	{

// reduce ///////////////////////////////////////////////////////

		/// <summary>
		/// Reduces the object so that empty and null-subtrees are removed.
		/// </summary>
		public virtual NullableStruct<UnloadProjectResponse> Reduce()
		{
			if (HasAnySubValue)
			{
				return new UnloadProjectResponse();
			}

			return NullableStruct<UnloadProjectResponse>.NoValue;
		}

		#region HasAnyValue

		/// <summary>
		/// Indicates whether any of the properties or object slots carries either a value or is an object that is not empty.
		/// </summary>
		public virtual Boolean HasAnySubValue
		{
			get
			{
				return false;
			}
		}
		#endregion HasAnyValue

// serialize ///////////////////////////////////////////////////////

		public UnloadProjectResponse()
		{
		}

		public virtual String GetAlias()
		{
			return "UnloadProjectResponse";
		}

		public virtual System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> GetDefinition()
		{
			return UnloadProjectResponse_Def.Properties;
		}

		// this is customized for max performance
		public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			String name = null;

			try
			{
				if (reader.TokenType != JsonTokenType.StartObject)
				{
					throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
				}

				reader.Read();  // advance to property name or EndObject
				while (reader.TokenType == JsonTokenType.PropertyName)
				{
					name = reader.GetString();
					reader.Read();  // advance to property value

					switch(name)
					{
						default:
							reader.Skip();
							break;
					}

					name = null;

					reader.Read();  // advance to the next property name or EndObject
				}
			}
			catch (Exception ex)
			{
				context.RethrowException(ex, "UnloadProjectResponse", name);
			}
		}

		// this is customized for max performance
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();

			writer.WriteEndObject();
		}
	}
#pragma warning restore 1591


#pragma warning disable 1591
	#region Schema

	/// <summary>
	/// Schema for updating alarm settings. It holds the target id at index 0 and the new settings
	/// at index 1.
	/// </summary>
	public static class UpdateAlarmSettingsRequest_Def
	{
		public const String Name = "UpdateAlarmSettingsRequest";

		public const Int32 Id_Index = 0;
		public const String Id_JsonName = "id";
		public const Int32 Properties_Index = 1;
		/// <summary>
		/// The JSON name "properties" coincides with the Properties map below only by name. The map
		/// is keyed by this constant's value.
		/// </summary>
		public const String Properties_JsonName = "properties";

		public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> Properties = new
					System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32>(new Dictionary<String, Int32>()
					{
						{ Id_JsonName, Id_Index },
						{ Properties_JsonName, Properties_Index },
					});
	}
	#endregion Schema

	/// <summary>
	/// Request pairing a datapoint identification with the alarm settings to apply.
	/// </summary>
	public class UpdateAlarmSettingsRequest : IStjSerializable, IReducible<UpdateAlarmSettingsRequest>
	{

// reduce ///////////////////////////////////////////////////////

		/// <summary>
		/// Reduces the object so that empty and null-subtrees are removed.
		/// </summary>
		public virtual NullableStruct<UpdateAlarmSettingsRequest> Reduce()
		{
			if (HasAnySubValue)
			{
				// Both nested objects are reduced on their own. One of them may end up NoValue
				// while the request itself survives.
				return new UpdateAlarmSettingsRequest()
				{
					Id = Id.Reduce(),
					Properties = Properties.Reduce(),
				};
			}

			return NullableStruct<UpdateAlarmSettingsRequest>.NoValue;
		}

		#region Properties

		public virtual NullableStruct<AmDatapointIdentification> Id
		{
			get;
			set;
		}
		public virtual NullableStruct<AmDatapointAlarmSettingsProperties> Properties
		{
			get;
			set;
		}
		#endregion Properties

		#region HasAnyValue

		/// <summary>
		/// Indicates whether any of the properties or object slots carries either a value or is an object that is not empty.
		/// </summary>
		public virtual Boolean HasAnySubValue
		{
			get
			{
				// Settings without an id, or an id without settings, still count as non-empty.
				return Id.HasAnySubValue || Properties.HasAnySubValue;
			}
		}
		#endregion HasAnyValue

// serialize ///////////////////////////////////////////////////////

		public UpdateAlarmSettingsRequest()
		{
		}

		public virtual String GetAlias()
		{
			return "UpdateAlarmSettingsRequest";
		}

		public virtual System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> GetDefinition()
		{
			return UpdateAlarmSettingsRequest_Def.Properties;
		}

		// this is customized for max performance
		public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			String name = null;

			try
			{
				if (reader.TokenType != JsonTokenType.StartObject)
				{
					throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
				}

				reader.Read();  // advance to property name or EndObject
				while (reader.TokenType == JsonTokenType.PropertyName)
				{
					name = reader.GetString();
					reader.Read();  // advance to property value

					switch(name)
					{
						case UpdateAlarmSettingsRequest_Def.Id_JsonName:
							Id = context.DeserializeObject<AmDatapointIdentification>(ref reader);
							break;

						case UpdateAlarmSettingsRequest_Def.Properties_JsonName:
							// The settings are parsed by their own type's Read. Nested unknown
							// fields are handled there.
							Properties = context.DeserializeObject<AmDatapointAlarmSettingsProperties>(ref reader);
							break;

						default:
							reader.Skip();
							break;
					}

					name = null;

					reader.Read();  // advance to the next property name or EndObject
				}
			}
			catch (Exception ex)
			{
				context.RethrowException(ex, "UpdateAlarmSettingsRequest", name);
			}
		}

		// this is customized for max performance
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			writer.WriteStartObject();

			context.SerializeObjectProperty<AmDatapointIdentification>(writer, UpdateAlarmSettingsRequest_Def.Id_JsonName, UpdateAlarmSettingsRequest_Def.Id_Index, this.Id);
			// Written after the id, in index order.
			context.SerializeObjectProperty<AmDatapointAlarmSettingsProperties>(writer, UpdateAlarmSettingsRequest_Def.Properties_JsonName, UpdateAlarmSettingsRequest_Def.Properties_Index, this.Properties);
			writer.WriteEndObject();
		}
	}
#pragma warning restore 1591


#pragma warning disable 1591
	#region Schema

	/// <summary>
	/// Schema of the empty reply to an alarm-settings update.
	/// </summary>
	public static class UpdateAlarmSettingsResponse_Def
	{
		public const String Name = "UpdateAlarmSettingsResponse";

		public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32> Properties = new
					System.Collections.ObjectModel.ReadOnlyDictionary<String, Int32>(new Dictionary<String, Int32>()
					{
					});
	}
	#endregion Schema
#pragma warning restore 1591
}
