/*
 * Binds the Help menu commands to their actions and installs process-wide handlers that report
 * unhandled exceptions. Each static field pairs a routed command with an execute delegate and a
 * can-execute delegate, and is marked with CommandImplementation. The link commands pick a URL
 * from the configured culture and send it through BaseCommands.OpenLink. Context help resolves a
 * HelpPathInfo from the current UI context and hands it to the HelpFileProcess singleton. The
 * static constructor subscribes the exception handlers when the type is first initialized, after
 * the static command fields have been created.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using RALROVO.SharkPLC.IDE.Views;
using Rectangle = System.Windows.Shapes.Rectangle;
using Application = System.Windows.Application;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static class HelpCommandImpl
    {
        #region Help Commands 


        /// <summary>
        /// Opens the support page for the configured culture. The culture name is lowered
        /// invariantly, so "CS-CZ" and "cs-cz" both pick the cs-cz page. Every other culture,
        /// including en-us and tr-tr, ends in the default branch, which repeats the initial value.
        /// Can-execute passes the command parameter to OpenLink.CanInvoke, not the chosen URL.
        /// </summary>
        [CommandImplementation]
        static ICommand m_ReportBugCommandImplementation = new RoutedCommandModel<Object>
            (HelpCommands.ReportBug, 
            x =>
            {
                String path = "http://vendor.example/en/products/technical-support";
                switch (SettingsService.Current.Settings.CultureName.ToLowerInvariant())
                {
                    case "cs-cz":
                        path = "http://vendor.example/produkty/technicka-podpora";
                        break;
                    case "en-us":
                    case "tr-tr":
                    default:
                        path = "http://vendor.example/en/products/technical-support";
                        break;

                }
                BaseCommands.OpenLink.InvokeIfCan(path);
            },
               x => BaseCommands.OpenLink.CanInvoke(x)
            );


        /// <summary>
        /// Builds a new AboutBox on each call. The AboutDialogOptionalContent constructor loads
        /// modules, release notes and licenses, and its Version becomes the shown assembly version.
        /// Colors come from the application resources rc_Background, rc_Foreground and
        /// rc_MenuBackground; a missing key or a value that is not a Brush gives null through the
        /// as-cast. The logo is the AboutBoxLogo brush from a separate resource dictionary, painted
        /// onto a Rectangle.
        /// </summary>
        [CommandImplementation]
        static ICommand m_AboutBoxCommandImplementation = new RoutedCommandModel<Object>
            (HelpCommands.AboutBox, 
            x =>
            {
                var content = new AboutDialogOptionalContent();

                ResourceDictionary logoDict = new ResourceDictionary()
                {
                    Source = new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.Help;component/Resources/Images/AboutBoxLogo.xaml")
                };

                var dialog = new AboutBox()
                {
                    Background = Application.Current.Resources["rc_Background"] as Brush,
                    Foreground = Application.Current.Resources["rc_Foreground"] as Brush,
                    BottomStripBackground = Application.Current.Resources["rc_MenuBackground"] as Brush,
                                        ProductName = GT._("Caldelio IDE"),
                    Icon = Application.Current.MainWindow.Icon,
                    LogoContent = new Rectangle() { Fill = logoDict["AboutBoxLogo"] as Brush },
                    OptionalContent = content,
                    AssemblyVersion = content.Version
                };
                // The result callback is empty, so nothing is done with what the dialog returns.
                dialog.ShowCommonDialog<AboutBox>(
                    _ => { },
                    null
                    );
            },
            x => true
            );

        /// <summary>
        /// The command parameter goes straight to GetHelpHandlers, where the string "showRoot"
        /// skips the context lookup and opens the root help file.
        /// </summary>
        [CommandImplementation]
        static ICommand m_ContextHelpCommandImplementation = new RoutedCommandModel<Object>
       (BaseCommands.Help,
        x => GetHelpHandlers(x),
        x => true
        );

        

        /// <summary>
        /// Unless the parameter's ToString is "showRoot", asks the UI context lookup for all
        /// "IContext" objects. From each object it builds one HelpPathInfo from the object's
        /// HelpPath metadata and one from its type's metadata, keeping only entries whose .chm file
        /// exists. Object-level entries win over type-level ones. With no match it falls back to
        /// the root help name, and if that file is missing too the command does nothing.
        /// </summary>
        private static void GetHelpHandlers(object x)
        {
            HelpPathInfo helpPathInfo = null;
            if (x == null || !x.ToString().Equals("showRoot"))
            {
                var iContext = GlobalContext.LookupManager.UIContextLookup["IContext"];

                var iContextHelpObjects = iContext.Select(c => HelpPathInfo.Create(MetadataProperties.HelpPath.Get(c))).Where(i => i.HelpFileExists).ToArray();
                var iContextTypeHelpObjects = iContext.Select(c => HelpPathInfo.Create(MetadataProperties.HelpPath.Get(c.GetType()))).Where(i => i.HelpFileExists).ToArray();
                if (iContextHelpObjects.Count() > 0)
                {
                    // Last() takes the final match in lookup order: if contexts A and B both have
                    // existing help files, B's file is opened.
                    helpPathInfo = iContextHelpObjects.Last();
                }
                if (helpPathInfo == null && iContextTypeHelpObjects.Count() > 0)
                {
                    helpPathInfo = iContextTypeHelpObjects.Last();
                }
            }

            if (helpPathInfo == null)
            {
                helpPathInfo = HelpPathInfo.Create("caldelio_ide");                
            }
            if (!helpPathInfo.HelpFileExists)
            {
                return;
            }
            // A null or empty topic opens the file at its default page; HelpPathInfo sets Topic to
            // null when the help path has no ';'.
            if (String.IsNullOrEmpty(helpPathInfo.Topic))
            {
                HelpFileProcess.GetInstance().ShowHelp(helpPathInfo.HelpFile);
                return;
            }
            HelpFileProcess.GetInstance().ShowHelp(helpPathInfo.HelpFile, helpPathInfo.Topic);
        }

        [CommandImplementation]
        static ICommand m_DownloadNewVersionCommandImplementation = new RoutedCommandModel<Object>
            (HelpCommands.DownloadNewVersion,
            x => 
            {
                String path = "https://www.vendor.example/en/software-ide";
                switch (SettingsService.Current.Settings.CultureName.ToLowerInvariant())
                {
                    case "cs-cz":
                        path = "https://www.vendor.example/cs/software-ide";
                        break;
                    case "en-us":
                    case "tr-tr":
                    default:
                        path = "https://www.vendor.example/en/software-ide";
                        break;

                }
                BaseCommands.OpenLink.InvokeIfCan(path);
            },
               x => true
            );

        #endregion

        static HelpCommandImpl()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // Application.Current must exist when this type is first initialized, because the
            // subscription dereferences it.
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
        }
        /// <summary>
        /// Set by the first dispatcher exception, so only that one shows the dialog and later
        /// dispatcher exceptions skip it; volatile makes the write visible across threads.
        /// </summary>
        private static volatile bool m_SecondRunExceptionServed = false;
        private static void Current_DispatcherUnhandledException(Object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            if (!m_SecondRunExceptionServed)
            {
                m_SecondRunExceptionServed = true;
                // The dialog runs on its own thread, which the dispatcher thread joins. The UI
                // thread therefore stays blocked until the user closes the dialog and the support
                // page launch returns.
                Thread thread = new Thread(x =>
                {
                    using (ThreadExceptionDialog ted = new ThreadExceptionDialog(e.Exception))
                    {
                        ted.ShowDialog();

                        System.Diagnostics.Process p = new Process();
                        try
                        {
                            // UseShellExecute lets the shell open the URL with its default
                            // handler; a failed launch is swallowed so it raises no new exception
                            // inside the handler.
                            p.StartInfo.UseShellExecute = true;
                            p.StartInfo.FileName = "http://vendor.example/produkty/technicka-podpora";
                            p.Start();
                        }
                        catch { }
                    }
                });
                thread.Start();
                thread.Join();
            }

        }
        /// <summary>
        /// Runs on whichever thread raised the exception and has no once-only flag, so every report
        /// shows the dialog. If ExceptionObject is not an Exception, the as-cast hands null to the
        /// dialog.
        /// </summary>
        private static void CurrentDomain_UnhandledException(Object sender, UnhandledExceptionEventArgs e)
        {
            using (ThreadExceptionDialog ted = new ThreadExceptionDialog(e.ExceptionObject as Exception))
            {
                ted.ShowDialog();

                System.Diagnostics.Process p = new Process();
                try
                {
                    p.StartInfo.UseShellExecute = true;
                    p.StartInfo.FileName = "http://vendor.example/produkty/technicka-podpora";
                    p.Start();
                }
                catch { }
            }
        }
    }


    
}
