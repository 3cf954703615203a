/*
 * Supplies the translatable texts shown by the HMI editors of the IDE, such as labels, column
 * headers, tooltips, button captions and validation messages. Every member is a static get-only
 * property whose body passes an English literal to the statically imported GT method @_, so that
 * literal is the key the translation is looked up by. Nothing is cached or stored, and callers
 * need no setup or call order; they only read properties.
 */
namespace RALROVO.SharkPLC.IDE.Hmi.Base.Resources
{
	using static RALROVO.Core.Gettext.GT;

	/// <summary>
	/// Only properties, no fields: the class keeps no state, and the literal inside each property
	/// is the exact string a translation entry must match, including case, punctuation and spaces.
	/// </summary>
	public static class Strings
	{
		public static string State          => @_("State");       // state
		public static string Add            => @_("Add");
		public static string Remove         => @_("Remove");
		public static string MoveUp         => @_("Move Up");
		public static string MoveDown       => @_("Move Down");
		public static string TextColon      => @_("Text:");
		public static string ValueColon     => @_("Value:");
		public static string LanguageColon  => @_("Language:");

		// LanguageDialog
		public static string LanguageDialogTab1 => @_("Language texts");
		public static string LanguageDialogTab2 => @_("Name generator");

		// NameGenerator
		public static string NameOnly => @_("Name");
		public static string FullName => @_("Full name");

		public static string CharsFromLeft => @_("Characters from left");
		public static string CharsFromRight => @_("Characters from right");
		public static string PartsFromLeft => @_("Parts from left");
		public static string PartsFromRight => @_("Parts from right");

		public static string Position       => @_("Position:");
		public static string CharacterCount => @_("Count:");
		public static string Preview        => @_("Preview:");
		/// <summary>
		/// Despite the Colon suffix in their names, these two literals end without a colon, so they
		/// are looked up as "Full path" and "Result" and are separate keys from any text with a
		/// colon.
		/// </summary>
		public static string FullPathColon  => @_("Full path");
		public static string ResultColon    => @_("Result");

        // Hmi Properties
        public static string HmiUsed           => @_("Used in HMI");
        public static string Unit              => @_("Unit");
        /// <summary>
        /// Three tooltips, one per inheritance state: default value, inherited from another object,
        /// or set directly on the object; each is its own key, so each gets its own translation.
        /// </summary>
        public static string ToolTipInheritanceKindDefault => @_("The property has its default value.");
        public static string ToolTipInheritanceKindInherited => @_("Property value is inherited from another object.");
        public static string ToolTipInheritanceKindDirect => @_("Property value is set directly on object.");
        public static string NameColon => @_("Name:");   // don't confuse with Name
        public static string HmiDisplayTypeColon => @_("Display Type:");
        public static string HmiTemplateTypeColon => @_("Template Type:");
        public static string FunctionBlockColon => @_("Function Block:");
        public static string ProgramColon => @_("Program:");
        public static string PlcColon => @_("PLC:");
        public static string TerminalColon => @_("Terminal:");
        /// <summary>
        /// This literal ends with a space after the colon, unlike the neighboring labels, so its
        /// catalog entry must include that space and the shown label carries it.
        /// </summary>
        public static string UserDatasetColon => @_("User Dataset: ");
        public static string LocationColon => @_("Location:");

        public static string CreateProjectDirectory => @_("Create Project Directory");

        // The RAM Memory tab on the debug pages
        public static string OperationSystemHeap => @_("Operation system heap");
        public static string ApplicationHeap => @_("Application heap");

        // Page Layout tab
        public static string RowCount => @_("Row count");

        //FormatListView
        public static string ColumnDisplayNameForLcd => @_("Display name for LCD");
        public static string ColumnDisplayNameForWeb => @_("Display name for screen");
        public static string ColumnVariable => @_("Variable");
        public static string ColumnObjectType => @_("ObjectType");
        public static string ColumnPlc => @_("PLC");
        public static string ColumnUserGroup => @_("User group");
        public static string ColumnFormatLcd => @_("Format for LCD");
        public static string ColumnFormatWeb => @_("Format for screen");

        // DeclarationChooserView.cs
        public static string ColumnName => @_("Name");
        public static string ColumnNamespace => @_("Namespace");
        public static string ColumnType => @_("Type");
		public static string ColumnVarKind => @_("Kind");
		public static string InsertIn => @_("Insert In");
		public static string ClearFilterValues =>  @_("Clear Filter Values");

