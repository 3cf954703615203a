/*
 * Wires the shell's layout commands to the docking manager found in the main window and to the
 * shared data grid settings. Save writes the dock layout into the layout file through
 * XmlLayoutSerializer and then saves the grid settings. Reset clears the layout and then calls
 * Save to overwrite that file. Load reads the file back, removes duplicate anchorables, rewrites
 * the file, applies it to the docking manager and then loads the grid settings. Every command's
 * can-execute predicate returns true.
 */
namespace RALROVO.SharkPLC.IDE.Definitions {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Xml.Serialization;
    using RALROVO.ApplicationModel.Definitions.Commands;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Utility;
    using RALROVO.Controls.Wpf;
    using RALROVO.SharkPLC.IDE.Controls;
    using RALROVO.SharkPLC.IDE.Infrastructure;
    using Xceed.Wpf.AvalonDock;
    using Xceed.Wpf.AvalonDock.Layout;
    using Xceed.Wpf.AvalonDock.Layout.Serialization;


    static class CommandImpl {
        [CommandImplementation] static ICommand m_ResetLayoutCommandImplementation
            = new RoutedCommandModel<object>(BaseCommands.ResetLayout
                , x => {
                    // The docking manager is looked up again on each call; if none is found, only
                    // the data grid settings are reset and saved.
                    var dockingManager = Application.Current.MainWindow.GetFirstChild<DockingManager>();
                    if(dockingManager != null) {
                        // Because Layout is cleared before SaveLayout runs, the file on disk is
                        // overwritten with whatever the manager holds after the clear, not with
                        // the discarded layout.
                        dockingManager.Layout = null;
                        BaseCommands.SaveLayout.InvokeIfCan(null);
                    }

                    DataGridSettingsManager.Current.Reset();
                    DataGridSettingsManager.Current.Save(PathNames.DataGridSettingsPath);
                }
                , x => true);

        [CommandImplementation] static ICommand m_SaveLayoutCommandImplementation
            = new RoutedCommandModel<object>(BaseCommands.SaveLayout
                , x => {
                    // Without a docking manager nothing is written, and that includes the data
                    // grid settings.
                    var dockingManager = Application.Current.MainWindow.GetFirstChild<DockingManager>();
                    if(dockingManager != null) {
                        var layoutSerializer = new XmlLayoutSerializer(dockingManager);

                        //fix for DENI-2330 - not able to save the application layout
                        if(!PathNames.UserAppDataPath.Exists) {
                            PathNames.UserAppDataPath.Create();
                        }

                        // FileMode.Create creates or truncates the file, and the directory must
                        // already exist for that, hence the check above; a null stream skips
                        // serialization, but the grid settings are still saved.
                        FileAccessLock.PerformActionSafe(PathNames.LayoutPath, (fs) => {
                            if(fs != null) {
                                layoutSerializer.Serialize(fs);
                            }
                        }, FileMode.Create, FileAccess.ReadWrite);
                        DataGridSettingsManager.Current.Save(PathNames.DataGridSettingsPath);
                    }
                }
                , x => true);

