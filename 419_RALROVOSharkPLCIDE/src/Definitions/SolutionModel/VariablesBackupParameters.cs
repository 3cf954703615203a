/*
 * Declares a controller's variables-backup settings as property definitions with defaults. Backup
 * and periodic saving start on with a three-hour period. Two library element references are given
 * no explicit default, and an obsolete NVRAM switch defaults to false. The class defines no
 * behaviour and only carries these values.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public sealed class VariablesBackupParameters : Parameters
    {
        [ItemDefinition, Definition(typeof(VariablesBackupParameters))]
        public static readonly PropertyDefinitionBase<bool> EnabledProperty = PropertyDefinitions.DefineSimple("Controller.VariablesBackup.Enabled", true);

        [ItemDefinition, Definition(typeof(VariablesBackupParameters))]
        public static readonly PropertyDefinitionBase<bool> PeriodicSaveEnableProperty = PropertyDefinitions.DefineSimple("Controller.VariablesBackup.PeriodicSaveEnable", true);

        [ItemDefinition, Definition(typeof(VariablesBackupParameters))]
        public static readonly PropertyDefinitionBase<TimeSpan> PeriodProperty = PropertyDefinitions.DefineSimple("Controller.VariablesBackup.Period", TimeSpan.FromHours(3));

        [ItemDefinition, Definition(typeof(VariablesBackupParameters))]
        public static readonly PropertyDefinitionBase<LibraryElementReference> TriggerVariableProperty =
            PropertyDefinitions.DefineSimple<LibraryElementReference>("Controller.VariablesBackup.TriggerVariable");

        [ItemDefinition, Definition(typeof(VariablesBackupParameters))]
        public static readonly PropertyDefinitionBase<LibraryElementReference> LastSaveTimeVariableProperty =
            PropertyDefinitions.DefineSimple<LibraryElementReference>("Controller.VariablesBackup.LastSaveTimeVariable");

        /// <summary>
        /// Flagged obsolete, like the Enable property of the retain configuration.
        /// </summary>
        [ItemDefinition, Definition(typeof(VariablesBackupParameters))]
        public static readonly PropertyDefinitionBase<bool> DisableNvramProperty =
            PropertyDefinitions.DefineSimple("Controller.VariablesBackup.DisableNvram", false, null, PropertyFlags.Obsolete);
    }
}
