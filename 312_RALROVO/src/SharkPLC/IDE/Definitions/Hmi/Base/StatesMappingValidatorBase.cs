/*
 * Checks a set of HMI state mappings against the variable types it will be compared with,
 * returning the first problem as a StatesMappingErrorInfo or null. Validate runs the duplicate,
 * range and non-integer checks in that order. Each check is virtual, so subclasses can change it.
 * A null mapping set passes all three checks.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    public class StatesMappingValidatorBase<TMapping, TMappings> where TMapping : HmiStateMapping where TMappings : HmiStateMappingsBase<TMapping>
    {
        protected StatesMappingValidatorBase()
        {
        }

        public virtual StatesMappingErrorInfo Validate(TMappings stateMappings, IEnumerable<Type> valueTypes)
        {
            var dups = FindDuplicateValue(stateMappings);
            if (dups != null)
            {
                return dups;
            }

            // Types are tried in the given order, and only the first range error reported is
            // returned.
            var limits = valueTypes.Select(vt => FindOutOfRangeValue(stateMappings, vt)).Where(err => err != null).FirstOrDefault();
            if (limits != null)
            {
                return limits;
            }

            var decimalAllowed = FindNonIntegerValue(stateMappings, valueTypes);
            if (decimalAllowed != null)
            {
                return decimalAllowed;
            }

            return null;
        }

        public virtual StatesMappingErrorInfo FindNonIntegerValue(TMappings stateMappings, IEnumerable<Type> valueTypes)
        {
            // Applies only when at least one type is integer or boolean; the IsBoolTPG check here
            // has no counterpart in FindOutOfRangeValue.
            if (stateMappings == null || !valueTypes.Any(type => (type.IsIntegerVariableType() || type.IsBoolVariableType() || type.IsIntTPG() || type.IsBoolTPG())))
            {
                return null;
            }

            // Value % 1 is non-zero for fractional values: 2.5 gives 0.5 and is reported, while
            // 3.0 gives 0 and is not.
            var nonIntVals = stateMappings.Where(mapping => (mapping.Value % 1M) != 0M);
            if (nonIntVals.Any())
            {
                // Entries are described by mapping.ToString() rather than by Text.
                return StatesMappingErrorInfo.CreateNonDecimalValueError(
                    nonIntVals.Select(mapping => mapping.ToString())
                );
            }

            return null;
        }

        public virtual StatesMappingErrorInfo FindDuplicateValue(TMappings stateMappings)
        {
            if (stateMappings == null || stateMappings.Count() <= 1)
                return null;
            // Values 1, 2, 1 form a group for 1 with count 2 and both texts; only the first such
            // group in GroupBy order is reported.
            return stateMappings
                       .GroupBy(sm => sm.Value)
                       .Where(g => g.Count() > 1)
                       .Select(g => StatesMappingErrorInfo.CreateDuplicateValueError(g.Key, g.Count(), g.Select(sm => sm.Text)))
                       .FirstOrDefault();
        }

        public virtual StatesMappingErrorInfo FindOutOfRangeValue(TMappings stateMappings, Type valueType)
        {
            if (stateMappings == null)
                return null;
            if (stateMappings.Count() == 0)
                return null;
            if (valueType == null)
                return null;
            if (!valueType.IsIntegerVariableType() && !valueType.IsBoolVariableType() && !valueType.IsIntTPG())
                return null;

            var range = valueType.GetIntegerVariableTypeRange();
            // Bounds are inclusive and compared as double; with a range of 0 to 255, 256 is
            // reported and 255 is not.
            return stateMappings
                       .Where(m => (double)m.Value < range.Item1 || (double)m.Value > range.Item2)
                       .Select(m => StatesMappingErrorInfo.CreateOutOfRangeValueError(m.Value, m.Text, valueType, range.Item1, range.Item2)).FirstOrDefault();
        }

        public virtual bool IsWithinIntegerTypeRange(decimal value, Type type)
        {
            var range = type.GetIntegerVariableTypeRange();
            // Uses the same inclusive double comparison as FindOutOfRangeValue, for a single
            // value.
            return (double)value >= range.Item1 && (double)value <= range.Item2;
        }
    }
}