        [CommandImplementation] static ICommand m_LoadLayoutCommandImplementation
            = new RoutedCommandModel<object>(BaseCommands.LoadLayout
                , x => {
                    // Refresh updates the cached file info, so Exists reflects the disk now, for
                    // example after Reset has written the file or a failed load has deleted it.
                    PathNames.LayoutPath.Refresh();
                    if(PathNames.LayoutPath.Exists) {
                        //DENI-127451 -> Out of memory exception => duplicated occurrences of LayoutAnchorables are removed from the newly deserialized LayoutRoot.
                        //The easies way to workaround this weird behaviour is to deserialize manually the layout
                        Dictionary<String, LayoutAnchorable> dictionary = new Dictionary<String, LayoutAnchorable>();
                        // Holds anchorables whose ContentId was already seen earlier in the scan;
                        // only the first occurrence of each ContentId, kept in dictionary,
                        // survives.
                        List<LayoutAnchorable> anchorablesToRemove = new List<LayoutAnchorable>();
                        XmlSerializer serializer = new XmlSerializer(typeof(LayoutRoot));
                        LayoutRoot layout = null;
                        bool deleteFile = false;

                        // The file is opened for read and write with FileShare.None, because the
                        // same stream is read, truncated, rewritten and read again inside this
                        // callback.
                        FileAccessLock.PerformActionSafe(PathNames.LayoutPath, fs => {
                            if(fs == null) {
                                deleteFile = true;
                                return;
                            }

                            try {
                                // An unopenable stream or a parse failure flags the file for
                                // deletion instead of applying it.
                                layout = serializer.Deserialize(fs) as LayoutRoot;
                            } catch {
                                deleteFile = true;
                                return;
                            }
                            Action<IEnumerable<LayoutAnchorable>> checkAnchorables = anchorables => {
                                foreach(var anchorable in anchorables) {
                                    if(dictionary.ContainsKey(anchorable.ContentId)) {
                                        anchorablesToRemove.Add(anchorable);
                                    } else {
                                        dictionary.Add(anchorable.ContentId, anchorable);
                                    }
                                }
                            };
                            // The scan order decides which duplicate survives: root panel, then
                            // the top, right, left and bottom sides, then floating windows, then
                            // Hidden. For example, if "Output" is in both the root panel and
                            // Hidden, the hidden copy is removed.
                            checkAnchorables(layout.RootPanel.Descendents().OfType<LayoutAnchorable>());
                            checkAnchorables(layout.TopSide.Descendents().OfType<LayoutAnchorable>());
                            checkAnchorables(layout.RightSide.Descendents().OfType<LayoutAnchorable>());
                            checkAnchorables(layout.LeftSide.Descendents().OfType<LayoutAnchorable>());
                            checkAnchorables(layout.BottomSide.Descendents().OfType<LayoutAnchorable>());
                            checkAnchorables(layout.FloatingWindows.SelectMany(w => w.Descendents().OfType<LayoutAnchorable>()));
                            checkAnchorables(layout.Hidden);

                            // Removal waits until every region has been scanned, so the trees are
                            // not changed while they are being enumerated.
                            foreach(var anch in anchorablesToRemove) {
                                anch.Parent.RemoveChild(anch);
                            }

                            // Setting the length to zero drops any tail left over from the longer
                            // original content before the cleaned layout is written from the
                            // start.
                            fs.SetLength(0);
                            fs.Position = 0;
                            serializer.Serialize(fs, layout);
                            var layoutSerializer = new XmlLayoutSerializer(Application.Current.MainWindow.GetFirstChild<DockingManager>());
                            // Rewinding again lets XmlLayoutSerializer read back the
                            // duplicate-free XML just written and apply it to the main window's
                            // docking manager.
                            fs.Position = 0;
                            layoutSerializer.Deserialize(fs);

                        }
                        , FileMode.Open
                        , FileAccess.ReadWrite
                        , FileShare.None);

                        // Deletion runs only after the locked action has returned, so the stream
                        // is no longer held, and the next load finds no file.
                        if(deleteFile) {
                            FileAccessLock.DeleteFile(PathNames.LayoutPath);
                        }
                    }

                    PathNames.DataGridSettingsPath.Refresh();
                    // Grid settings are loaded whether or not a layout file existed or loaded
                    // correctly.
                    if(PathNames.DataGridSettingsPath.Exists) {
                        DataGridSettingsManager.Current.Load(PathNames.DataGridSettingsPath);
                    }
                }
                , x => true);

        [CommandImplementation] static ICommand m_ApplyColorThemeCommandImplementation
            = new RoutedCommandModel<object>(BaseCommands.ApplyColorTheme
                , x => ThemeManager.Current.ChangeTheme(null)
                , x => true);
    }
}
