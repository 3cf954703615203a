/*
 * Exports the MQTT driver licence feature, keyed "mqtt" with a translated display name, for MEF
 * composition.
 */
using System.ComponentModel.Composition;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.LicenceModel
{
    public static class LicenceFeaturesMqtt
    {
        [Export]
        public static readonly LicenceFeature MqttDriver = new LicenceFeature(
        "mqtt",
        GT._("MQTT"));
    }
}
