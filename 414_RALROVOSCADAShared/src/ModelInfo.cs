/*
 * Builds, once per process, the lookup tables that the JSON layer uses to turn an alias string
 * into a new model object or an enum type, and to turn an enum type back into its alias. The
 * static constructor fills all three tables when ModelInfo is first touched.
 * AmDatapointAlarmSettingsProperties passes them to the context when it reads and writes its
 * abstract specific alarm settings. Some keys are class names and others are identifier strings.
 * Either way, the key is the alias that selects the class.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public static class ModelInfo
    {
        /// <summary>
        /// Maps an alias to a factory. Each call of a factory returns a new instance.
        /// </summary>
        public static readonly Dictionary<string, System.Func<IStjSerializable>> ClassCreators;
        public static readonly Dictionary<string, System.Type> EnumTypes;
        /// <summary>
        /// Reverse of EnumTypes, from enum type to alias string.
        /// </summary>
        public static readonly Dictionary<System.Type, string> EnumAliases;

        /// <summary>
        /// Order matters: EnumAliases is derived from EnumTypes, so EnumTypes must be built first.
        /// ToDictionary throws if two aliases map to the same type, and any exception here surfaces
        /// as a TypeInitializationException on first use of ModelInfo.
        /// </summary>
        static ModelInfo()
        {
            ClassCreators = GetApiModelClassCreators();
            EnumTypes = GetApiModelEnumTypes();
            // Example: the pair "AmStateMappingType" to typeof(AmStateMappingType) becomes
            // typeof(AmStateMappingType) to "AmStateMappingType".
            EnumAliases = EnumTypes.ToDictionary(o => o.Value, o => o.Key);
        }

        /// <summary>
        /// The collection initializer calls Add, so a repeated key throws during static
        /// construction. For a type that is looked up by an alias, that alias must appear here.
        /// </summary>
        private static Dictionary<string, System.Func<IStjSerializable>> GetApiModelClassCreators()
        {
            return new Dictionary<string, System.Func<IStjSerializable>>
                   {
                       { "CreateAlarmSettingsRequest", () => new CreateAlarmSettingsRequest() },
                       { "CreateAlarmSettingsResponse", () => new CreateAlarmSettingsResponse() },
                       { "DeleteAlarmSettingsRequest", () => new DeleteAlarmSettingsRequest() },
                       { "DeleteAlarmSettingsResponse", () => new DeleteAlarmSettingsResponse() },
                       { "GetAlarmSettingsRequest", () => new GetAlarmSettingsRequest() },
                       { "AmActTimeDiffAlarmSettingsData", () => new AmActTimeDiffAlarmSettingsData() },
                       { "AmCommErrorAlarmSettingsData", () => new AmCommErrorAlarmSettingsData() },
                       { "AmDatapointAlarmSettings", () => new AmDatapointAlarmSettings() },
                       { "AmDatapointAlarmSettingsProperties", () => new AmDatapointAlarmSettingsProperties() },
                       { "AmDatapointGenericAlarmSettingsData", () => new AmDatapointGenericAlarmSettingsData() },
                       { "AmDatapointIdentification", () => new AmDatapointIdentification() },
                       { "77b51a3e-fce6-4f50-aae7-45a1bd1839cc", () => new AmDateTimeInputOutputAlarmSettingsData() },
                       { "AmDefaultMappingState", () => new AmDefaultMappingState() },
                       { "2f04d90c-ee95-4cb6-b945-146e33021945", () => new AmDiscreteInputAlarmSettingsData() },
                       { "d6129fe9-4c9b-4693-8e86-b9b3c29f3144", () => new AmDiscreteOutputAlarmSettingsData() },
                       { "0d8c784c-e7c6-40f9-9833-10d91631526d", () => new AmLinearAnalogInputAlarmSettingsData() },
                       { "7b14a032-933b-400a-a7e6-f044274a0111", () => new AmLinearAnalogOutputAlarmSettingsData() },
                       { "74289ddd-b06f-408c-9af3-48e3499a4ba1", () => new AmSimpleAnalogInputAlarmSettingsData() },
                       { "ffdebc6e-11fc-4bcb-949d-04c05dabc6d5", () => new AmSimpleAnalogOutputAlarmSettingsData() },
                       { "AmStateMapping", () => new AmStateMapping() },
                       { "AmStateMappings", () => new AmStateMappings() },
                       { "AmStringInputAlarmSettingsAlarmStringRecord", () => new AmStringInputAlarmSettingsAlarmStringRecord() },
                       { "8f715691-f7d9-4007-8852-ea4f38ea9411", () => new AmStringInputAlarmSettingsData() },
                       { "b5de23ca-019d-4fcf-95a7-92ce6857658d", () => new AmTimeSpanInputOutputAlarmSettingsData() },
                       { "AmUnknownMappingState", () => new AmUnknownMappingState() },
                       { "ResetAlarmSettingsRequest", () => new ResetAlarmSettingsRequest() },
                       { "ResetAlarmSettingsResponse", () => new ResetAlarmSettingsResponse() },
                       { "UpdateAlarmSettingsRequest", () => new UpdateAlarmSettingsRequest() },
                       { "UpdateAlarmSettingsResponse", () => new UpdateAlarmSettingsResponse() },
                       { "ReloadProjectDataRequest", () => new ReloadProjectDataRequest() },
                       { "ReloadProjectDataResponse", () => new ReloadProjectDataResponse() },
                       { "ReloadProjectPropertiesRequest", () => new ReloadProjectPropertiesRequest() },
                       { "ReloadProjectPropertiesResponse", () => new ReloadProjectPropertiesResponse() },
                       { "StartProjectRequest", () => new StartProjectRequest() },
                       { "StartProjectResponse", () => new StartProjectResponse() },
                       { "StopProjectRequest", () => new StopProjectRequest() },
                       { "StopProjectResponse", () => new StopProjectResponse() },
                       { "UnloadProjectRequest", () => new UnloadProjectRequest() },
                       { "UnloadProjectResponse", () => new UnloadProjectResponse() },
                   };
        }

        /// <summary>
        /// Only these two enum types can be resolved by alias. Each alias here equals the type's
        /// own name.
        /// </summary>
        private static Dictionary<string, System.Type> GetApiModelEnumTypes()
        {
            return new Dictionary<string, System.Type>
                   {
                       { "AmStateMappingType", typeof(AmStateMappingType) },
                       { "AmUnknownMappingStateType", typeof(AmUnknownMappingStateType) },
                   };
        }
    }
}
