/*
 * Compares two probes by their target PLC reference and their variable reference, deferring to
 * each reference's own Equals and GetHashCode. Nulls are matched by identity, both for the probes
 * and for their references: two nulls count as equal and a single null as unequal.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.HistoryModel
{
    public sealed class VariableProbeEqualityComparer : IEqualityComparer<VariableProbe>
    {
        /// <summary>
        /// The comparer holds no state, so this one shared instance serves every caller.
        /// </summary>
        public static readonly VariableProbeEqualityComparer Current = new VariableProbeEqualityComparer();

        /// <summary>
        /// XORs the two reference hashes, using 0 for a null reference.
        /// </summary>
        public int GetHashCode(VariableProbe probe) => (probe.VariableRef?.GetHashCode() ?? 0) ^ (probe.TargetPlcRef?.GetHashCode() ?? 0);

        public bool Equals(VariableProbe a, VariableProbe b)
        {
            // The object cast forces a reference comparison and bypasses any == operator defined
            // on VariableProbe.
            if ((object)a == b)
                return true;

            if (a is null || b is null)
                return (object)a == b;

            // compare target PLC
            {
                var aTargetPlc = a.TargetPlcRef;
                var bTargetPlc = b.TargetPlcRef;

                if (aTargetPlc is null || bTargetPlc is null)
                {
                    // At least one reference is null here. A null on only one side ends the
                    // comparison, while two nulls fall through to the variable check.
                    if ((object)bTargetPlc != aTargetPlc)
                        return false;
                }
                else if (!aTargetPlc.Equals(bTargetPlc))
                    return false;
            }

            // compare variable reference
            {
                var aVarRef = a.VariableRef;
                var bVarRef = b.VariableRef;

                if ((object)aVarRef == bVarRef)
                    return true;

                if (aVarRef is null || bVarRef is null)
                    return false;

                return aVarRef.Equals(bVarRef);
            }
        }
    }// VariableProbeEqualityComparer
}// namespace RALROVO.SharkPLC.IDE.Definitions.HistoryModel
