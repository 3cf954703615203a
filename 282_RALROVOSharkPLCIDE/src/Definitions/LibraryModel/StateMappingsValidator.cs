using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;


namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    /// <summary>
    /// Contains information about problem in <see cref="StateMappings{TStateMapping}"/>.
    /// </summary>
    public class StateMappingsErrorInfo
    {
        /// <summary>
        /// Kind of the problem
        /// </summary>
        public readonly StateMappingsErrorKind Kind;
        /// <summary>
        /// Value you can use for additional purpose
        /// </summary>
        public readonly object Value;
        /// <summary>
        /// Amount of duplicities
        /// </summary>
        public readonly int? DuplicityCount;
        /// <summary>
        /// Contains text strings are duplicity in mappings
        /// </summary>
        public readonly IEnumerable<string> DuplicitiesTexts;
        /// <summary>
        /// Type name for out of range
        /// </summary>
        public readonly IIdentifier TypeName;
        /// <summary>
        /// MinValue for out of range
        /// </summary>
        public readonly double? MinValue;
        /// <summary>
        /// MaxValue for out of range
        /// </summary>
        public readonly double? MaxValue;


        /// <summary>
        /// Initializes new instance of <see cref="StateMappingsErrorInfo"/>
        /// </summary>
        /// <param name="kind">Kind of the problem</param>
        /// <param name="value">Value in case of duplicity</param>
        /// <param name="count">Count of duplicity</param>
        /// <param name="texts">Text for duplicity</param>
        /// <param name="typeName">Type name for out of range</param>
        /// <param name="minValue">MinValue for out of range</param>
        /// <param name="maxValue">MaxValue for out of range</param>
        protected StateMappingsErrorInfo(StateMappingsErrorKind kind, object value, int? count, IEnumerable<string> texts, IIdentifier typeName, double? minValue, double? maxValue)
        {
            // Fields not relevant to a kind are null, so consumers should switch on Kind before
            // reading them.
            Kind = kind;
            Value = value;
            DuplicityCount = count;
            DuplicitiesTexts = texts;
            TypeName = typeName;
            MinValue = minValue;
            MaxValue = maxValue;
        }

        /// <summary>
        /// Creates <see cref="StateMappingsErrorInfo"/> for another mapping with duplicity value.
        /// </summary>
        /// <param name="value">Value in case of duplicity</param>
        /// <param name="count">Count of duplicity</param>
        /// <param name="texts">Text for duplicity</param>
        /// <returns>Created error information</returns>
        public static StateMappingsErrorInfo CreateDuplicateValueError(object value, int count, IEnumerable<string> texts)
        {
            // Value holds the grouping key. That is the text for TextMapping, a (AndMask, NopMask)
            // tuple for Mask, and the numeric Value otherwise.
            return new StateMappingsErrorInfo(StateMappingsErrorKind.DuplicateValue, value, count, texts, null, null, null);
        }

        /// <summary>
        /// Creates <see cref="StateMappingsErrorInfo"/> for another mapping with out of range value.
        /// </summary>
        /// <param name="value">Value in case of duplicity</param>
        /// <param name="text">Text for duplicity</param>
        /// <param name="typeName">Type name for out of range</param>
        /// <param name="minValue">MinValue for out of range</param>
        /// <param name="maxValue">MaxValue for out of range</param>
        /// <returns>Created error information</returns>
        public static StateMappingsErrorInfo CreateOutOfRangeValueError(object value, string text, IIdentifier typeName, double minValue, double maxValue)
        {
            // The single offending text is wrapped in a one-element list so DuplicitiesTexts can
            // be read the same way for every kind.
            return new StateMappingsErrorInfo(StateMappingsErrorKind.OutOfRangeValue, value, null, new string[] { text }, typeName, minValue, maxValue);
        }

        /// <summary>
        /// Creates <see cref="StateMappingsErrorInfo"/> with other string error.
        /// </summary>
        /// <param name="text">Text for duplicity</param>
        /// <returns>Created error information</returns>
        public static StateMappingsErrorInfo CreateOtherError(string text)
        {
            // Value is set to a boxed int 0 here, not null.
            return new StateMappingsErrorInfo(StateMappingsErrorKind.Other, 0, null, new string[] { text }, null, null, null);
        }

        /// <summary>
        /// Creates <see cref="StateMappingsErrorInfo"/> with non-decimal values of <paramref name="texts"/>.
        /// </summary>
        /// <param name="texts">Texts that have no decimal value</param>
        /// <returns>Created error information</returns>
        public static StateMappingsErrorInfo CreateNonDecimalValueError(IEnumerable<string> texts)
        {
            // As with the Other kind, Value is a boxed int 0 and only the texts carry information.
            return new StateMappingsErrorInfo(StateMappingsErrorKind.DecimalValue, 0, null, texts, null, null, null);
        }
    }



    /// <summary>
    /// Validate state mapping (i.e. <see cref="StateMappings"/>) are do not contain duplicity in values
    /// </summary>
    public class StateMappingsValidator : StateMappingsValidatorBase<StateMapping, StateMappings>
    {

        /// <summary>
        /// Gets singleton instance.
        /// </summary>
        public static StateMappingsValidator Current
        {
            // The Lazy default mode is thread-safe, so all callers get one shared instance.
            get { return m_Current.Value; }
        }

        /// <summary>
        /// Lazy initialized singleton instance.
        /// </summary>
        private static readonly Lazy<StateMappingsValidator> m_Current = new Lazy<StateMappingsValidator>(() => { return new StateMappingsValidator(); });

        /// <summary>
        /// Initializes a new instance of the <see cref="StateMappingsValidator"/> class.
        /// </summary>
        public StateMappingsValidator() { }
    }

    /// <summary>
    /// Base for processing state mappings validation.
    /// </summary>
    /// <typeparam name="TMapping">Type of mapping</typeparam>
    /// <typeparam name="TMappings">Type of mappings collection</typeparam>
    public class StateMappingsValidatorBase<TMapping, TMappings> where TMapping : StateMapping where TMappings : StateMappings<TMapping>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StateMappingsValidatorBase{TMapping, TMappings}"/> class.
        /// </summary>
        protected StateMappingsValidatorBase()
        { }

        /// <summary>
        /// Validates <paramref name="stateMappings"/> if there is no dupliciites or wrong values used.
        /// </summary>
        /// <param name="stateMappings">Values to be validated</param>
        /// <param name="typeRanges">Ranges for types</param>
        /// <returns>If duplicity or wrong values are used than return <see cref="StateMappingsErrorInfo"/> otherwise null.</returns>
        public virtual StateMappingsErrorInfo Validate(TMappings stateMappings, IEnumerable<TypeNumberRangeInfo> typeRanges)
        {
            // Duplicates take precedence; only one error is ever returned, and range checks run
            // only when no duplicate is found.
            StateMappingsErrorInfo info = FindDuplicateValue(stateMappings);
            if ( info != null ) return info;

            // The sequence is lazy, so ranges after the first failing one are not checked.
            // typeRanges must not be null.
            info = typeRanges
                        .Select(typeRange => FindOutOfRangeValue(stateMappings, typeRange))
                        .Where(err => err != null)
                        .FirstOrDefault();

            if ( info != null ) return info;

            return null;
        }

        /// <summary>
        /// Finds dupliciites in <paramref name="stateMappings"/>.
        /// </summary>
        /// <param name="stateMappings">Values to be validated</param>
        /// <returns>If duplicity are found than return <see cref="StateMappingsErrorInfo"/> otherwise null.</returns>
        public virtual StateMappingsErrorInfo FindDuplicateValue(TMappings stateMappings)
        {
            // Fewer than two mappings cannot contain a duplicate.
            if ( stateMappings == null || stateMappings.Count <= 1 ) return null;

            switch ( stateMappings.MappingType )
            {
                case StateMappingType.TextMapping:
                    // Mappings flagged IsUnknownValue are excluded from duplicate detection in
                    // every mode. Only the first duplicated group is reported.
                    return stateMappings.Where(stateMapping => !stateMapping.IsUnknownValue).GroupBy(stateMapping => stateMapping.Text)
                            .Where(g => g.Count() > 1).Select(g => StateMappingsErrorInfo.CreateDuplicateValueError(g.Key, g.Count(), g.Select(sm => sm.Text))).FirstOrDefault();

                case StateMappingType.Mask:
                    // Two mask mappings count as duplicates only when both AndMask and NopMask
                    // match.
                    return stateMappings.Where(stateMapping => !stateMapping.IsUnknownValue).GroupBy(stateMapping => (stateMapping.AndMask, stateMapping.NopMask))
                            .Where(g => g.Count() > 1).Select(g => StateMappingsErrorInfo.CreateDuplicateValueError(g.Key, g.Count(), g.Select(sm => sm.Text))).FirstOrDefault();

                case StateMappingType.Value:
                // Unrecognised mapping types are checked by numeric Value.
                default:
                    return stateMappings.Where(stateMapping => !stateMapping.IsUnknownValue).GroupBy(stateMapping => stateMapping.Value)
                            .Where(g => g.Count() > 1).Select(g => StateMappingsErrorInfo.CreateDuplicateValueError(g.Key, g.Count(), g.Select(sm => sm.Text))).FirstOrDefault();
            }
        }

        /// <summary>
        /// Finds out of range value for <paramref name="stateMappings"/>.
        /// </summary>
        /// <param name="stateMappings">Values to be validated</param>
        /// <param name="rangeInfo">Range of the type</param>
        /// <returns>Returns <see cref="StateMappingsErrorInfo"/> otherwise null.</returns>
        public virtual StateMappingsErrorInfo FindOutOfRangeValue(TMappings stateMappings, TypeNumberRangeInfo rangeInfo)
        {
            if ( stateMappings == null || !stateMappings.Any() ) return null;

            switch ( stateMappings.MappingType )
            {
                // TextMapping collections are range-checked on their numeric Value as well. Mask
                // collections are never range-checked and fall through to null.
                case StateMappingType.TextMapping:
                case StateMappingType.Value:
                    // Reports the first mapping outside the range, and includes the type's bounds
                    // in the error.
                    return stateMappings.Where(m => !rangeInfo.CheckValueIsWithinRange(m.Value))
                            .Select(m => StateMappingsErrorInfo.CreateOutOfRangeValueError(m.Value, m.Text,
                                                                                               rangeInfo.TypeName,
                                                                                               rangeInfo.Range.Item1, rangeInfo.Range.Item2))
                            .FirstOrDefault();
            }

            return null;
        }
    }
}
