#pragma warning disable S1192
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    /// <summary>
    /// Holds no instance state; both tables are built together on first use of the class and then
    /// shared by every caller for the lifetime of the process.
    /// </summary>
    public static class ApiInfo
    {
        /// <summary>
        /// Keys use the default string comparer, which is ordinal and case-sensitive, so
        /// "startproject" does not find the "StartProject" entry, and indexing with an unknown name
        /// throws KeyNotFoundException. The readonly modifier fixes only the reference: entries can
        /// still be added or removed through it, and every user of the class sees such a change.
        /// </summary>
        static public readonly Dictionary<string, ApiMethodProcessInfo> ApiMethodInfo;
        /// <summary>
        /// Holds three converters per type, in the order Object, Collection, Dictionary. When this
        /// array is copied into JsonSerializerOptions.Converters, System.Text.Json uses the first
        /// converter whose CanConvert accepts the type, so the order can decide which converter
        /// handles a type.
        /// </summary>
        static public readonly JsonConverter[] CallerSerializationConverters;

        /// <summary>
        /// The runtime runs this exactly once, before the first access to any member, and blocks
        /// other threads until it finishes. If either builder throws, every later access throws
        /// TypeInitializationException for the rest of the process.
        /// </summary>
        static ApiInfo()
        {
            // Each builder depends only on literals and type references, not on the other table,
            // so these two assignments could run in either order.
            ApiMethodInfo = CreateApiMethodInfo();
            // The caller takes the array reference as it is, so changes made through it reach
            // every later reader.
            CallerSerializationConverters = CreateCallerSerializationConverters();
        }

        /// <summary>
        /// Every entry uses POST, an Object response kind and an empty OutputKey set, and differs
        /// only in name, URI and the two types. Dictionary.Add throws ArgumentException on a
        /// duplicate key, so a repeated name here would fail the whole type initializer rather than
        /// silently replace an entry.
        /// </summary>
        static private Dictionary<string, ApiMethodProcessInfo> CreateApiMethodInfo()
        {
            // A fresh dictionary is filled and returned, so the static field is assigned only
            // after all ten entries are present.
            var toReturn = new Dictionary<string, ApiMethodProcessInfo>();

            // The dictionary key and the Name property are separate literals and must be changed
            // together; nothing in this code checks that they match.
            toReturn.Add("CreateAlarmSettings", new ApiMethodProcessInfo()
            {
                Name = "CreateAlarmSettings",
                RelativeUri = "api/v3/create/alarm/settings",
                HttpMethod = HttpMethod.Post.Method,
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(CreateAlarmSettingsRequest),
                OutputDataType = typeof(CreateAlarmSettingsResponse),
                OutputKey = new HashSet<string>()
            });

            // The delete operation is also sent as POST, with the request body carrying its input,
            // and follows the same pattern as the other alarm settings entries.
            toReturn.Add("DeleteAlarmSettings", new ApiMethodProcessInfo()
            {
                Name = "DeleteAlarmSettings",
                RelativeUri = "api/v3/delete/alarm/settings",
                HttpMethod = HttpMethod.Post.Method,
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(DeleteAlarmSettingsRequest),
                OutputDataType = typeof(DeleteAlarmSettingsResponse),
                OutputKey = new HashSet<string>()
            });

            // Unlike the other entries, this output type is a data type and not a Response type,
            // so the response body is read directly as AmDatapointAlarmSettings. That type and the
            // types listed with it in the converter array each get their own three converters.
            toReturn.Add("GetAlarmSettings", new ApiMethodProcessInfo()
            {
                Name = "GetAlarmSettings",
                RelativeUri = "api/v3/get/alarm/settings",
                HttpMethod = HttpMethod.Post.Method,
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(GetAlarmSettingsRequest),
                OutputDataType = typeof(AmDatapointAlarmSettings),
                OutputKey = new HashSet<string>()
            });

            // The reset operation is built the same way as create and delete: a POST to its own
            // URI with a matching Request and Response pair.
            toReturn.Add("ResetAlarmSettings", new ApiMethodProcessInfo()
            {
                Name = "ResetAlarmSettings",
                RelativeUri = "api/v3/reset/alarm/settings",
                HttpMethod = HttpMethod.Post.Method,
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(ResetAlarmSettingsRequest),
                OutputDataType = typeof(ResetAlarmSettingsResponse),
                OutputKey = new HashSet<string>()
            });

            // This is the last of the five alarm settings operations; each has a URI of the form
            // api/v3/verb/alarm/settings.
            toReturn.Add("UpdateAlarmSettings", new ApiMethodProcessInfo()
            {
                Name = "UpdateAlarmSettings",
                RelativeUri = "api/v3/update/alarm/settings",
                HttpMethod = HttpMethod.Post.Method,
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(UpdateAlarmSettingsRequest),
                OutputDataType = typeof(UpdateAlarmSettingsResponse),
                OutputKey = new HashSet<string>()
            });

            // From here on the entries cover the project rather than alarm settings, with URIs
            // under api/v3/reload, start, stop and unload.
            toReturn.Add("ReloadProjectData", new ApiMethodProcessInfo()
            {
                Name = "ReloadProjectData",
                RelativeUri = "api/v3/reload/project/data",
                HttpMethod = HttpMethod.Post.Method,
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(ReloadProjectDataRequest),
                OutputDataType = typeof(ReloadProjectDataResponse),
                OutputKey = new HashSet<string>()
            });

            // This entry differs from ReloadProjectData only in URI and types, so a copy edit
            // between them must change all five values.
            toReturn.Add("ReloadProjectProperties", new ApiMethodProcessInfo()
            {
                Name = "ReloadProjectProperties",
                RelativeUri = "api/v3/reload/project/properties",
                HttpMethod = HttpMethod.Post.Method,
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(ReloadProjectPropertiesRequest),
                OutputDataType = typeof(ReloadProjectPropertiesResponse),
                OutputKey = new HashSet<string>()
            });

            // Starting and stopping use separate URIs and separate request types rather than one
            // operation with a flag.
            toReturn.Add("StartProject", new ApiMethodProcessInfo()
            {
                Name = "StartProject",
                RelativeUri = "api/v3/start/project",
                HttpMethod = HttpMethod.Post.Method,
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(StartProjectRequest),
                OutputDataType = typeof(StartProjectResponse),
                OutputKey = new HashSet<string>()
            });

            // Built like StartProject, with its own Stop request and response types.
            toReturn.Add("StopProject", new ApiMethodProcessInfo()
            {
                Name = "StopProject",
                RelativeUri = "api/v3/stop/project",
                HttpMethod = HttpMethod.Post.Method,
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(StopProjectRequest),
                OutputDataType = typeof(StopProjectResponse),
                OutputKey = new HashSet<string>()
            });

            // The final entry; the table holds ten operations in total, five for alarm settings
            // and five for the project.
            toReturn.Add("UnloadProject", new ApiMethodProcessInfo()
            {
                Name = "UnloadProject",
                RelativeUri = "api/v3/unload/project",
                HttpMethod = HttpMethod.Post.Method,
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(UnloadProjectRequest),
                OutputDataType = typeof(UnloadProjectResponse),
                OutputKey = new HashSet<string>()
            });

            // The dictionary keeps no fixed order for enumeration, so callers should look up by
            // key rather than rely on the order of the Add calls.
            return toReturn;
        }
        /// <summary>
        /// Every InputDataType and OutputDataType registered above has its three converters here,
        /// so adding an operation means adding converters for its types here as well. Types that
        /// appear only inside other payloads, such as the Am-prefixed data types, are listed here
        /// too.
        /// </summary>
        static private JsonConverter[] CreateCallerSerializationConverters()
        {
            // The array covers 39 types, 5 before the Am-prefixed block, 20 inside it and 14 after
            // it, at three converters each, which gives 117 entries. A new type added here needs
            // all three converters to keep that pattern.
            return new JsonConverter[]
            {
                new StjConverter_Object<CreateAlarmSettingsRequest>(),
                new StjConverter_Collection<CreateAlarmSettingsRequest>(),
                new StjConverter_Dictionary<CreateAlarmSettingsRequest>(),

                new StjConverter_Object<CreateAlarmSettingsResponse>(),
                new StjConverter_Collection<CreateAlarmSettingsResponse>(),
                new StjConverter_Dictionary<CreateAlarmSettingsResponse>(),

                new StjConverter_Object<DeleteAlarmSettingsRequest>(),
                new StjConverter_Collection<DeleteAlarmSettingsRequest>(),
                new StjConverter_Dictionary<DeleteAlarmSettingsRequest>(),

                new StjConverter_Object<DeleteAlarmSettingsResponse>(),
                new StjConverter_Collection<DeleteAlarmSettingsResponse>(),
                new StjConverter_Dictionary<DeleteAlarmSettingsResponse>(),

                new StjConverter_Object<GetAlarmSettingsRequest>(),
                new StjConverter_Collection<GetAlarmSettingsRequest>(),
                new StjConverter_Dictionary<GetAlarmSettingsRequest>(),

                new StjConverter_Object<AmActTimeDiffAlarmSettingsData>(),
                new StjConverter_Collection<AmActTimeDiffAlarmSettingsData>(),
                new StjConverter_Dictionary<AmActTimeDiffAlarmSettingsData>(),

                new StjConverter_Object<AmCommErrorAlarmSettingsData>(),
                new StjConverter_Collection<AmCommErrorAlarmSettingsData>(),
                new StjConverter_Dictionary<AmCommErrorAlarmSettingsData>(),

                new StjConverter_Object<AmDatapointAlarmSettings>(),
                new StjConverter_Collection<AmDatapointAlarmSettings>(),
                new StjConverter_Dictionary<AmDatapointAlarmSettings>(),

                new StjConverter_Object<AmDatapointAlarmSettingsProperties>(),
                new StjConverter_Collection<AmDatapointAlarmSettingsProperties>(),
                new StjConverter_Dictionary<AmDatapointAlarmSettingsProperties>(),

                new StjConverter_Object<AmDatapointGenericAlarmSettingsData>(),
                new StjConverter_Collection<AmDatapointGenericAlarmSettingsData>(),
                new StjConverter_Dictionary<AmDatapointGenericAlarmSettingsData>(),

                new StjConverter_Object<AmDatapointIdentification>(),
                new StjConverter_Collection<AmDatapointIdentification>(),
                new StjConverter_Dictionary<AmDatapointIdentification>(),

                new StjConverter_Object<AmDateTimeInputOutputAlarmSettingsData>(),
                new StjConverter_Collection<AmDateTimeInputOutputAlarmSettingsData>(),
                new StjConverter_Dictionary<AmDateTimeInputOutputAlarmSettingsData>(),

                new StjConverter_Object<AmDefaultMappingState>(),
                new StjConverter_Collection<AmDefaultMappingState>(),
                new StjConverter_Dictionary<AmDefaultMappingState>(),

                new StjConverter_Object<AmDiscreteInputAlarmSettingsData>(),
                new StjConverter_Collection<AmDiscreteInputAlarmSettingsData>(),
                new StjConverter_Dictionary<AmDiscreteInputAlarmSettingsData>(),

                new StjConverter_Object<AmDiscreteOutputAlarmSettingsData>(),
                new StjConverter_Collection<AmDiscreteOutputAlarmSettingsData>(),
                new StjConverter_Dictionary<AmDiscreteOutputAlarmSettingsData>(),

                new StjConverter_Object<AmLinearAnalogInputAlarmSettingsData>(),
                new StjConverter_Collection<AmLinearAnalogInputAlarmSettingsData>(),
                new StjConverter_Dictionary<AmLinearAnalogInputAlarmSettingsData>(),

                new StjConverter_Object<AmLinearAnalogOutputAlarmSettingsData>(),
                new StjConverter_Collection<AmLinearAnalogOutputAlarmSettingsData>(),
                new StjConverter_Dictionary<AmLinearAnalogOutputAlarmSettingsData>(),

                new StjConverter_Object<AmSimpleAnalogInputAlarmSettingsData>(),
                new StjConverter_Collection<AmSimpleAnalogInputAlarmSettingsData>(),
                new StjConverter_Dictionary<AmSimpleAnalogInputAlarmSettingsData>(),

                new StjConverter_Object<AmSimpleAnalogOutputAlarmSettingsData>(),
                new StjConverter_Collection<AmSimpleAnalogOutputAlarmSettingsData>(),
                new StjConverter_Dictionary<AmSimpleAnalogOutputAlarmSettingsData>(),

                new StjConverter_Object<AmStateMapping>(),
                new StjConverter_Collection<AmStateMapping>(),
                new StjConverter_Dictionary<AmStateMapping>(),

                new StjConverter_Object<AmStateMappings>(),
                new StjConverter_Collection<AmStateMappings>(),
                new StjConverter_Dictionary<AmStateMappings>(),

                new StjConverter_Object<AmStringInputAlarmSettingsAlarmStringRecord>(),
                new StjConverter_Collection<AmStringInputAlarmSettingsAlarmStringRecord>(),
                new StjConverter_Dictionary<AmStringInputAlarmSettingsAlarmStringRecord>(),

                new StjConverter_Object<AmStringInputAlarmSettingsData>(),
                new StjConverter_Collection<AmStringInputAlarmSettingsData>(),
                new StjConverter_Dictionary<AmStringInputAlarmSettingsData>(),

                new StjConverter_Object<AmTimeSpanInputOutputAlarmSettingsData>(),
                new StjConverter_Collection<AmTimeSpanInputOutputAlarmSettingsData>(),
                new StjConverter_Dictionary<AmTimeSpanInputOutputAlarmSettingsData>(),

                new StjConverter_Object<AmUnknownMappingState>(),
                new StjConverter_Collection<AmUnknownMappingState>(),
                new StjConverter_Dictionary<AmUnknownMappingState>(),

                new StjConverter_Object<ResetAlarmSettingsRequest>(),
                new StjConverter_Collection<ResetAlarmSettingsRequest>(),
                new StjConverter_Dictionary<ResetAlarmSettingsRequest>(),

                new StjConverter_Object<ResetAlarmSettingsResponse>(),
                new StjConverter_Collection<ResetAlarmSettingsResponse>(),
                new StjConverter_Dictionary<ResetAlarmSettingsResponse>(),

                new StjConverter_Object<UpdateAlarmSettingsRequest>(),
                new StjConverter_Collection<UpdateAlarmSettingsRequest>(),
                new StjConverter_Dictionary<UpdateAlarmSettingsRequest>(),

                new StjConverter_Object<UpdateAlarmSettingsResponse>(),
                new StjConverter_Collection<UpdateAlarmSettingsResponse>(),
                new StjConverter_Dictionary<UpdateAlarmSettingsResponse>(),

                new StjConverter_Object<ReloadProjectDataRequest>(),
                new StjConverter_Collection<ReloadProjectDataRequest>(),
                new StjConverter_Dictionary<ReloadProjectDataRequest>(),

                new StjConverter_Object<ReloadProjectDataResponse>(),
                new StjConverter_Collection<ReloadProjectDataResponse>(),
                new StjConverter_Dictionary<ReloadProjectDataResponse>(),

                new StjConverter_Object<ReloadProjectPropertiesRequest>(),
                new StjConverter_Collection<ReloadProjectPropertiesRequest>(),
                new StjConverter_Dictionary<ReloadProjectPropertiesRequest>(),

                new StjConverter_Object<ReloadProjectPropertiesResponse>(),
                new StjConverter_Collection<ReloadProjectPropertiesResponse>(),
                new StjConverter_Dictionary<ReloadProjectPropertiesResponse>(),

                new StjConverter_Object<StartProjectRequest>(),
                new StjConverter_Collection<StartProjectRequest>(),
                new StjConverter_Dictionary<StartProjectRequest>(),

                new StjConverter_Object<StartProjectResponse>(),
                new StjConverter_Collection<StartProjectResponse>(),
                new StjConverter_Dictionary<StartProjectResponse>(),

                new StjConverter_Object<StopProjectRequest>(),
                new StjConverter_Collection<StopProjectRequest>(),
                new StjConverter_Dictionary<StopProjectRequest>(),

                new StjConverter_Object<StopProjectResponse>(),
                new StjConverter_Collection<StopProjectResponse>(),
                new StjConverter_Dictionary<StopProjectResponse>(),

                new StjConverter_Object<UnloadProjectRequest>(),
                new StjConverter_Collection<UnloadProjectRequest>(),
                new StjConverter_Dictionary<UnloadProjectRequest>(),

                new StjConverter_Object<UnloadProjectResponse>(),
                new StjConverter_Collection<UnloadProjectResponse>(),
                new StjConverter_Dictionary<UnloadProjectResponse>(),

            };
        }
    }
}
