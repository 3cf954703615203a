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
      Normal = 4
    }
}
