/*
 * Abstract common base for this driver's read groups, so that the device and driver can hold value
 * and diagnostics groups under one element type.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SplcNative
{    
    public abstract class SplcReadGroup : ReadGroup<SplcReadElement>
    {
        public SplcReadGroup()
            :
            base()
        {            
        }

        public SplcReadGroup(TimeSpan updatePeriod)
            :
            base(updatePeriod)
        {            
        }
    }
}
