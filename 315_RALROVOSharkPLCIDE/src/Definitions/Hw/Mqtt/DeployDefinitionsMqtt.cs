/*
 * Declares one constant: the MQTT executable image section version, as a byte.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Hw.Mqtt
{
    public static class DeployDefinitionsMqtt
    {
        public const byte ExecutableImageMqttSectionVersion = 0x01;
    }
}
