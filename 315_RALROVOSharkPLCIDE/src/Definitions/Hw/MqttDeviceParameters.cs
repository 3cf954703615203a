/*
 * Declares the MQTT settings a device stores in the project document: client name, user and
 * password, keep-alive and QoS timeouts, session expiry, default QoS, and three subscription
 * flags. Each setting is a static property definition tagged with Definition and ItemDefinition
 * for this type, and each is flagged Configurable and StoreInDocument. The settings are not fields
 * on the instance, so a value is read or written through its definition against a target object.
 * DefiningProtocol ties the whole set to the shared MqttProtocol.Key instance.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class MqttDeviceParameters : DeviceParameters
    {
        /// <summary>
        /// Returns the shared static MqttProtocol instance, so every MqttDeviceParameters object
        /// reports the same protocol object.
        /// </summary>
        public override Protocol DefiningProtocol => MqttProtocol.Key;

        /// <summary>
        /// The client name has no default value (null), so an unset device has no client name
        /// stored.
        /// </summary>
        [Definition(typeof(MqttDeviceParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<string> ClientNameProperty = PropertyDefinitions.DefineSimple<string>(
            "Device.Mqtt.ClientNameProperty", null, null, PropertyFlags.Configurable | PropertyFlags.StoreInDocument);
        
        /// <summary>
        /// The user name defaults to null, the same as the client name.
        /// </summary>
        [Definition(typeof(MqttDeviceParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<string> UserProperty = PropertyDefinitions.DefineSimple<string>(
            "Device.Mqtt.User", null, null, PropertyFlags.Configurable | PropertyFlags.StoreInDocument);
        
        /// <summary>
        /// The password uses the same flags as the other settings, so it is kept in the document
        /// along with them.
        /// </summary>
        [Definition(typeof(MqttDeviceParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<string> PasswordProperty = PropertyDefinitions.DefineSimple<string>(
            "Device.Mqtt.Password", null, null, PropertyFlags.Configurable | PropertyFlags.StoreInDocument);
        
        /// <summary>
        /// The keep-alive timeout defaults to 60 seconds.
        /// </summary>
        [Definition(typeof(MqttDeviceParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<TimeSpan> KeepAliveTimeoutProperty = PropertyDefinitions.DefineSimple(
            "Device.Mqtt.KeepAliveTimeout", 
            TimeSpan.FromSeconds(60), 
            null, PropertyFlags.Configurable | PropertyFlags.StoreInDocument);
        
        /// <summary>
        /// The QoS timeout is a separate setting from keep-alive, though both default to 60
        /// seconds.
        /// </summary>
        [Definition(typeof(MqttDeviceParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<TimeSpan> QoSTimeoutProperty = PropertyDefinitions.DefineSimple(
            "Device.Mqtt.QoSTimeout", 
            TimeSpan.FromSeconds(60), 
            null, PropertyFlags.Configurable | PropertyFlags.StoreInDocument);
        
        /// <summary>
        /// Defaults to zero seconds. Under MQTT 5, a session expiry interval of zero ends the
        /// session when the connection closes, if the value is sent to the broker as is.
        /// </summary>
        [Definition(typeof(MqttDeviceParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<TimeSpan> SessionExpiryIntervalProperty = PropertyDefinitions.DefineSimple(
            "Device.Mqtt.SessionExpiryInterval", 
            TimeSpan.FromSeconds(0), 
            null, PropertyFlags.Configurable | PropertyFlags.StoreInDocument);
        
        /// <summary>
        /// MqttGroupParameters declares its own QoS property, with the same AtMostOnce default.
        /// </summary>
        [Definition(typeof(MqttDeviceParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<MqttQoS> QoSProperty = PropertyDefinitions.DefineSimple<MqttQoS>(
            "Device.Mqtt.QoS",
            MqttQoS.AtMostOnce,
            null,
            PropertyFlags.Configurable | PropertyFlags.StoreInDocument);
        
        /// <summary>
        /// Retain-as-published, retain handling (default AlwaysSend) and no-local (default false)
        /// are named after the MQTT 5 subscription options.
        /// </summary>
        [Definition(typeof(MqttDeviceParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<bool> RetainAsPublishedProperty = PropertyDefinitions.DefineSimple(
            "Device.Mqtt.RetainAsPublished", 
            false, 
            null, 
            PropertyFlags.Configurable | PropertyFlags.StoreInDocument);
        
        [Definition(typeof(MqttDeviceParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<MqttRetainHandling> RetainHandlingProperty = PropertyDefinitions.DefineSimple(
            "Device.Mqtt.RetainHandling", 
            MqttRetainHandling.AlwaysSend, 
            null, 
            PropertyFlags.Configurable | PropertyFlags.StoreInDocument);
        
        [Definition(typeof(MqttDeviceParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<bool> NoLocalProperty = PropertyDefinitions.DefineSimple(
            "Device.Mqtt.NoLocal", 
            false, 
            null, 
            PropertyFlags.Configurable | PropertyFlags.StoreInDocument);
        
        /// <summary>
        /// Nothing is set up here; an unset value falls back to the default given in its property
        /// definition.
        /// </summary>
        public MqttDeviceParameters()
        {
        }
    }
}
