/*
 * Declares the four optional alarm setting values, each wrapped in NullableStruct, and the
 * reduction logic. HasAnySubValue is true as soon as any one of them reports a sub-value. Reduce
 * then builds a fresh instance from each property's own Reduce, and when none has a sub-value the
 * whole object collapses to NoValue.
 */
using System;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class AmTimeSpanInputOutputAlarmSettingsData : AmAbstractAlarmSettingsData, IReducible<AmTimeSpanInputOutputAlarmSettingsData>
    {
        public virtual NullableStruct<TimeSpan> LAlr {get; set;}

        public virtual NullableStruct<TimeSpan> HAlr {get; set;}

        public virtual NullableStruct<bool> LAlrAct {get; set;}

        public virtual NullableStruct<bool> HAlrAct {get; set;}

        /// <summary>
        /// Looks only at the four properties declared here, not at anything inherited from
        /// AmAbstractAlarmSettingsData.
        /// </summary>
        public virtual bool HasAnySubValue => LAlr.HasAnySubValue || HAlr.HasAnySubValue || LAlrAct.HasAnySubValue || HAlrAct.HasAnySubValue;

        public virtual NullableStruct<AmTimeSpanInputOutputAlarmSettingsData> Reduce()
        {
            if (HasAnySubValue)
            {
                return new AmTimeSpanInputOutputAlarmSettingsData
                {
                    LAlr = this.LAlr.Reduce(),
                    HAlr = this.HAlr.Reduce(),
                    LAlrAct = this.LAlrAct.Reduce(),
                    HAlrAct = this.HAlrAct.Reduce()
                };
            }
            return NullableStruct<AmTimeSpanInputOutputAlarmSettingsData>.NoValue;
        }
    }
}
