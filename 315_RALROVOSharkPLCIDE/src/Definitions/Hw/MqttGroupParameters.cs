/*
 * Declares the MQTT settings for a group of data points: topic, payload template, QoS, content
 * type, a will flag and a retain flag. Each setting is a static property definition tagged for
 * this type, configurable and stored in the document. DefiningProtocol binds the group to
 * MqttProtocol.Key, and MatchParameterType names MqttDataPointParameters as the data point
 * parameter type that pairs with this group.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt;
using RALROVO.SharkPLC.IDE.Definitions.Processors;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class MqttGroupParameters : GroupParameters
    {
        public override Protocol DefiningProtocol => MqttProtocol.Key;
        /// <summary>
        /// Names MqttDataPointParameters as the parameter type paired with an MQTT group.
        /// </summary>
        public override Type MatchParameterType => typeof(MqttDataPointParameters);

        /// <summary>
        /// The topic defaults to null, so a new group has no topic until one is configured.
        /// </summary>
        [Definition(typeof(MqttGroupParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<string> TopicProperty = PropertyDefinitions.DefineSimple<string>(
            "Group.Mqtt.Topic", 
            null, 
            null, 
            PropertyFlags.Configurable | PropertyFlags.StoreInDocument);

        /// <summary>
        /// Holds a processor template object rather than plain text. It defaults to null, meaning
        /// no template is assigned.
        /// </summary>
        [Definition(typeof(MqttGroupParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<IProcessorTemplate> PayloadTemplateProperty = PropertyDefinitions.DefineSimple<IProcessorTemplate>(
            "Group.Mqtt.PayloadTemplate", 
            null,
            null,
            PropertyFlags.Configurable | PropertyFlags.StoreInDocument);

        /// <summary>
        /// This group-level QoS has the same key suffix and default as the device-level one, but a
        /// separate definition with a "Group." prefix.
        /// </summary>
        [Definition(typeof(MqttGroupParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<MqttQoS> QoSProperty = PropertyDefinitions.DefineSimple<MqttQoS>(
            "Group.Mqtt.QoS",
            MqttQoS.AtMostOnce,
            null,
            PropertyFlags.Configurable | PropertyFlags.StoreInDocument);
        
        /// <summary>
        /// The content type defaults to AsIs.
        /// </summary>
        [Definition(typeof(MqttGroupParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<MqttContentType> ContentTypeProperty = PropertyDefinitions.DefineSimple<MqttContentType>(
            "Group.Mqtt.ContentType",
            MqttContentType.AsIs,
            null,
            PropertyFlags.Configurable | PropertyFlags.StoreInDocument);
        
        /// <summary>
        /// The will flag defaults to false.
        /// </summary>
        [Definition(typeof(MqttGroupParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<bool> IsWillProperty = PropertyDefinitions.DefineSimple<bool>(
            "Group.Mqtt.IsWill",
            false,
            null,
            PropertyFlags.Configurable | PropertyFlags.StoreInDocument);
        
        /// <summary>
        /// The retain flag defaults to false.
        /// </summary>
        [Definition(typeof(MqttGroupParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<bool> RetainProperty = PropertyDefinitions.DefineSimple<bool>(
            "Group.Mqtt.Retain",
            false,
            null,
            PropertyFlags.Configurable | PropertyFlags.StoreInDocument);
    }
}
