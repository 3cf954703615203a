using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared;

public partial class AmDatapointGenericAlarmSettingsData:
    IStjSerializable,
    IReducible<AmDatapointGenericAlarmSettingsData>
{
    public virtual NullableStruct<AmActTimeDiffAlarmSettingsData> ActTimeDiff { get; set; }

    public virtual NullableStruct<AmCommErrorAlarmSettingsData> CommError { get; set; }

    public virtual bool HasAnySubValue =>
        ActTimeDiff.HasAnySubValue ||
        CommError.HasAnySubValue;

    public virtual NullableStruct<AmDatapointGenericAlarmSettingsData> Reduce()
    {
        return HasAnySubValue ? new AmDatapointGenericAlarmSettingsData()
        {
            ActTimeDiff = ActTimeDiff.Reduce(),
            CommError = CommError.Reduce()
        } : NullableStruct<AmDatapointGenericAlarmSettingsData>.NoValue;
    }
}
