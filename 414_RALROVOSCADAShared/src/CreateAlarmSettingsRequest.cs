/*
 * Carries an optional datapoint identification and an optional alarm settings properties object.
 * HasAnySubValue is true if either one reports a sub-value. Reduce then rebuilds the request from
 * both reduced members; otherwise it returns NoValue, so a request with neither member set reduces
 * to NoValue.
 */
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class CreateAlarmSettingsRequest : IReducible<CreateAlarmSettingsRequest>
    {
        public virtual NullableStruct<AmDatapointIdentification> Id {get; set;}

        public virtual NullableStruct<AmDatapointAlarmSettingsProperties> Properties {get; set;}

        public virtual bool HasAnySubValue => Id.HasAnySubValue || Properties.HasAnySubValue;

        public virtual NullableStruct<CreateAlarmSettingsRequest> Reduce()
        {
            if (HasAnySubValue)
            {
                return new CreateAlarmSettingsRequest
                {
                    Id = this.Id.Reduce(),
                    Properties = this.Properties.Reduce()
                };
            }
            return NullableStruct<CreateAlarmSettingsRequest>.NoValue;
        }
    }
}
