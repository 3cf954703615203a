/*
 * Decides, before a solution is opened, whether the running IDE instance continues or the solution
 * is handed to another installed IDE version. The public entry point compares the version read
 * from the solution file with the running IDE's version. It then either proceeds directly, offers
 * to launch a matching installation, asks whether to continue here when fewer than two
 * installations exist, or shows a selection dialog. Launching goes through RunNewIde, which may
 * close this instance before starting the new process with the solution path. A false result from
 * any path means the caller must stop opening the solution.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    using RALROVO.ApplicationModel.Definitions.Commands;
    using RALROVO.Controls.Wpf;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Gettext;
    using RALROVO.SharkPLC.IDE.Controls;
    using MessageBox = RALROVO.SharkPLC.IDE.Controls.MessageBox;
    using RALROVO.SharkPLC.IDE.Views.Dialog;

    using Microsoft.Deployment.WindowsInstaller;

    public static class IdeVersionValidator
    {
        /// <summary>
        /// Checks if solution should be opened in current application instance.
        /// If not, asks whether solution should be opened in another version instance.
        /// Returns <see langword="true"/> when the solution should be opened in current instance.
        /// After <see langword="false"/>, application shouldn't continue opening solution.
        /// </summary>
        public static async Task<bool> OpenInCurrentOrAnotherInstance(string fileName)
        {
            // When the file yields no set version, the unversioned branch below handles it and
            // always returns before the equality check.
            IdeVersion solutionFileVersion = IdeVersion.GetVersion_SsnFile(fileName);
            IdeVersion currentVersion = IdeVersion.GetVersion_CurrentIde();

            if (!solutionFileVersion.IsSet)
            {
                // For an unversioned file the installation returned here is preferred; a null
                // result falls through to the installation count check.
                ProductInstallation ideInstallation = IdeVersion.GetNewestER1Ide();

                if (ideInstallation != null)
                {
                    return await RunInAnotherVersion(
                        ideInstallation: ideInstallation,
                        fileName: fileName,
                        message: SH.Format(
                            GT._(@"Solution file has no information about version.{0}Open it in Zalnofen IDE ER1 (recommended)?"),
                            Environment.NewLine));
                }

                // With fewer than two installed IDEs, for example only the running one, there is
                // nothing else to choose, so the user is only asked whether to continue here.
                if (IdeVersion.GetInstalledIDE().Count() < 2)
                {
                    return OpenInCurrentInstance(message: SH.Format(
                        GT._(@"Solution file has no information about version.{1}It is recommended to open it in Zalnofen IDE ER1, that cannot be found on your computer.{1}Open the solution in current {0}?"),
                        currentVersion.DisplayName,
                        Environment.NewLine));
                }

                return await SelectFromMultipleInstallations(
                    fileName: fileName,
                    solutionFileVersion: solutionFileVersion,
                    hintMessage: SH.Format(
                        GT._(@"Solution file has no information about version.{0}It is recommended to open it in Zalnofen IDE ER1,{0}that cannot be found on your computer.{0}Select another version to open the solution."),
                        Environment.NewLine));
            }

            // Equal versions are the only case that returns true without showing any prompt.
            if (currentVersion.Equals(solutionFileVersion))
            {
                return true;
            }

            // A null installation means the solution's own version is not installed, so the code
            // falls back to the count and selection logic below.
            ProductInstallation productInstallation = solutionFileVersion.GetVersionInstallation();
            if (productInstallation != null)
            {
                return await RunInAnotherVersion(
                    ideInstallation: productInstallation,
                    fileName: fileName,
                    message: SH.Format(
                        GT._(@"Solution file was created in {0}.{2}Current running instance is {1}.{2}Open it in {0} (recommended)?"),
                        solutionFileVersion.DisplayName,
                        currentVersion.DisplayName,
                        Environment.NewLine));
            }

            if (IdeVersion.GetInstalledIDE().Count() < 2)
            {
                return OpenInCurrentInstance(message: SH.Format(
                    GT._(@"Solution file was created in {0}{2}that cannot be found on your computer.{2}Open the solution in current {1}?"),
                    solutionFileVersion.DisplayName,
                    currentVersion.DisplayName,
                    Environment.NewLine));
            }

            return await SelectFromMultipleInstallations(
                fileName: fileName,
                solutionFileVersion: solutionFileVersion,
                hintMessage: SH.Format(
                    GT._(@"Solution file was created in {0}{1}that cannot be found on your computer.{1}Select another version to open the solution."),
                    solutionFileVersion.DisplayName,
                    Environment.NewLine));
        }

        /// <summary>
        /// Maps the three-way prompt to the caller's contract: No returns true and continues here,
        /// Yes launches the other installation and returns false, and Cancel returns false without
        /// launching anything.
        /// </summary>
        private static async Task<bool> RunInAnotherVersion(
            ProductInstallation ideInstallation,
            string fileName,
            string message)
        {
            // The nullable result is read as true for Yes, false for No and null for Cancel.
            bool? result = MessageBox.Show(
                message: message,
                title: GT._("Open solution"),
                button: MessageBoxButton.YesNoCancel);

            if (result == false)
            {
                // Continue with current version
                return true;
            }

            if (result == true)
            {
                // The close question is left to RunNewIde, so it prompts separately before
                // launching.
                await RunNewIde(
                    ideInstallation: ideInstallation,
                    fileName: fileName,
                    closeCurrentInstance: false,
                    showCloseIdeMessage: true);
            }

            // It should not continue with opening stuff in current instance
            return false;
        }

        /// <summary>
        /// Only Yes continues in the current instance.
        /// </summary>
        private static bool OpenInCurrentInstance(string message)
        {
            // Yes is the only answer that returns true; both No and a closed dialog return false.
            bool? result = MessageBox.Show(
                message: message,
                title: GT._("Open solution"),
                button: MessageBoxButton.YesNo);

            if (result != true)
            {
                // No or cancel - stops application
                return false;
            }

            // User accepts to continue in current application version instance.
            return true;
        }

        /// <summary>
        /// Select ide installation to open the solution in.
        /// User may select none of the listed in which case <see langword="false"/> is returned
        /// and no instance of Ide must continue after opening solution or file.
        /// </summary>
        private static async Task<bool> SelectFromMultipleInstallations(string fileName, IdeVersion solutionFileVersion, string hintMessage)
        {
            // The hint explains why the dialog appears; the dialog itself supplies the chosen
            // installation and the close choice.
            SelectIdeVersionDialog selectVersionDialog = new SelectIdeVersionDialog()
            {
                HintMessage = hintMessage,
            };

            await selectVersionDialog.ShowAsync(GT._("Select version of Caldelio IDE"));

            if (!selectVersionDialog.HasResult)
            {
                // User cancels selection - application mustn't continue with opening anything
                return false;
            }

            // The dialog can also send the solution back to this instance, which is the only true
            // result here.
            if (selectVersionDialog.OpenInCurrentInstance)
            {
                return true;
            }

            // No extra close prompt is shown because the dialog already supplied
            // CloseCurrentInstance.
            await RunNewIde(
                ideInstallation: selectVersionDialog.Result,
                fileName: fileName,
                closeCurrentInstance: selectVersionDialog.CloseCurrentInstance,
                showCloseIdeMessage: false);

            // It should not continue with opening files in current instance
            return false;
        }

        /// <summary>
        /// Launches the given installation with the solution. A missing executable, or Cancel on
        /// the close prompt, returns without launching, and callers still return false in either
        /// case.
        /// </summary>
        private static async Task RunNewIde(
            ProductInstallation ideInstallation,
            string fileName,
            bool closeCurrentInstance,
            bool showCloseIdeMessage)
        {
            FileInfo ideToRun = IdeVersion.GetInstallationExeFile(ideInstallation);

            // The error text uses the executable path when one was resolved and otherwise falls
            // back to the installation folder.
            if (ideToRun == null || !ideToRun.Exists)
            {
                MessageBox.Show(
                    SH.Format(GT._("Caldelio IDE execution file wasn't found on path {0}"), ideToRun?.FullName ?? ideInstallation.InstallLocation),
                    GT._("Open Caldelio IDE failed"),
                    MessageBoxButton.OK);

                return;
            }

            // Yes sets closing, No keeps this instance open, and Cancel aborts the launch
            // entirely.
            if (showCloseIdeMessage)
            {
                IdeVersion destinationInstanceVersion = IdeVersion.GetVersion_IdeExeFile(ideToRun.FullName);

                // Ask whether to close current instance.
                bool? setCloseCurrentInstance = MessageBox.Show(
                    SH.Format(
                        GT._(@"Solution file will be opened in new instance of{1}{0}.{1}Do you want to close current instance of Caldelio IDE?"),
                        destinationInstanceVersion.DisplayName,
                        Environment.NewLine),
                    GT._("Open solution"),
                    MessageBoxButton.YesNoCancel);

                if (setCloseCurrentInstance == null)
                {
                    return;
                }

                // Only true or false can reach this line because null has already returned.
                closeCurrentInstance = setCloseCurrentInstance.GetValueOrDefault();
            }

            if (closeCurrentInstance)
            {
                // The exit command is awaited before the new process starts, so the launch happens
                // only after it completes.
                await BaseCommands.ApplicationExit.Invoke(null);
            }

            LaunchIdeProcess(
                ideToRun: ideToRun,
                solution: fileName);
        }

        /// <summary>
        /// Starts the executable with the quoted solution path, adding the "launcher" argument only
        /// when the target executable's revision parses as an integer of at least 44300.
        /// </summary>
        private static void LaunchIdeProcess(FileInfo ideToRun, string solution)
        {
            string solutionFileArgument = string.Empty;

            IdeVersion version = IdeVersion.GetVersion_IdeExeFile(ideFile: ideToRun.FullName);

            // Example: revision "44310" gives arguments "\"x.ssn\" launcher", while "44299", a
            // non-numeric revision or an unset version gives "\"x.ssn\" " with a trailing space.
            if (version.IsSet
                && int.TryParse(s: version.RevisionNumber, result: out int versionNumber)
                && versionNumber >= 44300)
            {
                // IDE of revision version 44300+ supports launchers.
                solutionFileArgument = "launcher";
            }

            // Quoting keeps a solution path that contains spaces as a single argument.
            Process ideProcess = new Process()
            {
                StartInfo =
                {
                    FileName = ideToRun.FullName,
                    Arguments = $"\"{solution}\" {solutionFileArgument}"
                }
            };

            // Start returns without waiting for the new instance.
            ideProcess.Start();
        }
    }
}
