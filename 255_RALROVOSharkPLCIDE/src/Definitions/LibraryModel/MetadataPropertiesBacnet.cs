/*
 * Groups BACnet data point kinds into input, output and value sets, and defines the BACnet
 * metadata stored on variable model items. That metadata covers the assignment list, data point
 * type, name, alarm point, polarity and state mappings. All six properties are registered for the
 * library.metadata.vmodel definition, so they share one owner kind.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    public static class MetadataPropertiesBacnet
    {
        /// <summary>
        /// Each set holds the analog, binary and multistate kind of one object category. NotSet
        /// belongs to none of the sets, so membership tests for it return false in all three.
        /// </summary>
        public static readonly HashSet<BacnetDataPointType> InputTypes = new HashSet<BacnetDataPointType> {
            BacnetDataPointType.AnalogInput,
            BacnetDataPointType.BinaryInput,
            BacnetDataPointType.MultistateInput
        };

        public static readonly HashSet<BacnetDataPointType> OutputTypes = new HashSet<BacnetDataPointType> {
            BacnetDataPointType.AnalogOutput,
            BacnetDataPointType.BinaryOutput,
            BacnetDataPointType.MultistateOutput
        };

        public static readonly HashSet<BacnetDataPointType> ValueTypes = new HashSet<BacnetDataPointType> {
            BacnetDataPointType.AnalogValue,
            BacnetDataPointType.BinaryValue,
            BacnetDataPointType.MultistateValue
        };

        /// <summary>
        /// The default is an empty array, not null, so an item with no assignments still yields an
        /// array to iterate.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        public static readonly PropertyDefinitionBase<BacnetVariableInstance[]> BacnetVariableInstancesProperty =
            PropertyDefinitions.DefineSimple("Library.Metadata.Bacnet.BacnetVariableInstances", new BacnetVariableInstance[0]);

        /// <summary>
        /// NotSet is the default, so an item with no chosen type falls into none of the input,
        /// output or value sets above.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        public static readonly PropertyDefinitionBase<BacnetDataPointType> DataPointTypeProperty =
            PropertyDefinitions.DefineSimple("Library.Metadata.Bacnet.BacnetDataPointType", BacnetDataPointType.NotSet);

        /// <summary>
        /// Both the data point name and the alarm point reference default to null.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        public static readonly PropertyDefinitionBase<string> DataPointNameProperty =
            PropertyDefinitions.DefineSimple<string>("Library.Metadata.Bacnet.BacnetDataPointName", null);

        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        public static readonly PropertyDefinitionBase<VariableModelReference> AlarmPointProperty =
            PropertyDefinitions.DefineSimple<VariableModelReference>("Library.Metadata.Bacnet.BacnetAlarmPoint", null);

        /// <summary>
        /// Polarity defaults to Normal.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        public static readonly PropertyDefinitionBase<BacnetPolarity> PolarityProperty =
            PropertyDefinitions.DefineSimple<BacnetPolarity>("Library.Metadata.Bacnet.BacnetPolarity", BacnetPolarity.Normal);

        /// <summary>
        /// State mappings default to the shared StateMappings.Default value.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        public static readonly PropertyDefinitionBase<StateMappings> StateMappingsProperty =
            PropertyDefinitions.DefineSimple<StateMappings>("Library.Metadata.Bacnet.StateMappings", StateMappings.Default);
    }
}
