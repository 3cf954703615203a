/*
 * Supplies display text as static read-only properties. Each getter calls
 * RALROVO.Core.Gettext.GT._ with one fixed English literal and returns its result. No field holds
 * the text, so every read calls GT._ again and gets whatever it returns at that moment. The
 * English literal is the only argument, so GT._ cannot tell apart properties that pass the same
 * literal. Two texts carry composite-format placeholders, and the caller must fill them through
 * string.Format; the rest are used as returned.
 */
namespace RALROVO.SharkPLC.IDE.Solution.Resources {
  public static class Strings {
    /// <summary>
    /// A binding that reads this once keeps that text; to show a newer result from GT._, the
    /// property has to be read again.
    /// </summary>
    public static string MultipleValues {
      get { return RALROVO.Core.Gettext.GT._("Multiple Values"); }
    }

    /// <summary>
    /// The colon belongs to the literal, so "Name:" is a different argument to GT._ than the "Name"
    /// passed by the Name property, and the two results need not match.
    /// </summary>
    public static string NameColon {
      get { return RALROVO.Core.Gettext.GT._("Name:"); }
    }

    /// <summary>
    /// LocationColon passes "Location:", while GlobalResultPath passes "Location" without the
    /// colon; GT._ receives them as separate literals.
    /// </summary>
    public static string LocationColon {
      get { return RALROVO.Core.Gettext.GT._("Location:"); }
    }

    public static string CreateSolutionDirectory {
      get { return RALROVO.Core.Gettext.GT._("Create Solution Directory"); }
    }

    public static string CreateProjectDirectory {
      get { return RALROVO.Core.Gettext.GT._("Create Project Directory"); }
    }

    public static string LanguageColon {
      get { return RALROVO.Core.Gettext.GT._("Language:"); }
    }

    public static string TypeColon {
      get { return RALROVO.Core.Gettext.GT._("Type:"); }
    }

    public static string NamespaceColon {
      get { return RALROVO.Core.Gettext.GT._("Namespace:"); }
    }

    /// <summary>
    /// VersionColon and Version differ only by the trailing colon, so each goes to GT._ as its own
    /// literal.
    /// </summary>
    public static string VersionColon {
      get { return RALROVO.Core.Gettext.GT._("Version:"); }
    }

    public static string Projects {
      get { return RALROVO.Core.Gettext.GT._("Projects"); }
    }

    public static string ProjectName {
      get { return RALROVO.Core.Gettext.GT._("Project Name"); }
    }

    /// <summary>
    /// Type, CommandType and GlobalResultObjType all pass the identical literal "Type". GT._
    /// receives nothing else, so at any given moment all three return the same text.
    /// </summary>
    public static string Type {
      get { return RALROVO.Core.Gettext.GT._("Type"); }
    }

    /// <summary>
    /// The property is named VarKind but the literal is just "Kind"; search by the literal when
    /// looking for this text.
    /// </summary>
    public static string VarKind {
      get { return RALROVO.Core.Gettext.GT._("Kind"); }
    }

    public static string StandardLibraries {
      get { return RALROVO.Core.Gettext.GT._("Standard Libraries"); }
    }

    public static string LibraryName {
      get { return RALROVO.Core.Gettext.GT._("Library Name"); }
    }

    public static string Version {
      get { return RALROVO.Core.Gettext.GT._("Version"); }
    }

    public static string Path {
      get { return RALROVO.Core.Gettext.GT._("Path"); }
    }

    /// <summary>
    /// Name and GlobalResultObjName both pass "Name", so at any given moment they get the same
    /// result back from GT._.
    /// </summary>
    public static string Name {
      get { return RALROVO.Core.Gettext.GT._("Name"); }
    }

    /// <summary>
    /// The =&gt; arrow is ordinary text inside the literal, not C# syntax; STtoIO passes the same
    /// parts in the opposite order.
    /// </summary>
    public static string IOtoST {
      get { return RALROVO.Core.Gettext.GT._("IO => ST"); }
    }

    public static string STtoIO {
      get { return RALROVO.Core.Gettext.GT._("ST => IO"); }
    }

    /// <summary>
    /// This is a composite format string with placeholders {0} to {4}, so string.Format needs at
    /// least five arguments or throws FormatException. For example, formatting it with 3, "a", "b",
    /// "c", "d" gives "Port Number: 3, Serial Settings: a/b/c/d".
    /// </summary>
    public static string GsmParametersView {
      get { return RALROVO.Core.Gettext.GT._("Port Number: {0}, Serial Settings: {1}/{2}/{3}/{4}"); }
    }

