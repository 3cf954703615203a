/*
 * Registers, through MEF exports, two TimeSpan validators for MQTT device parameters and a
 * property-grid rules part for items of definition "device". The validators check the QoS and
 * keep-alive timeouts, while the rules generator adds no custom rules for any property.
 */
using System;
using System.ComponentModel.Composition;

using RALROVO.Core.Gettext;
using RALROVO.Core.JPath;
using RALROVO.Core.Extensions;

using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;

using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Validation;


namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    public static class PropertyGridRulesDeviceMqtt
    {
        /// <summary>
        /// Rejects zero and negative spans, so the QoS timeout must be greater than zero.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(MqttDeviceParameters))]
        private static readonly PropertyValueValidatorBase<TimeSpan> m_QosTimeoutValidator =
                new ValidatorImplementation<TimeSpan>(MqttDeviceParameters.QoSTimeoutProperty,
                                                       (target, value) => (value.Ticks) > 0 ? ValidationResult.OK : ValidationResult.CreateError("Value must be greater than zero."));

        /// <summary>
        /// Accepts spans of at least two whole seconds: 2 s passes, while 1.5 s (TotalSeconds 1.5)
        /// is rejected with the error message.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(MqttDeviceParameters))]
        private static readonly PropertyValueValidatorBase<TimeSpan> m_KeepAliveTimeoutValidator =
                new ValidatorImplementation<TimeSpan>(MqttDeviceParameters.KeepAliveTimeoutProperty,
                                                       (target, value) => (value.TotalSeconds) >= 2 ? ValidationResult.OK : ValidationResult.CreateError("Value must be at least 2 seconds"));


        /// <summary>
        /// Exported as the property-grid part for the "device" definition, so device items get
        /// their grid rules from the generator below.
        /// </summary>
        [ItemDefinition, Definition("device")]
        private static SimplePropertyGridPart m_MqttDeviceRules = new PropertyGridRulesGeneratorDeviceMqtt();

        public class PropertyGridRulesGeneratorDeviceMqtt : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Ignores the property and targets entirely, so each device property falls back to the
            /// default behaviour of empty rules.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                return EmptyRules<T>();
            }
        }
    }
}
