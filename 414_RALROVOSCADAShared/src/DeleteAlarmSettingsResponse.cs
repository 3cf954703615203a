/*
 * With no members, HasAnySubValue is false unless a subclass overrides it, so Reduce returns
 * NoValue and does not reach the new-instance branch.
 */
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class DeleteAlarmSettingsResponse : IReducible<DeleteAlarmSettingsResponse>
    {
        public virtual bool HasAnySubValue => false;

        public virtual NullableStruct<DeleteAlarmSettingsResponse> Reduce()
        {
            if (HasAnySubValue)
            {
                return new DeleteAlarmSettingsResponse();
            }
            return NullableStruct<DeleteAlarmSettingsResponse>.NoValue;
        }
    }
}
