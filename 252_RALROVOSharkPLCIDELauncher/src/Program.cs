/*
 * Chooses which installed IDE to start, optionally matching the version recorded in a solution
 * file passed as the first argument. Where the choice is ambiguous or impossible, it shows the
 * picker window with an explanatory message. It then starts the chosen executable with the
 * solution path. The static constructor runs before Main, sets the native DLL folder and applies
 * the configured culture. Any failure ends in an error message box.
 */
using RALROVO.Core.Gettext;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using RALROVO.SharkPLC.IDE.Views;
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Launcher
{
public class Program
{
static Program()
{
// The native DLL folder is the x64 or x86 subfolder of the application base, chosen by process
// bitness.
NativeLibraryUtils.SetDllDirectory(Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, Environment.Is64BitProcess ? "x64" : "x86"));

// Both the current thread and the defaults for new threads get the culture, so localized text and
// formatting match.
CultureInfo culture = new CultureInfo(SettingsService.Current.Settings.CultureName);
CultureInfo.DefaultThreadCurrentUICulture = culture;
CultureInfo.DefaultThreadCurrentCulture = culture;
Thread.CurrentThread.CurrentCulture = culture;
Thread.CurrentThread.CurrentUICulture = culture;
}

[STAThread]
static void Main(string[] args)
{
MainWindowViewModel viewModel = null;
ProductInstallation forceVersion = null;
string solutionFilePath = String.Empty;

string exeFilePath = String.Empty;
try
{
var idesList = IdeVersion.GetInstalledIDE();

IdeVersion solutionVersion = null;
// Only the first argument is used, and only when it names an existing file.
if (args.Length > 0 && File.Exists(args[0]))
{
solutionFilePath = args[0];
solutionVersion = IdeVersion.GetVersion_SsnFile(solutionFilePath);
}
// When the file records a version and IDEs exist, the matching installation is used, and the
// picker appears only if none matches.
if (solutionVersion != null && solutionVersion.IsSet && idesList.Count() > 0)
{
forceVersion = solutionVersion.GetVersionInstallation();
if (forceVersion == null)
{
viewModel = new MainWindowViewModel(SH.Format(GT._("Solution file was created in {0}{1}that cannot be found on your computer.{1}Select another version to open the solution."), solutionVersion.DisplayName, Environment.NewLine),
IdeVersion.GetInstalledIDE().Select((x) => new ProductInstallationView(x))
);
}
}
else if (solutionVersion == null && IdeVersion.GetInstalledIDE().Count() > 0)
{
// no solution file was given in command line
if (IdeVersion.GetInstalledIDE().Count() == 1)
{
// A single installation is started without asking. Several installations open the picker.
forceVersion = IdeVersion.GetInstalledIDE().First();
}
else
{
viewModel = new MainWindowViewModel(SH.Format(GT._("Several installations of Zalnofen IDE was found on your computer.{0}Select version to run."), Environment.NewLine),
IdeVersion.GetInstalledIDE().Select((x) => new ProductInstallationView(x))
);
}
}
else if (solutionVersion != null && !solutionVersion.IsSet && IdeVersion.GetInstalledIDE().Count() > 0)
{
if (IdeVersion.GetInstalledIDE().Count() == 1)
{
forceVersion = IdeVersion.GetInstalledIDE().First();
}
else
{
// A file with no version information prefers the newest ER1 installation before falling back to
// the picker.
ProductInstallation newestER1Ide = IdeVersion.GetNewestER1Ide();
if (newestER1Ide != null)
{
forceVersion = newestER1Ide;
}
else
{
viewModel = new MainWindowViewModel(SH.Format(GT._("Solution file has no information about version.{0}It is recommended to open it in Zalnofen IDE ER1,{0}that cannot be found on your computer.{0}Select another version to open the solution."), Environment.NewLine),
IdeVersion.GetInstalledIDE().Select((x) => new ProductInstallationView(x))
);
}
}
}
else if (solutionVersion != null && solutionVersion.IsSet && IdeVersion.GetInstalledIDE().Count() == 0)
{
// The list here is empty, so the window only shows the message and OK stays disabled.
viewModel = new MainWindowViewModel(SH.Format(GT._("Zalnofen IDE cannot be found on your computer.{0}The solution file cannot be opened."), Environment.NewLine),
IdeVersion.GetInstalledIDE().Select((x) => new ProductInstallationView(x))
);
}
else
{
// Remaining cases, such as no IDE installed with no solution or an unversioned one, show the
// message alone.
viewModel = new MainWindowViewModel(GT._("Zalnofen IDE cannot be found on your computer."),
null
);
}

if (viewModel != null)
{
var app = new Application();
// Run blocks until the window closes. A cancelled window leaves Result null, so nothing is
// launched.
app.Run(new MainWindow(viewModel));
if (viewModel.Result != null)
{
forceVersion = viewModel.Result.WrappedItem;
}
}

if (forceVersion != null)
{
FileInfo exeFile = IdeVersion.GetInstallationExeFile(forceVersion);
if (exeFile == null || !exeFile.Exists)
{
// When no file info exists, the message names the install location instead.
throw new Exception(SH.Format(GT._("IDE execution file was not found on path {0}"), exeFile == null ? forceVersion.InstallLocation : exeFile.FullName));
}
exeFilePath = exeFile.FullName;
}

if (!String.IsNullOrEmpty(exeFilePath))
{
string productMode = string.Empty;
int revisionNumber = 0;
var exeVersion = IdeVersion.GetVersion_IdeExeFile(exeFilePath);
// The "launcher" mode is added only when the revision parses as an integer of at least 44300. For
// example, "44300" adds it, while "44299" or non-numeric text leaves it empty.
if (exeVersion.IsSet && int.TryParse(exeVersion.RevisionNumber, out revisionNumber) && revisionNumber >= 44300)
{
productMode = "launcher";
}

ProcessStartInfo startInfo = new ProcessStartInfo();
startInfo.FileName = exeFilePath;
// For example, a.ssn with launcher mode gives "\"a.ssn\" launcher". With no mode there is a
// trailing space.
startInfo.Arguments = String.IsNullOrEmpty(solutionFilePath) ?
String.Empty :
String.Format("\"{0}\" {1}", solutionFilePath, productMode);

// The IDE is started without waiting for it to exit.
new Process { StartInfo = startInfo }.Start();
}
}
catch (Exception e)
{
// Only the exception message is shown, and the launcher then exits.
MessageBox.Show(SH.Format(GT._("Exception was thrown:{0}{1}"), Environment.NewLine, e.Message), GT._("Zalnofen IDE Launcher exception"), MessageBoxButton.OK, MessageBoxImage.Hand);
}
}
}
}
