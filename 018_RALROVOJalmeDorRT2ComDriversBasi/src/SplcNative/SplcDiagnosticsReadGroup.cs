/*
 * A read group type; SplcNativeDriver looks for it on the first device and fills it from its own
 * counters instead of sending a device request.
 */
using System;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SplcNative
{
    [Core.Persistence.Serialization.SerializationGuid("8055D7E2-9798-4D8C-BD47-9D35AB67005F")]
    public class SplcDiagnosticsReadGroup : SplcReadGroup
    {
        public SplcDiagnosticsReadGroup()
            :
            base() 
        {            
        }

        public SplcDiagnosticsReadGroup(TimeSpan updatePeriod)
            :
            base(updatePeriod)
        {            
        }
    }
}