		// Templates
		public static string TemplateName => @_("Template");
		public static string TemplateType => @_("Template type");
		public static string AssociatedObject => @_("Target");
		public static string SelectObjectForTemplateTooltip => @_("Please select the object to assign the template to");

		// Buttons
		public static string Cancel => @_("Cancel");
		public static string OK     => @_("OK");

		// Notifications
		public static string YouMustCommitAllChangesToMakeThemPermanent => @_("You must commit all changes to make them permanent");
		public static string PleaseResolveAllErrorsBeforeYouCanCommit => @_("Please resolve all errors before you can commit");


		/// <summary>
		/// Both properties pass the identical literal, so they share one translation; giving one of
		/// them a different text makes it a separate key with its own entry.
		/// </summary>
		public static string MoreThanMaximumNumberOfGroups_ErrorsInEditor => @_("Maximum count of groups is 255");
		public static string MoreThanMaximumNumberOfGroups => @_("Maximum count of groups is 255");

		// Groups definition UI
		public static string GroupEditorName => @_("Name");
		public static string GroupEditorID => @_("ID");

		public static string GroupsDefinition => @_("Groups Definition");
		public static string GroupsDefinitionTooltip => @_("HMI Groups definition");
		/// <summary>
		/// The value has an underscore and no space, unlike the other texts, yet it goes through
		/// the same lookup, so a translation entry for it changes what this property returns.
		/// </summary>
		public static string DefaultGroup => @_("Default_Group");

		// Errors
		public static string GroupName_NotAllowedChars => @_("Group name contains not allowed characters.");
		public static string GroupName_IsNotUnique     => @_("Group name is not unique.");
		public static string GroupName_CannotBeEmpty   => @_("Group name cannot be null or empty.");

		public static string GroupID_OnlyNumericAllowed => @_("Only numeric characters are allowed");
		public static string GroupID_IsNotUnique        => @_("Group ID is not unique.");
		public static string GroupID_IsRequired         => @_("ID is required field");
		/// <summary>
		/// The number and its spacing are only part of the message text; no limit is checked here,
		/// so changing the literal changes only what the user reads.
		/// </summary>
		public static string GroupID_MaxValue           => @_("ID max value is 1 000 000");
		public static string GroupID_NotRecognizedInteger => @_("ID value is too long or not recognized as Integer");

		public static string Username_NotAllowedChar => @_("The username contains not allowed characters.");
		public static string Username_IsNotUnique => @_("Username is not unique.");
		public static string Username_CannotBeEmpty  => @_("Username can not be null or empty.");
		public static string Password_NotAllowedChars => @_("The password contains not allowed characters.");
		public static string GroupEditor_GroupsAreSharedAcrossSolution => @_("Groups are shared across this solution.");

		public static string SelectAll        => @_("Select all");
		public static string SelectedGroups   => @_("Selected groups:");
		public static string SelectAllLock    => @_("All");
		public static string WriteGroups      => @_("Write Groups");
		public static string ReadGroups       => @_("Read Groups");
		/// <summary>
		/// This is the fourth property passing "Name", with NameOnly, ColumnName and
		/// GroupEditorName, so all four get the same text; a translation that differs by context
		/// needs a distinct literal.
		/// </summary>
		public static string Name             => @_("Name");
		public static string Password         => @_("Password");
		public static string IsAdmin          => @_("Admin");
		public static string IsDefault        => @_("Default");


		// Export HMI definition (*.db4hmi)
		public static string FileName           => @_("File name:");
		public static string FileReplaceColon   => @_("Replace file:");
		public static string ExportDefinition   => @_("Export HMI Definition");
		public static string FilePath           => @_("File Path:");

		// Commit
		public static string CommitPrompt => @_("Dataset has uncommited changes");
		public static string WarningCommitPrompt => @_("Dataset has errors and may not be used until fixed");
        public static string ErrorCommitPrompt => @_("Please fix errors before committing changes");
		public static string DatasetErrorShort => @_("Dataset Error");
		public static string DatasetErrorDetail => @_("Current saved dataset version contains errors, communication will be unavailable until errors are resolved.");

		public static string ToggleDetails => @_("Show Details");
        public static string DisplayResults => @_("Show Results");
        public static string Commit => @_("Commit");
    }
}
