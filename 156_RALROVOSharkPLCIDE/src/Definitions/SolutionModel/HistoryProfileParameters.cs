/*
 * Declares the property definitions that make up a history profile: database connection settings,
 * number formatting, a sampling period, hysteresis settings and a list of database keys. Each
 * definition passes a key string, a declared default, a function that ignores its argument and
 * returns the starting value, and the same three flags: NotNull, Required and UniqueItem.
 * HistoryProfileParametersMetadata attaches display names, order and visibility to these same
 * static fields, so renaming or removing one here must be mirrored there.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;


namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public sealed class HistoryProfileParameters : global::RALROVO.ApplicationModel.Infrastructure.Document.Parameters
    {
        /// <summary>
        /// The declared default is Guid.Empty, but the starting-value function calls Guid.NewGuid
        /// on each use, so each new profile gets its own id.
        /// </summary>
        [Definition(typeof(HistoryProfileParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<Guid> Id = PropertyDefinitions.DefineSimple(
            "HistoryProfileParameters.Id",
            Guid.Empty,
            _ => Guid.NewGuid(),
            PropertyFlags.NotNull | PropertyFlags.Required | PropertyFlags.UniqueItem);

        /// <summary>
        /// The declared default is null, and a new profile starts from the fixed name the function
        /// returns.
        /// </summary>
        [Definition(typeof(HistoryProfileParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<string> Name = PropertyDefinitions.DefineSimple(
            "HistoryProfileParameters.Name",
            null as string,
            _ => "PLC History Profile",
            PropertyFlags.NotNull | PropertyFlags.Required | PropertyFlags.UniqueItem);

        /// <summary>
        /// As with Name, User and Password, the starting value comes from the function rather than
        /// from the null declared default.
        /// </summary>
        [Definition(typeof(HistoryProfileParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<string> Url = PropertyDefinitions.DefineSimple(
            "HistoryProfileParameters.Url",
            null as string,
            _ => "http://localhost:9876/TorsaRixAccess",
            PropertyFlags.NotNull | PropertyFlags.Required | PropertyFlags.UniqueItem);


        [Definition(typeof(HistoryProfileParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<string> User = PropertyDefinitions.DefineSimple(
            "HistoryProfileParameters.User",
            null as string,
            _ => "rc_user",
            PropertyFlags.NotNull | PropertyFlags.Required | PropertyFlags.UniqueItem);

        [Definition(typeof(HistoryProfileParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<string> Password = PropertyDefinitions.DefineSimple(
            "HistoryProfileParameters.Password",
            null as string,
            _ => "<db-password>",
            PropertyFlags.NotNull | PropertyFlags.Required | PropertyFlags.UniqueItem);


        /// <summary>
        /// Starts at 2. The type is uint, so a negative count cannot be stored.
        /// </summary>
        [Definition(typeof(HistoryProfileParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<uint> DecimalPlaces = PropertyDefinitions.DefineSimple(
            "HistoryProfileParameters.DecimalPlaces",
            default(uint),
            _ => (uint)2,
            PropertyFlags.NotNull | PropertyFlags.Required | PropertyFlags.UniqueItem);

        /// <summary>
        /// A new profile starts read-only.
        /// </summary>
        [Definition(typeof(HistoryProfileParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<bool> ReadOnly = PropertyDefinitions.DefineSimple(
            "HistoryProfileParameters.ReadOnly",
            default(bool),
            _ => true,
            PropertyFlags.NotNull | PropertyFlags.Required | PropertyFlags.UniqueItem);

        /// <summary>
        /// Sampling starts enabled, with the period below starting at 3 minutes.
        /// </summary>
        [Definition(typeof(HistoryProfileParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<bool> SamplingPeriodEnabled = PropertyDefinitions.DefineSimple(
            "HistoryProfileParameters.SamplingPeriodEnabled",
            default(bool),
            _ => true,
            PropertyFlags.NotNull | PropertyFlags.Required | PropertyFlags.UniqueItem);

        [Definition(typeof(HistoryProfileParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<TimeSpan> SamplingPeriod = PropertyDefinitions.DefineSimple(
            "HistoryProfileParameters.SamplingPeriod",
            default(TimeSpan),
            _ => TimeSpan.FromMinutes(3),
            PropertyFlags.NotNull | PropertyFlags.Required | PropertyFlags.UniqueItem);

        /// <summary>
        /// Hysteresis starts disabled. The trigger, parameter and minimum save period below start
        /// at AnyChange, 0 and 3 seconds.
        /// </summary>
        [Definition(typeof(HistoryProfileParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<bool> HysteresisEnabled = PropertyDefinitions.DefineSimple(
            "HistoryProfileParameters.HysteresisEnabled",
            default(bool),
            _ => false,
            PropertyFlags.NotNull | PropertyFlags.Required | PropertyFlags.UniqueItem);

        [Definition(typeof(HistoryProfileParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<HysteresisTrigger> Hysteresis = PropertyDefinitions.DefineSimple(
            "HistoryProfileParameters.Hysteresis",
            default(HysteresisTrigger),
            _ => HysteresisTrigger.AnyChange,
            PropertyFlags.NotNull | PropertyFlags.Required | PropertyFlags.UniqueItem);

        [Definition(typeof(HistoryProfileParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<double> HysteresisParameter = PropertyDefinitions.DefineSimple(
            "HistoryProfileParameters.HysteresisParameter",
            default(double),
            _ => 0d,
            PropertyFlags.NotNull | PropertyFlags.Required | PropertyFlags.UniqueItem);

        [Definition(typeof(HistoryProfileParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<TimeSpan> HysteresisMinSavePeriod = PropertyDefinitions.DefineSimple(
            "HistoryProfileParameters.HysteresisMinSavePeriod",
            default(TimeSpan),
            _ => TimeSpan.FromSeconds(3),
            PropertyFlags.NotNull | PropertyFlags.Required | PropertyFlags.UniqueItem);


        /// <summary>
        /// Both the declared default and the starting-value function are null, so, unlike the other
        /// definitions, a new profile gets no key collection. The explicit type argument is needed
        /// because two null literals give the compiler nothing to infer the property type from.
        /// </summary>
        [Definition(typeof(HistoryProfileParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<IEnumerable<DbKeyParameters>> DbKeys = PropertyDefinitions.DefineSimple<IEnumerable<DbKeyParameters>>
            (
                "HistoryProfileParameters.DbKeys",
                null,
                null,
                PropertyFlags.NotNull | PropertyFlags.Required | PropertyFlags.UniqueItem
            );
    }
}
