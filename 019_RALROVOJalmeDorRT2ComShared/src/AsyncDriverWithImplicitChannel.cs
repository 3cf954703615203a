using RALROVO.Core.Persistence.Serialization;
using System.Linq;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    /// <summary> Abstract class, base for asynchronous drivers without channel class - driver and channel interaction are implicit and hard-coded.
    /// They are only base classes and a real driver should derive from it.
    /// </summary>
    /// <typeparam name="DT">Device type.</typeparam>
    /// <typeparam name="RGT">Read group type.</typeparam>
    /// <typeparam name="RGET">Read group element type.</typeparam>
    /// <typeparam name="WET">Write element type.</typeparam>
    public abstract class AsyncDriverWithImplicitChannel<DT, RGT, RGET, WET> : AsyncDriver<DT, RGT, RGET, WET>
        where DT : Device<RGT, RGET, WET>
        where RGT : ReadGroup<RGET>
        where RGET : ReadElement
        where WET : WriteElement
    {
        /// <summary>
        /// This adds nothing to AsyncDriver. The derived driver talks to the hardware directly
        /// inside ReadFromDevice and WriteToDevice.
        /// </summary>
        public AsyncDriverWithImplicitChannel()
        {
        }
    }
}
