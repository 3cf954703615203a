// The files use the helpers (LogController, StaticPaths, PathHelpers...) and the change-notifying base
// without importing them; the base is the library's (352), CheckBoxSettings is reached as
// AttributesLib.CheckBoxSettings.
global using WpfSetup.Helpers;
global using PropertyChangedNotifierBase = RALROVO.Core.Utility.PropertyChangedNotifierBase;
global using AttributesLib = WpfSetup.Model;