    /// <summary>
    /// Passes plain "Add", while the Add property passes "_Add"; GT._ receives two different
    /// literals, so the results can differ.
    /// </summary>
    public static string AddCommand {
      get { return RALROVO.Core.Gettext.GT._("Add"); }
    }

    public static string CommandType {
      get { return RALROVO.Core.Gettext.GT._("Type"); }
    }

    public static string CommandOrder {
      get { return RALROVO.Core.Gettext.GT._("Order"); }
    }

    public static string CommandString {
      get { return RALROVO.Core.Gettext.GT._("Command"); }
    }

    public static string CommandExpectedResponse {
      get { return RALROVO.Core.Gettext.GT._("Expected response"); }
    }

    public static string Apply {
      get { return RALROVO.Core.Gettext.GT._("Apply"); }
    }

    /// <summary>
    /// The literal is a lone % sign. In .NET composite formatting % has no special meaning, so
    /// placing it next to a formatted number needs no escaping.
    /// </summary>
    public static string Percent {
      get { return RALROVO.Core.Gettext.GT._("%"); }
    }

    public static string SleepRatio {
      get { return RALROVO.Core.Gettext.GT._("Sleep ratio:"); }
    }

    public static string Period {
      get { return RALROVO.Core.Gettext.GT._("Period:"); }
    }

    public static string Id {
      get { return RALROVO.Core.Gettext.GT._("ID"); }
    }

    public static string Category {
      get { return RALROVO.Core.Gettext.GT._("Category"); }
    }

    public static string Task {
      get { return RALROVO.Core.Gettext.GT._("Task"); }
    }

    public static string Priority {
      get { return RALROVO.Core.Gettext.GT._("Priority"); }
    }

    public static string ProgramMapping {
      get { return RALROVO.Core.Gettext.GT._("Program Mapping"); }
    }

    public static string Parameters{
      get { return RALROVO.Core.Gettext.GT._("Parameters"); }
    }

    public static string TriggerCondition{
      get { return RALROVO.Core.Gettext.GT._("Trigger condition:"); }
    }

    public static string Variable{
      get { return RALROVO.Core.Gettext.GT._("Variable:"); }
    }

    /// <summary>
    /// The literal is upper-case "OK" even though the property is Ok; GT._ gets the literal as
    /// written.
    /// </summary>
    public static string Ok {
      get { return RALROVO.Core.Gettext.GT._("OK"); }
    }

    public static string Cancel {
      get { return RALROVO.Core.Gettext.GT._("Cancel"); }
    }

    public static string Close {
      get { return RALROVO.Core.Gettext.GT._("Close"); }
    }

    public static string YouMustCommitAllChangesToMakeThemPermanent {
      get { return RALROVO.Core.Gettext.GT._("You must commit all changes to make them permanent"); }
    }

    public static string Property {
      get { return RALROVO.Core.Gettext.GT._("Property"); }
    }

    /// <summary>
    /// The literal is the unit text "ms" alone; any number in front of it has to be joined on by
    /// the caller.
    /// </summary>
    public static string Ms {
      get { return RALROVO.Core.Gettext.GT._("ms"); }
    }

    public static string Visible {
      get { return RALROVO.Core.Gettext.GT._("Visible"); }
    }

    public static string References {
      get { return RALROVO.Core.Gettext.GT._("References"); }
    }

    public static string ThereWasAnErrorLoadingTheDocument {
      get { return RALROVO.Core.Gettext.GT._("There was an error loading the document"); }
    }

    public static string Value {
      get { return RALROVO.Core.Gettext.GT._("Value"); }
    }

    /// <summary>
    /// Item and Items are separate literals, and nothing here picks singular or plural by count, so
    /// the caller must choose between them.
    /// </summary>
    public static string Item {
      get { return RALROVO.Core.Gettext.GT._("Item"); }
    }

    public static string Items {
      get { return RALROVO.Core.Gettext.GT._("Items"); }
    }

    public static string File {
      get { return RALROVO.Core.Gettext.GT._("File"); }
    }

    public static string Line {
      get { return RALROVO.Core.Gettext.GT._("Line"); }
    }

    public static string Column {
      get { return RALROVO.Core.Gettext.GT._("Column"); }
    }

    public static string Message {
      get { return RALROVO.Core.Gettext.GT._("Message"); }
    }

    public static string ShowColon {
      get { return RALROVO.Core.Gettext.GT._("Show:"); }
    }

    public static string Errors {
      get { return RALROVO.Core.Gettext.GT._("Errors"); }
    }

