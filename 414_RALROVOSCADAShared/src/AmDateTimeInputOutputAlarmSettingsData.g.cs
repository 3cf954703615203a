using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
using System.Text.Json;
using System;

namespace RALROVO.SCADA.Shared;

public partial class AmDateTimeInputOutputAlarmSettingsData:
    AmAbstractAlarmSettingsData,
    IStjSerializable,
    IReducible<AmDateTimeInputOutputAlarmSettingsData>
{
    public virtual NullableStruct<TimeSpan> AlarmDifferenceLimit { get; set; }

    public virtual bool HasAnySubValue =>
        AlarmDifferenceLimit.HasAnySubValue;

    public virtual NullableStruct<AmDateTimeInputOutputAlarmSettingsData> Reduce()
    {
        return HasAnySubValue ? new AmDateTimeInputOutputAlarmSettingsData()
        {
            AlarmDifferenceLimit = AlarmDifferenceLimit.Reduce()
        } : NullableStruct<AmDateTimeInputOutputAlarmSettingsData>.NoValue;
    }
}
