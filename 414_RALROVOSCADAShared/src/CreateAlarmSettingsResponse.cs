/*
 * Has no members, so HasAnySubValue is fixed at false and Reduce returns NoValue. The branch that
 * creates a new instance is reached only if a subclass overrides HasAnySubValue.
 */
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class CreateAlarmSettingsResponse : IReducible<CreateAlarmSettingsResponse>
    {
        public virtual bool HasAnySubValue => false;

        public virtual NullableStruct<CreateAlarmSettingsResponse> Reduce()
        {
            if (HasAnySubValue)
            {
                return new CreateAlarmSettingsResponse();
            }
            return NullableStruct<CreateAlarmSettingsResponse>.NoValue;
        }
    }
}