    public static string Warnings {
      get { return RALROVO.Core.Gettext.GT._("Warnings"); }
    }

    public static string Informations {
      get { return RALROVO.Core.Gettext.GT._("Informations"); }
    }

    /// <summary>
    /// In WPF access-key text (AccessText, used by labels and buttons), an underscore marks the
    /// next character as the access key and is not drawn. So "_Add" shows as Add with A as the key,
    /// and a literal underscore would need doubling as "__".
    /// </summary>
    public static string Add {
      get { return RALROVO.Core.Gettext.GT._("_Add"); }
    }

    public static string Remove {
      get { return RALROVO.Core.Gettext.GT._("_Remove"); }
    }

    /// <summary>
    /// The same access-key rule as Add applies; the arrow is plain text after the word.
    /// </summary>
    public static string AddArrow {
      get { return RALROVO.Core.Gettext.GT._("_Add -->"); }
    }

    /// <summary>
    /// Here the underscore sits after the arrow, so the access key is the R of Remove, not the
    /// first character shown.
    /// </summary>
    public static string RemoveArrow {
      get { return RALROVO.Core.Gettext.GT._("<-- _Remove"); }
    }

    public static string Namespace {
      get { return RALROVO.Core.Gettext.GT._("Namespace"); }
    }

    public static string Library {
      get { return RALROVO.Core.Gettext.GT._("Library"); }
    }

    public static string Module {
      get { return RALROVO.Core.Gettext.GT._("Module"); }
    }

    /// <summary>
    /// The &gt; comes from code, so it needs no XML escaping; typed straight into XAML markup, the
    /// &lt; in LtBack would have to be written as &amp;lt;.
    /// </summary>
    public static string NextGt {
      get { return RALROVO.Core.Gettext.GT._("Next >"); }
    }

    public static string LtBack {
      get { return RALROVO.Core.Gettext.GT._("< Back"); }
    }

    public static string Hide {
      get { return RALROVO.Core.Gettext.GT._("Hide"); }
    }

    public static string Parameter {
      get { return RALROVO.Core.Gettext.GT._("Parameter"); }
    }

    public static string PrinterColon {
      get { return RALROVO.Core.Gettext.GT._("Printer:");}
    }

    public static string PageSettingsColon {
      get { return RALROVO.Core.Gettext.GT._("Page Settings:"); }
    }

    public static string PrintSystemDialog {
      get { return RALROVO.Core.Gettext.GT._("Print System Dialog"); }
    }

    public static string Print {
      get { return RALROVO.Core.Gettext.GT._("Print"); }
    }

    public static string CultureColon {
      get { return RALROVO.Core.Gettext.GT._("Culture:");}
    }

    /// <summary>
    /// The colon is part of the literal in these option labels, so it goes through GT._ together
    /// with the words.
    /// </summary>
    public static string EnableFilteringInSolutionExplorerColon {
      get { return RALROVO.Core.Gettext.GT._("Enable Filtering in Solution Explorer:"); }
    }

    public static string SaveLayoutOnExitColon {
      get { return RALROVO.Core.Gettext.GT._("Save Layout on Exit:"); }
    }

    public static string ShowDebugValuesInStEditor {
      get { return RALROVO.Core.Gettext.GT._("Show debug values in ST editor:"); }
    }

    public static string ColorThemeColon {
      get { return RALROVO.Core.Gettext.GT._("Color theme:"); }
    }

    /// <summary>
    /// The \" escapes put real double quotes around On-Enter in the literal sent to GT._. The
    /// property name does not mention that wording, so look this text up by its content.
    /// </summary>
    public static string UserCommitContainFiltersColon {
      get { return RALROVO.Core.Gettext.GT._("\"On-Enter\" search in Variable Browser:"); }
    }

