using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared;

public partial class AmLinearAnalogOutputAlarmSettingsData:
    AmAbstractAlarmSettingsData,
    IStjSerializable,
    IReducible<AmLinearAnalogOutputAlarmSettingsData>
{
    public virtual NullableStruct<double> LAlr { get; set; }

    public virtual NullableStruct<double> HAlr { get; set; }

    public virtual NullableStruct<bool> LAlrAct { get; set; }

    public virtual NullableStruct<bool> HAlrAct { get; set; }

    public virtual bool HasAnySubValue =>
        LAlr.HasAnySubValue ||
        HAlr.HasAnySubValue ||
        LAlrAct.HasAnySubValue ||
        HAlrAct.HasAnySubValue;

    public virtual NullableStruct<AmLinearAnalogOutputAlarmSettingsData> Reduce()
    {
        return HasAnySubValue ? new AmLinearAnalogOutputAlarmSettingsData()
        {
            LAlr = LAlr.Reduce(),
            HAlr = HAlr.Reduce(),
            LAlrAct = LAlrAct.Reduce(),
            HAlrAct = HAlrAct.Reduce()
        } : NullableStruct<AmLinearAnalogOutputAlarmSettingsData>.NoValue;
    }
}
