/*
 * Describes the first problem found in a set of HMI state mappings; each static factory fills only
 * the fields that suit its error kind and leaves the others null or zero.
 */
using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    public class StatesMappingErrorInfo
    {
        public readonly StatesMappingErrorKind Kind;
        public readonly decimal Value;
        public readonly int? DuplicityCount;
        /// <summary>
        /// Texts of the offending mappings: every text in a duplicate group, a single text for the
        /// out-of-range and other kinds, or the given list for non-integer values.
        /// </summary>
        public readonly IEnumerable<string> DuplicitiesTexts;
        public readonly Type Type;
        public readonly double? MinValue;
        public readonly double? MaxValue;

        /// <summary>
        /// Protected, so instances come from the factories below or from subclasses.
        /// </summary>
        protected StatesMappingErrorInfo(StatesMappingErrorKind kind, decimal value, int? count, IEnumerable<string> texts, Type type, double? minValue, double? maxValue)
        {
            Kind = kind;
            Value = value;
            DuplicityCount = count;
            DuplicitiesTexts = texts;
            Type = type;
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public static StatesMappingErrorInfo CreateDuplicateValueError(decimal value, int count, IEnumerable<string> texts)
        {
            return new StatesMappingErrorInfo(StatesMappingErrorKind.DuplicateValue, value, count, texts, null, null, null);
        }

        public static StatesMappingErrorInfo CreateOutOfRangeValueError(decimal value, string text, Type type, double minValue, double maxValue)
        {
            return new StatesMappingErrorInfo(StatesMappingErrorKind.OutOfRangeValue, value, null, new[] { text }, type, minValue, maxValue);
        }

        public static StatesMappingErrorInfo CreateOtherError(string text)
        {
            // Value is 0 here and in CreateNonDecimalValueError, since neither takes a value
            // argument.
            return new StatesMappingErrorInfo(StatesMappingErrorKind.Other, 0M, null, new[] { text }, null, null, null);
        }

        public static StatesMappingErrorInfo CreateNonDecimalValueError(IEnumerable<string> texts)
        {
            return new StatesMappingErrorInfo(StatesMappingErrorKind.DecimalValue, 0M, null, texts, null, null, null);
        }
    }
}
