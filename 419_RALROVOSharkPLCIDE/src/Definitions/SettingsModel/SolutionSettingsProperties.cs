/*
 * Declares IDE settings as typed property definitions attached to Settings, each with a dotted key
 * and a default value. All are static readonly fields, created once when the class is initialized.
 * The keys group the settings by area: Solution, Layout and HmiGraphicsEditor. Most are bool
 * switches; there is one int and two strings.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;

using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.SettingsModel
{
	public static class SolutionSettingsProperties
	{
		/// <summary>
		/// The default is the user's Personal folder, resolved when this class is initialized.
		/// </summary>
		[ItemDefinition, Definition(typeof(Settings))]
		public static readonly PropertyDefinitionBase<string> LastSolutionLocation = PropertyDefinitions.DefineSimple<string>(
			"Settings.Solution.LastSolutionLocation",
			Environment.GetFolderPath(Environment.SpecialFolder.Personal)
			);

		[ItemDefinition, Definition(typeof(Settings))]
		public static readonly PropertyDefinitionBase<bool> EnableFilteringInSolutionExplorer = PropertyDefinitions.DefineSimple(
			"Settings.Solution.EnableFilteringInSolutionExplorer",
			true
			);

		/// <summary>
		/// If set, plcs with newer firmware versions than plcs in hw prototype settings will be accepted without offering target firmware upgrade.
		/// </summary>
		[ItemDefinition, Definition(typeof(Settings))]
		public static readonly PropertyDefinitionBase<bool> AcceptNewerFirmwareOfHwPrototype = PropertyDefinitions.DefineSimple(
			"Settings.Solution.AcceptNewerFirmwareOfHwPrototype",
			false
			);

		/// <summary>
		/// The key ends in "EnableExecExceptions", without the "Settings" suffix the field name
		/// has; lookups by key must use the string as written.
		/// </summary>
		[ItemDefinition, Definition(typeof(Settings))]
		public static readonly PropertyDefinitionBase<bool> EnableExecExceptionsSettings = PropertyDefinitions.DefineSimple(
			"Settings.Solution.EnableExecExceptions",
			false
			);

		[ItemDefinition, Definition(typeof(Settings))]
		public static readonly PropertyDefinitionBase<bool> SaveLayoutOnExit = PropertyDefinitions.DefineSimple(
			"Settings.Layout.SaveLayoutOnExit",
			true
			);

		[ItemDefinition, Definition(typeof(Settings))]
		public static readonly PropertyDefinitionBase<bool> ShowDebugValuesInStEditor = PropertyDefinitions.DefineSimple(
			"Settings.Layout.ShowDebugValuesInStEditor",
			true
			);

		[ItemDefinition, Definition(typeof(Settings))]
		public static readonly PropertyDefinitionBase<bool> ForceCaseInCompletionDataInStEditor = PropertyDefinitions.DefineSimple(
			"Settings.Layout.ForceCaseInCompletionDataInStEditor",
			true
			);

		/// <summary>
		/// Stored as a plain string, so the value must match a theme name by its exact text.
		/// </summary>
		[ItemDefinition, Definition(typeof(Settings))]
		public static readonly PropertyDefinitionBase<string> ColorThemeName = PropertyDefinitions.DefineSimple(
			"Settings.Layout.ColorThemeName",
			"Light"
			);

		[ItemDefinition, Definition(typeof(Settings))]
		public static readonly PropertyDefinitionBase<bool> DeployBuildDialogExpanded = PropertyDefinitions.DefineSimple(
			"Settings.Layout.DeployBuildDialogExpanded",
			false
			);

		/// <summary>
		/// The only int setting, defaulting to a step of 1.
		/// </summary>
		[ItemDefinition, Definition(typeof(Settings))]
		public static readonly PropertyDefinitionBase<int> HmiGraphicEditorMoveStep = PropertyDefinitions.DefineSimple(
			"Settings.HmiGraphicsEditor.MoveStep",
			1
			);

        /// <summary>
        /// Defaults to false, as do the settings below.
        /// </summary>
        [ItemDefinition, Definition(typeof(Settings))]
        public static readonly PropertyDefinitionBase<bool> UserCommitContainFilters = PropertyDefinitions.DefineSimple(
	        "Settings.Solution.UserCommitContainFilters",
	        false
        );

        [ItemDefinition, Definition(typeof(Settings))]
        public static readonly PropertyDefinitionBase<bool> PropertyGridCategoryAutoExpansion = PropertyDefinitions.DefineSimple(
	        "Settings.Solution.PropertyGridCategoryAutoExpansion",
	        false
        );


		/// <summary>
		/// This key also drops the "Property" suffix found in the field name.
		/// </summary>
		[ItemDefinition, Definition(typeof(Settings))]
		public static readonly PropertyDefinitionBase<bool> SkipConfigurationCheckDelayProperty = PropertyDefinitions.DefineSimple(
			 "Settings.Solution.SkipConfigurationCheckDelay",
			 false
		);
	}
}
