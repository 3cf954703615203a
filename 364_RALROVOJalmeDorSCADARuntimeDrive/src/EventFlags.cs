using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// event flags
    /// </summary>
    [Flags]
    public enum EventFlags
    {
      /// <summary>
      /// Powers of two so states combine: OffNormal | Normal is 5.
      /// </summary>
      OffNormal = 1, 
      Fault = 2, 
      Normal = 4,
        // The names the BACnet driver (031) uses.
        ACKED_TO_OFFNORMAL = OffNormal, ACKED_TO_FAULT = Fault, ACKED_TO_NORMAL = Normal

    }
}
