/*
 * Holds the four optional fields of AmUnknownMappingState as NullableStruct values. HasAnySubValue
 * reports whether any field carries a sub-value. Reduce returns a new instance built from each
 * field's reduced form, or NoValue when no field has one, so an entirely empty state reduces to
 * NoValue instead of an instance.
 */
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class AmUnknownMappingState : IReducible<AmUnknownMappingState>
    {
        public virtual NullableStruct<string> Id {get; set;}

        public virtual NullableStruct<string> Text {get; set;}

        public virtual NullableStruct<AmUnknownMappingStateType> Show {get; set;}

        public virtual NullableStruct<bool> AlarmState {get; set;}

        public virtual bool HasAnySubValue => Id.HasAnySubValue || Text.HasAnySubValue || Show.HasAnySubValue || AlarmState.HasAnySubValue;

        public virtual NullableStruct<AmUnknownMappingState> Reduce()
        {
            if (HasAnySubValue)
            {
                return new AmUnknownMappingState
                {
                    Id = this.Id.Reduce(),
                    Text = this.Text.Reduce(),
                    Show = this.Show.Reduce(),
                    AlarmState = this.AlarmState.Reduce()
                };
            }
            return NullableStruct<AmUnknownMappingState>.NoValue;
        }
    }
}
