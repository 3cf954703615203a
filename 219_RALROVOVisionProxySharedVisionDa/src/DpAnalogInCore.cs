/*
 * Serializable data point core that differs from DPCore only by reporting the analog-input core
 * class.
 */
namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared;

    [SerializationGuid("4EAA2DAF-70CD-4b2c-9290-EA4F8D0EDCC7")]
    public class DpAnalogInCore :
        DPCore
    {
#region Constructors

        public DpAnalogInCore()
        {
        }

#endregion

#region Properties

        /// <summary>
        /// Fixed per type, so every instance reports CC_RC_ANALOG_IN.
        /// </summary>
        public override DPCore.CORE_CLASS CoreClass
        {
            get { return DPCore.CORE_CLASS.CC_RC_ANALOG_IN; }
        }

#endregion
    }
}
