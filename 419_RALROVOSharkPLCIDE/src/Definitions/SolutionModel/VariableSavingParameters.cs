using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// For editing global variable saving parameters.
    /// </summary>
    public sealed class VariableSavingParameters : Parameters
    {
        #region Defined properties

        /// <summary>
        /// Definition of <see cref="EnabledProperty"/>.
        /// </summary>
        [ItemDefinition, Definition(typeof(VariableSavingParameters))]
        public static readonly PropertyDefinitionBase<bool> EnabledProperty =
            PropertyDefinitions.DefineSimple("Controller.VariableSaving.Enabled",
                true,
                flags: (PropertyFlags)((long)PropertyFlags.Browsable |
                (long)PropertyFlags.CategoryConfiguration |
                (long)PropertyFlags.SweepModified |
                (long)PropertyFlags.SweepLoaded |
                (long)PropertyFlags.SweepSaved));

        /// <summary>
        /// Definition of <see cref="PeriodicSaveEnableProperty"/>.
        /// </summary>
        [ItemDefinition, Definition(typeof(VariableSavingParameters))]
        public static readonly PropertyDefinitionBase<bool> PeriodicSaveEnableProperty =
            PropertyDefinitions.DefineSimple("Controller.VariableSaving.PeriodicSaveEnable",
                true,
                flags: (PropertyFlags)((long)PropertyFlags.Browsable |
                (long)PropertyFlags.CategoryConfiguration |
                (long)PropertyFlags.SweepModified |
                (long)PropertyFlags.SweepLoaded |
                (long)PropertyFlags.SweepSaved));

        /// <summary>
        /// Definition of <see cref="PeriodProperty"/>.
        /// </summary>
        [ItemDefinition, Definition(typeof(VariableSavingParameters))]
        public static readonly PropertyDefinitionBase<TimeSpan> PeriodProperty =
            PropertyDefinitions.DefineSimple("Controller.VariableSaving.Period",
                TimeSpan.FromHours(3),
                flags: (PropertyFlags)((long)PropertyFlags.Browsable |
                (long)PropertyFlags.CategoryConfiguration |
                (long)PropertyFlags.SweepModified |
                (long)PropertyFlags.SweepLoaded |
                (long)PropertyFlags.SweepSaved));

        /// <summary>
        /// Definition of <see cref="TriggerVariableProperty"/>.
        /// </summary>
        [ItemDefinition, Definition(typeof(VariableSavingParameters))]
        public static readonly PropertyDefinitionBase<LibraryElementReference> TriggerVariableProperty =
            PropertyDefinitions.DefineSimple("Controller.VariableSaving.TriggerVariable",
                (LibraryElementReference)null,
                flags: (PropertyFlags)((long)PropertyFlags.Browsable |
                (long)PropertyFlags.CategoryConfiguration |
                (long)PropertyFlags.SweepModified |
                (long)PropertyFlags.SweepLoaded |
                (long)PropertyFlags.SweepSaved));

        /// <summary>
        /// Definition of <see cref="LastSaveTimeVariableProperty"/>.
        /// </summary>
        [ItemDefinition, Definition(typeof(VariableSavingParameters))]
        public static readonly PropertyDefinitionBase<LibraryElementReference> LastSaveTimeVariableProperty =
            PropertyDefinitions.DefineSimple("Controller.VariableSaving.LastSaveTimeVariable",
                (LibraryElementReference)null,
                flags: (PropertyFlags)((long)PropertyFlags.Browsable |
                (long)PropertyFlags.CategoryConfiguration |
                (long)PropertyFlags.SweepModified |
                (long)PropertyFlags.SweepLoaded |
                (long)PropertyFlags.SweepSaved));

        /// <summary>
        /// Definition of <see cref="DisableNvramProperty"/> - if true, variables are not saved to NVRAM (CF card).
        /// </summary>
        [ItemDefinition, Definition(typeof(VariableSavingParameters))]
        public static readonly PropertyDefinitionBase<bool> DisableNvramProperty =
            PropertyDefinitions.DefineSimple("Controller.VariableSaving.DisableNvram",
                false,
                flags: (PropertyFlags)((long)PropertyFlags.Default));

        #endregion

    }
}