    public static string Origin {
      get { return RALROVO.Core.Gettext.GT._("Origin"); }
    }
    public static string PLC {
      get { return RALROVO.Core.Gettext.GT._("PLC"); }
    }
    public static string CommunicationId {
      get { return RALROVO.Core.Gettext.GT._("Communication ID"); }
    }
    public static string VmUId {
      get { return RALROVO.Core.Gettext.GT._("Vm UID"); }
    }
    public static string VmFlags {
      get { return RALROVO.Core.Gettext.GT._("Vm Flags"); }
    }
    public static string Unit {
      get { return RALROVO.Core.Gettext.GT._("Unit"); }
    }
    public static string ManualMode {
      get { return RALROVO.Core.Gettext.GT._("Manual Mode"); }
    }
    public static string CommunicationError {
      get { return RALROVO.Core.Gettext.GT._("Communication Error"); }
    }
    public static string Retain {
      get { return RALROVO.Core.Gettext.GT._("Retain"); }
    }
    public static string ClearFilterValues {
      get { return RALROVO.Core.Gettext.GT._("Clear Filter Values"); }
    }
    public static string DetectedIssues {
      get { return RALROVO.Core.Gettext.GT._("Detected Issues:"); }
    }
    public static string FixSolutionMessage {
      get { return RALROVO.Core.Gettext.GT._("There are issues detected in the solution to be fixed and saved."); }
    }
    public static string CloseCurrentInstanceColon {
      get { return RALROVO.Core.Gettext.GT._("Close current instance:"); }
    }
    public static string OpenInCurrentInstanceColon {
      get { return RALROVO.Core.Gettext.GT._("Open in current instance:"); }
    }
    public static string CurrentInstanceColon {
      get { return RALROVO.Core.Gettext.GT._("Current instance:"); }
    }
    /// <summary>
    /// This is a composite format with one placeholder {0}. string.Format with "X" gives "Install
    /// location: X", and calling it with no argument throws FormatException.
    /// </summary>
    public static string InstallLocationFormat {
      get { return RALROVO.Core.Gettext.GT._("Install location: {0}"); }
    }
    public static string IdeVersionSeveralInstallation {
      get { return RALROVO.Core.Gettext.GT._("There are several installations of IDE on your computer. Please select IDE to run from the list of installed IDE below."); }
    }
    public static string Results {
      get { return RALROVO.Core.Gettext.GT._("Results"); }
    }
    public static string FindWhatColon {
      get { return RALROVO.Core.Gettext.GT._("Find what:"); }
    }
    public static string LookInColon {
      get { return RALROVO.Core.Gettext.GT._("Look in:"); }
    }
    public static string MatchCaseColon {
      get { return RALROVO.Core.Gettext.GT._("Match case:"); }
    }
    public static string WholeWordColon {
      get { return RALROVO.Core.Gettext.GT._("Match whole word:"); }
    }
    /// <summary>
    /// GlobalResultType passes "Target", not "Type"; the "Type" literal belongs to
    /// GlobalResultObjType below.
    /// </summary>
    public static string GlobalResultType {
      get { return RALROVO.Core.Gettext.GT._("Target"); }
    }
    public static string GlobalResultPath {
      get { return RALROVO.Core.Gettext.GT._("Location"); }
    }
    public static string GlobalResultObjName {
      get { return RALROVO.Core.Gettext.GT._("Name"); }
    }
    public static string GlobalResultObjType {
      get { return RALROVO.Core.Gettext.GT._("Type"); }
    }
    public static string Assign {
      get { return RALROVO.Core.Gettext.GT._("Assign"); }
    }
    public static string Device {
      get { return RALROVO.Core.Gettext.GT._("Device");}
    }
    public static string Controller {
      get { return RALROVO.Core.Gettext.GT._("Controller"); }
    }
    public static string SelectAll {
      get { return RALROVO.Core.Gettext.GT._("Select All");}
    }
    public static string DeselectAll {
      get { return RALROVO.Core.Gettext.GT._("Deselect All");}
    }
    public static string AddLibraryDevice {
      get { return RALROVO.Core.Gettext.GT._("Add Library Device"); }
    }
    /// <summary>
    /// Differs from AddLibraryDevice only in letter case. C# member names are case-sensitive, so
    /// both exist and a binding reaches only the one spelled identically; both pass the same
    /// literal.
    /// </summary>
    public static string AddlibraryDevice {
      get { return RALROVO.Core.Gettext.GT._("Add Library Device"); }
    }
    public static string SelectedDevices {
      get { return RALROVO.Core.Gettext.GT._("Selected Devices"); }
    }
    public static string DeviceName {
      get { return RALROVO.Core.Gettext.GT._("Device Name"); }
    }
    public static string DeviceVersion {
      get { return RALROVO.Core.Gettext.GT._("Device Version"); }
    }
    public static string PrototypeVersion {
      get { return RALROVO.Core.Gettext.GT._("Prototype Version"); }
    }
    public static string ShowOnlyReleaseStatusDevices {
      get { return RALROVO.Core.Gettext.GT._("Show only up to date devices"); }
    }
    public static string AddDeviceToList {
      get { return RALROVO.Core.Gettext.GT._("Add device to list"); }
    }
    public static string RemoveDeviceFromList {
      get { return RALROVO.Core.Gettext.GT._("Remove device from list"); }
    }
    /// <summary>
    /// The sentence stops at "is" with no placeholder, so any count shown after it has to be
    /// appended by the caller.
    /// </summary>
    public static string MaximumNumberOfDevices {
      get { return RALROVO.Core.Gettext.GT._("Maximum number of selected devices is"); }
    }
    public static string ManualModeOnly {
      get { return RALROVO.Core.Gettext.GT._("Manual Mode Only"); }
    }
    public static string SetInProfiles {
      get { return RALROVO.Core.Gettext.GT._("Set in profiles"); }
    }
    public static string InfluencedBy {
      get { return RALROVO.Core.Gettext.GT._("Influenced by"); }
    }
    public static string WhichIsSetInProfiles {
      get { return RALROVO.Core.Gettext.GT._("Which is set in profiles"); }
    }
    /// <summary>
    /// The bracketed letter is inside the literal, so it passes through GT._ together with the word
    /// instead of being appended afterwards. The same holds for the three entries below.
    /// </summary>
    public static string ReplaceStringDate {
      get { return RALROVO.Core.Gettext.GT._("Date [D]"); }
    }
    public static string ReplaceStringTime {
      get { return RALROVO.Core.Gettext.GT._("Time [T]"); }
    }
    public static string ReplaceStringName {
      get { return RALROVO.Core.Gettext.GT._("Name [N]"); }
    }
    public static string ReplaceStringSequence {
      get { return RALROVO.Core.Gettext.GT._("Sequence [S]"); }
    }
    public static string NameSettings {
      get { return RALROVO.Core.Gettext.GT._("Name Settings"); }
    }
    public static string SequenceSettings {
      get { return RALROVO.Core.Gettext.GT._("Sequence Settings"); }
    }
    /// <summary>
    /// Start and Digits are labels only; neither literal contains a placeholder.
    /// </summary>
    public static string StartColon {
      get { return RALROVO.Core.Gettext.GT._("Start:"); }
    }
    public static string DigitsColon {
      get { return RALROVO.Core.Gettext.GT._("Digits:"); }
    }
    public static string OutputColon {
      get { return RALROVO.Core.Gettext.GT._("Output:"); }
    }
    public static string PathColon {
      get { return RALROVO.Core.Gettext.GT._("Path:"); }
    }
    public static string OverwriteExisting {
      get { return RALROVO.Core.Gettext.GT._("Overwrite existing"); }
    }
    public static string MoveUp {
      get { return RALROVO.Core.Gettext.GT._("Move Up"); }
    }
    public static string MoveDown {
      get { return RALROVO.Core.Gettext.GT._("Move Down"); }
    }
    /// <summary>
    /// IndexColon, WidthColon and VisibilityColon pass literals without a colon, unlike NameColon
    /// or PathColon; a view that wants a colon must add it.
    /// </summary>
    public static string IndexColon {
      get { return RALROVO.Core.Gettext.GT._("Index"); }
    }
    public static string WidthColon {
      get { return RALROVO.Core.Gettext.GT._("Width"); }
    }
    public static string VisibilityColon {
      get { return RALROVO.Core.Gettext.GT._("Visibility"); }
    }
    public static string OutputPath {
      get { return RALROVO.Core.Gettext.GT._("Output Path"); }
    }
    public static string ColumnSeparator {
      get { return RALROVO.Core.Gettext.GT._("Column Separator"); }
    }
    public static string IncludeHeader {
      get { return RALROVO.Core.Gettext.GT._("Include Header"); }
    }
    public static string IncludeFooter {
      get { return RALROVO.Core.Gettext.GT._("Include Footer"); }
    }
     public static string Comma {
      get { return RALROVO.Core.Gettext.GT._("Comma (',')"); }
    }
    public static string Semicolon {
      get { return RALROVO.Core.Gettext.GT._("Semicolon (';')"); }
    }
    /// <summary>
    /// \t is a C# escape, so the literal holds a real tab character between the quotes rather than
    /// a backslash and t. That tab is part of what GT._ receives.
    /// </summary>
    public static string Tabulator {
      get { return RALROVO.Core.Gettext.GT._("Tabulator ('\t')"); }
    }
    /// <summary>
    /// TargetPLCColon and TargetPLC differ only by the colon, so GT._ receives them as separate
    /// literals.
    /// </summary>
    public static string TargetPLCColon {
      get { return RALROVO.Core.Gettext.GT._("Target PLC:"); }
    }
    public static string TargetPLC {
      get { return RALROVO.Core.Gettext.GT._("Target PLC"); }
    }
  }
}
