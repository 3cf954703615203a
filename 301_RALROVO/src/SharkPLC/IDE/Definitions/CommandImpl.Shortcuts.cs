/*
 * Provides the handlers for the reset-layout, save-layout, load-layout and apply-theme commands.
 * The layout commands keep the main window's DockingManager arrangement and the data grid settings
 * in sync with two files, PathNames.LayoutPath and PathNames.DataGridSettingsPath. Reset clears
 * the layout and then runs SaveLayout, so the layout file is overwritten from the cleared state.
 * Load repairs the saved layout before applying it: it drops panes whose ContentId repeats, writes
 * the cleaned XML back to the same file, and then restores it into the DockingManager.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Interactivity;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions
{
  static class CommandImpl
  {
    [CommandImplementation]
    static ICommand m_ResetLayoutCommandImplementation = new RoutedCommandModel<object>(
      BaseCommands.ResetLayout,
      x =>
      {
        var manager = Application.Current.MainWindow.GetFirstChild<DockingManager>();
        if(manager != null)
        {
          // Cleared before saving, so SaveLayout writes this cleared layout over the user's stored
          // arrangement.
          manager.Layout = null;

          BaseCommands.SaveLayout.InvokeIfCan();
        }

        // Grid settings are reset and saved even when no DockingManager is found.
        DataGridSettingsManager.Current.Reset();
        DataGridSettingsManager.Current.Save(PathNames.DataGridSettingsPath);
      },
      x => true);

    [CommandImplementation]
    static ICommand m_SaveLayoutCommandImplementation = new RoutedCommandModel<object>(
      BaseCommands.SaveLayout,
      x =>
      {
        var manager = Application.Current.MainWindow.GetFirstChild<DockingManager>();
        if(manager != null)
        {
          var layoutSerializer = new XmlLayoutSerializer(manager);

          // FileMode.Create makes the file but not a missing folder, so the folder is created
          // first.
          if(!PathNames.UserAppDataPath.Exists)
          {
            FileAccessLock.CreateDirectory(PathNames.UserAppDataPath);
          }

          FileAccessLock.PerformActionSafe(PathNames.LayoutPath,
            fs =>
            {
              // A null stream means the file could not be opened, and nothing is written.
              if(fs != null)
              {
                layoutSerializer.Serialize(fs);
              }
            },
            FileMode.Create,
            FileAccess.ReadWrite);

          // Here grid settings are saved only when a DockingManager exists.
          DataGridSettingsManager.Current.Save(PathNames.DataGridSettingsPath);
        }
      },
      x => true);

    [CommandImplementation]
    static ICommand m_LoadLayoutCommandImplementation = new RoutedCommandModel<object>(
      BaseCommands.LoadLayout,
      x =>
      {
        // FileInfo caches Exists, so it is refreshed to see writes or deletes made since it was
        // last read.
        PathNames.LayoutPath.Refresh();
        if(PathNames.LayoutPath.Exists)
        {
          var dictionary = new Dictionary<string, LayoutAnchorable>();
          var anchorablesToRemove = new List<LayoutAnchorable>();
          var serializer = new XmlSerializer(typeof(LayoutRoot));
          LayoutRoot layout = null;
          // Set inside the callback and acted on after PerformActionSafe returns, so the delete
          // happens outside the stream's use.
          var deleteFile = false;
          FileAccessLock.PerformActionSafe(PathNames.LayoutPath,
            fs =>
            {
              if (fs == null)
              {
                deleteFile = true;
                return;
              }

              try
              {
                layout = serializer.Deserialize(fs) as LayoutRoot;
              }
              catch
              {
                deleteFile = true;
                return;
              }

              // Keeps the first pane seen per ContentId and queues any later ones. The call order
              // below decides which one wins: root panel, top, right, left and bottom sides,
              // floating windows, then hidden. For example, if "Output" is in both the root panel
              // and Hidden, the Hidden copy is removed.
              Action<IEnumerable<LayoutAnchorable>> add = anchorables =>
              {
                foreach (var anchorable in anchorables)
                {
                  if (dictionary.ContainsKey(anchorable.ContentId))
                  {
                    anchorablesToRemove.Add(anchorable);
                  }
                  else
                  {
                    dictionary.Add(anchorable.ContentId, anchorable);
                  }
                }
              };

              add(layout.RootPanel.Descendents().OfType<LayoutAnchorable>());
              add(layout.TopSide.Descendents().OfType<LayoutAnchorable>());
              add(layout.RightSide.Descendents().OfType<LayoutAnchorable>());
              add(layout.LeftSide.Descendents().OfType<LayoutAnchorable>());
              add(layout.BottomSide.Descendents().OfType<LayoutAnchorable>());
              add(layout.FloatingWindows.SelectMany(w => w.Descendents().OfType<LayoutAnchorable>()));
              add(layout.Hidden);

              // Removal waits until all trees have been walked, so no tree changes while it is
              // being enumerated.
              foreach (var anchorable in anchorablesToRemove)
              {
                anchorable.Parent.RemoveChild(anchorable);
              }

              // Truncated first so that shorter XML leaves no stale bytes from the old file
              // behind.
              fs.SetLength(0);
              fs.Position = 0;
              serializer.Serialize(fs, layout);

              var layoutSerializer = new XmlLayoutSerializer(Application.Current.MainWindow.GetFirstChild<DockingManager>());

              // Rewound so the docking serializer reads the cleaned layout from its start.
              fs.Position = 0;
              layoutSerializer.Deserialize(fs);
            },
            FileMode.Open,
            FileAccess.ReadWrite,
            FileShare.None);

          if (deleteFile)
          {
            FileAccessLock.DeleteFile(PathNames.LayoutPath);
          }
        }

        // Grid settings load whether or not a layout file existed.
        PathNames.DataGridSettingsPath.Refresh();
        if (PathNames.DataGridSettingsPath.Exists)
        {
          DataGridSettingsManager.Current.Load(PathNames.DataGridSettingsPath);
        }
      },
      x => true);

    [CommandImplementation]
    static ICommand m_ApplyColorThemeCommandImplementation = new RoutedCommandModel<object>(
      BaseCommands.ApplyColorTheme,
      x => IDE.Infrastructure.ThemeManager.Current.ChangeTheme(),
      x => true);
  }
}
