/*
 * Wraps one optional datapoint identification. HasAnySubValue mirrors Id's. Reduce returns a new
 * request holding the reduced Id when Id has a sub-value, and NoValue otherwise.
 */
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class DeleteAlarmSettingsRequest : IReducible<DeleteAlarmSettingsRequest>
    {
        public virtual NullableStruct<AmDatapointIdentification> Id {get; set;}

        public virtual bool HasAnySubValue => Id.HasAnySubValue;

        public virtual NullableStruct<DeleteAlarmSettingsRequest> Reduce()
        {
            if (HasAnySubValue)
            {
                return new DeleteAlarmSettingsRequest
                {
                    Id = this.Id.Reduce()
                };
            }
            return NullableStruct<DeleteAlarmSettingsRequest>.NoValue;
        }
    }
}
