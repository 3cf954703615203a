/*
 * Starts the shell application. It points native DLL loading at a folder chosen by process bitness
 * and keeps clipboard-open failures from ending the app. It then applies the configured culture,
 * runs the bootstrapper and queues the color theme and any command-line open on the dispatcher.
 */
namespace RALROVO.SharkPLC.IDE.Shell {
    using System;
    using System.Windows;
    using System.Windows.Threading;
    using RALROVO.ApplicationModel.Definitions.Commands;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Platforms;
    using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
    using RALROVO.SharkPLC.IDE.Definitions;

    using System.Diagnostics;

    public partial class App : Application {
        /// <summary>
        /// This is the HRESULT for a clipboard that cannot be opened; unchecked is needed because
        /// the hex value exceeds int.MaxValue and only fits as a negative int.
        /// </summary>
        private const int CLIPBRD_E_CANT_OPEN = unchecked((int)0x800401D0);

        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);
            // Only this COM error is marked handled; any other dispatcher exception stays
            // unhandled and takes the default path.
            DispatcherUnhandledException += (sender, exception) => {
                //do nothing, prevent the application from closing
                if (exception.Exception is System.Runtime.InteropServices.COMException comException && comException.ErrorCode == CLIPBRD_E_CANT_OPEN) {
                    exception.Handled = true;
                }
            };

            // The culture is set before the bootstrapper runs; the Default properties cover
            // threads created later, and the other two cover the current UI thread.
            var newCulture = new System.Globalization.CultureInfo(SettingsService.Current.Settings.CultureName);

            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture =
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture =
                System.Threading.Thread.CurrentThread.CurrentCulture =
                System.Threading.Thread.CurrentThread.CurrentUICulture = newCulture;

            var bootstrapper = new Bootstrapper();
            bootstrapper.Run();

            if(e.Args.Length > 0) {
                // Open runs at SystemIdle, which is below the Normal priority used for
                // ApplyColorTheme below, so the theme is applied before any files passed as
                // arguments are opened.
                MainWindow.Dispatcher.BeginInvoke((Action)(() => CommandableExtensions.InvokeIfCan(BaseCommands.Open, e.Args)), DispatcherPriority.SystemIdle);
            }
            MainWindow.Dispatcher.BeginInvoke((Action)(() => CommandableExtensions.InvokeIfCan(BaseCommands.ApplyColorTheme, null)));
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            Trace.WriteLine(e.ExceptionObject);
        }
        static App() {
            // The static constructor runs before any instance exists, so the unhandled-exception
            // trace and the DLL directory are set up before OnStartup.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // A 64-bit process uses the x64 folder under the application base, and a 32-bit
            // process uses the x86 folder.
            NativeLibraryUtils.SetDllDirectory(System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, Environment.Is64BitProcess ? "x64" : "x86"));
        }
    }
}
