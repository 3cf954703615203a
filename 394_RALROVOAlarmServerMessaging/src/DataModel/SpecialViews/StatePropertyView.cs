/*
 * Shows a state mask of targets as four tri-state flags: Active, Acknowledged, Memory and Ok. Each
 * flag maps to one State bit, true meaning the bit must be on, false that it must be off, and null
 * that it is not constrained. Reading up copies the first target's ActiveBits and NonActiveBits
 * into the flags; every flag setter then rebuilds both masks and writes them to all targets. The
 * targets must implement IStatePropertyTarget, as each cast assumes.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.Core.Collections.Tree;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.AlarmServer.Messaging.DataModel.HelperClasses;

namespace RALROVO.AlarmServer.Messaging.DataModel.SpecialViews
{
    public class StatePropertyView : PropertyViewBase
    {
        private Boolean? m_Ok;
        public Boolean? Ok
        {
            get { return m_Ok; }
            set
            {
                // Each setter writes both masks down immediately, so loading four flags in
                // SetStateToLocalValues also triggers four downward writes.
                m_Ok = value;
                RaisePropertyChanged("Ok");
                InvokePropagateValueDown();
            }
        }

        private Boolean? m_Acknowledged;
        public Boolean? Acknowledged
        {
            get { return m_Acknowledged; }
            set
            {
                m_Acknowledged = value;
                RaisePropertyChanged("Acknowledged");
                InvokePropagateValueDown();
            }
        }

        private Boolean? m_Active;
        public Boolean? Active
        {
            get { return m_Active; }
            set
            {
                m_Active = value;
                RaisePropertyChanged("Active");
                InvokePropagateValueDown();
            }
        }

        private Boolean? m_Memory;
        public Boolean? Memory
        {
            get { return m_Memory; }
            set
            {
                m_Memory = value;
                RaisePropertyChanged("Memory");
                InvokePropagateValueDown();
            }
        }

        /// <summary>
        /// Reads the view info from the ActiveBits property of each target's type and returns the
        /// result for the last target, or null when there are no targets.
        /// </summary>
        public override object PropertyViewInfo
        {
            get { 
                PropertyViewInfo o = null;
                foreach (var target in TargetObjects)
                {
                    o = PropertyViewInfoAttribute.GetPropertyViewInfoFor(((IStatePropertyTarget)target).GetType().GetProperty("ActiveBits"));
                }
                return o;
            }
        }
        

        public override IPropertyViewRules Rules
        {
            get { return null; }
        }

        /// <summary>
        /// Both masks go to every target; a flag left null appears in neither mask.
        /// </summary>
        protected override void PropagateValueDownCore(IEnumerable<object> targets)
        {
            State bits = GetStateFromLocalValues(true);
            State nonBits = GetStateFromLocalValues(false);

            foreach (var target in targets)
            {
                ((IStatePropertyTarget)target).ActiveBits = bits;
                ((IStatePropertyTarget)target).NonActiveBits = nonBits;
            }
        }

        /// <summary>
        /// Only the first target is read, because of the break; other targets' masks are not
        /// compared or merged.
        /// </summary>
        protected override void PropagateValueUpCore(IEnumerable<object> targets)
        {
            foreach (var o in targets)
            {
                SetStateToLocalValues(((IStatePropertyTarget)o).ActiveBits, ((IStatePropertyTarget)o).NonActiveBits);
                break;
            }
        }

        /// <summary>
        /// No single property name is bound, so an empty name is passed and the flags are loaded
        /// from the targets right away.
        /// </summary>
        public StatePropertyView(IEnumerable<object> target):base(String.Empty, target)
        {
            InvokePropagateValueUp();
        }

        /// <summary>
        /// With param true, collects the bits whose flag is true; with false, those whose flag is
        /// false. Example: Active true, Ok false, the rest null gives Active for true and Ok for
        /// false, with Acknowledged and Memory in neither.
        /// </summary>
        private State GetStateFromLocalValues(Boolean param)
        {
            State o = State.Unknown;
            State[] states = new State[]{State.Active, State.Acknowledged, State.Memory, State.Ok};
            // This order must match the states array, as in SetStateToLocalValues. Reordering one
            // array without the other swaps the two bits.
            Boolean?[] values = new Boolean?[] {Active, Acknowledged, Memory, Ok};

            for (int i = 0; i < 4; i++)
            {
                if (values[i].HasValue)
                {
                    if ((param && values[i].Value) || (!param && !values[i].Value))
                    {
                        o |= states[i];
                    }
                }
            }

            return o;
        }

        private void SetStateToLocalValues(State activebits, State nonActiveBits)
        {
            State[] statesEnum = new State[]{State.Active, State.Acknowledged, State.Memory, State.Ok};
            Boolean?[] statesBool = new Boolean?[4];

            for (int i = 0; i < 4; i++)
            {
                // A bit set in activebits wins even if the same bit is also set in nonActiveBits.
                if ((activebits & statesEnum[i]) > 0)
                {//on
                    statesBool[i] = true;
                }
                else if ((nonActiveBits & statesEnum[i]) > 0)
                {//off
                    statesBool[i] = false;
                }
                else
                {//not defined
                    statesBool[i] = null;
                }
            }

            // Indices follow statesEnum, as in GetStateFromLocalValues.
            Acknowledged = statesBool[1];
            Active = statesBool[0];
            Memory = statesBool[2];
            Ok = statesBool[3];
        }

        /// <summary>
        /// No validation applies; zero is returned for every combination of flags.
        /// </summary>
        protected override int ValidateValueCore()
        {
            return 0;
        }
    }
}
