/*
 * Edits a messaging configuration held in the shared ConfigurationDocument.Current, which is also
 * the window's DataContext. Selection from the active tab's tree control flows through bindings
 * into a property grid, and a timer keeps the document revalidated on the UI thread. The document
 * is opened and saved either as a local XML file or by downloading and uploading through alarm
 * server and domain server workers. Local and remote mode are told apart by whether
 * ClientDefinition is null. m_CurrentFile tracks the local path, and the title shows where the
 * document came from.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Authentication.ExtendedProtection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using RALROVO.AlarmServer.ApplicationModel;
using RALROVO.AlarmServer.DataModel.Data;
using RALROVO.AlarmServer.Messaging.DataModel;
using RALROVO.AlarmServer.Messaging.DataModel.ApplicationModel;
using RALROVO.AlarmServer.Messaging.Definition;
using RALROVO.AlarmServer.Messaging.UserControls.Dialogs;
using RALROVO.AlarmServer.ServerAccess;
using RALROVO.AlarmServer.Shared.Configuration;
using RALROVO.ApplicationModel;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Storage;
using RALROVO.Core.Persistence.Xml;
using RALROVO.DataModel;
using RALROVO.DataModel.PropertyGridViews;
using MessageBox = RALROVO.Controls.Wpf.MessageBox;

namespace RALROVO.AlarmServer.Messaging.Editor
{
  /// <summary>
  ///   Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    /// <summary>
    /// Holds the property grid that shows the current selection; the SelectedItems change callback
    /// writes into its TargetItems, so it must be set before any selection arrives, which the
    /// constructor does.
    /// </summary>
    public static readonly DependencyProperty PropertyGridViewProperty =
       DependencyProperty.Register("PropertyGridView", typeof(PropertyGridView), typeof(MainWindow), new UIPropertyMetadata(null));

    public PropertyGridView PropertyGridView
    {
      get { return (PropertyGridView)GetValue(PropertyGridViewProperty); }
      set { this.SetValue(PropertyGridViewProperty, value); }
    }

    /// <summary>
    /// Its change callback does nothing; the value is only kept in sync by the binding that
    /// RebindSelectedItem creates.
    /// </summary>
    public static readonly DependencyProperty SelectedItemProperty =
    DependencyProperty.Register(
      "SelectedItem",
      typeof(object),
      typeof(MainWindow),
      new PropertyMetadata(
        (o, args) =>
        {
        }
        )
    );
    public object SelectedItem
    {
      get { return this.GetValue(SelectedItemProperty); }
      set { this.SetValue(SelectedItemProperty, value); }
    }

    public static readonly DependencyProperty SelectedItemsProperty =
     DependencyProperty.Register(
       "SelectedItems",
       typeof(IEnumerable),
       typeof(MainWindow),
       new PropertyMetadata(
         (o, args) =>
         {
           // Clears TargetItems first so the grid never keeps showing items from an earlier
           // selection. It refills the grid only when the window's DataContext is a
           // ConfigurationDocument and the new value is not null.
           MainWindow mw = o as MainWindow;
           ConfigurationDocument doc = mw.DataContext as ConfigurationDocument;
           mw.PropertyGridView.TargetItems = null;
           if (doc != null && args.NewValue != null)
             mw.PropertyGridView.TargetItems = mw.SelectedItems.Cast<object>();
         }
         )
     );
    public IEnumerable SelectedItems
    {
      get { return (IEnumerable)GetValue(SelectedItemsProperty); }
      set { SetValue(SelectedItemsProperty, value); }
    }

    public static readonly DependencyProperty ErrorOverviewProperty =
      DependencyProperty.Register("ErrorOverview", typeof(ErrorOverview), typeof(MainWindow), new UIPropertyMetadata(null));

    /// <summary>
    /// Get and set error overview instance used in window
    /// </summary>
    public ErrorOverview ErrorOverview
    {
      get { return (ErrorOverview)GetValue(ErrorOverviewProperty); }
      set { SetValue(ErrorOverviewProperty, value); }
    }

    /// <summary>
    /// Prefix of every title; each title update appends the source (file path or server address and
    /// client) after it.
    /// </summary>
    private readonly string m_WindowTitle = "MCC editor, alarm server config: ";

    /// <summary>
    /// Keeping the timer in a field keeps it referenced; an unreferenced System.Threading.Timer can
    /// be collected and stop firing.
    /// </summary>
    private Timer m_ValidationTimer;

    public MainWindow()
    {
      InitializeComponent();
      // The SelectedItems callback relies on this DataContext being a ConfigurationDocument before
      // it fills the property grid.
      DataContext = ConfigurationDocument.Current;
      Title = m_WindowTitle + "empty";
      PropertyGridView = new PropertyGridView();
      // First tick after 1000 ms, then every 500 ms, on thread-pool threads. The same state object
      // is passed to every tick and serves as the lock in ScheduleValidateModel.
      m_ValidationTimer
        = new Timer(ScheduleValidateModel, new object(),
          1000, 500);
      ErrorOverview = new ErrorOverview();
    }

    private void RebindSelectedItem(object source)
    {
      BindingOperations.ClearBinding(this, SelectedItemProperty);
      BindingOperations.ClearBinding(this, SelectedItemsProperty);
      var binding = new Binding("SelectedItem") { Source = source };
      BindingOperations.SetBinding(this, MainWindow.SelectedItemProperty, binding);
      binding = new Binding("SelectedItems") { Source = source };
      BindingOperations.SetBinding(this, MainWindow.SelectedItemsProperty, binding);
    }

    /// <summary>
    /// Double-checked flag: the unlocked test skips locking while a validation is already queued.
    /// The test inside the lock stops two overlapping ticks from both queueing one. The flag stays
    /// set until ValidateModel runs, so at most one validation waits on the dispatcher at a time.
    /// ContextIdle priority lets it run only after input and rendering work.
    /// </summary>
    private void ScheduleValidateModel(object o)
    {
      if (!m_IsValidating)
      {
        lock (o)
        {
          if (!m_IsValidating)
          {
            m_IsValidating = true;
            Dispatcher.BeginInvoke(new Action(ValidateModel),
             DispatcherPriority.ContextIdle, null);
          }
        }
      }
    }

    /// <summary>
    /// Volatile because it is written on the UI thread by ValidateModel and read on timer threads.
    /// </summary>
    private volatile bool m_IsValidating = false;

    private void ValidateModel()
    {
      if (ConfigurationDocument.Current != null)
      {
        ConfigurationDocument.Current.RunTasks();
      }
      // Clearing the flag only after RunTasks lets the next timer tick queue the next validation.
      m_IsValidating = false;
    }

    private void mainTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // SelectionChanged bubbles up from selectors nested inside the tabs, so only events raised
      // by mainTab itself are handled.
      if (e.Source == mainTab)
      {
        var fe =
          FindSelectionContext((FrameworkElement)((TabItem)e.AddedItems[0]).Content);

        // Bindings now follow the tree control inside the newly selected tab, and that control
        // then receives the Refresh command if it accepts it.
        RebindSelectedItem(fe);

        if (DataModel.Commands.Refresh.CanExecute(null, fe))
        {
          DataModel.Commands.Refresh.Execute(null, fe);
        }
      }
    }

    /// <summary>
    /// Depth-first search of the visual tree that returns the first MessageClientTreeControl found,
    /// starting with the element itself, or null when the subtree has none.
    /// </summary>
    private FrameworkElement FindSelectionContext(FrameworkElement startwith)
    {
      if (startwith is UserControls.MessageClientTreeControl)
      {
        return startwith;
      }
      var l = VisualTreeHelper.GetChildrenCount(startwith);
      for (var i = 0; i < l; i++)
      {
        var e = VisualTreeHelper.GetChild(startwith, i) as FrameworkElement;
        if (e != null)
        {
          var ee = FindSelectionContext(e);
          if (ee != null)
          {
            return ee;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Path of the local file last opened or saved; null means Save must ask for a path first.
    /// </summary>
    string m_CurrentFile = null;

    private void CommandBinding_SaveExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // A ClientDefinition is set after a remote download or upload, so Save goes back to the
      // server in that case and to a file otherwise.
      if (ConfigurationDocument.Current.ClientDefinition != null)
      {
        CommandBinding_SaveRemoteExecuted(sender, e);
      }
      else
      {
        CommandBinding_SaveLocalExecuted(sender, e);
      }
    }

    private void CommandBinding_SaveRemoteExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // Passing false lets the upload reuse the stored server connection and client when they
      // exist.
      CommandBinding_MessageClientUploadExecuted(false);
    }

    private void CommandBinding_SaveLocalExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if (m_CurrentFile == null)
      {
        CommandBinding_SaveAsLocalExecuted(sender, e);
      }
      else
      {
        // CloseOutput makes disposing the writer also close the file; the existing file is
        // overwritten.
        var s = new XmlWriterSettings();
        s.CloseOutput = true;
        s.Indent = true;
        using (var w = XmlWriter.Create(m_CurrentFile, s))
        {
          ConfigurationDocument.Current.Save(w);
        }
      }
    }

    private void CommandBinding_SaveAsLocalExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      using (var d = new System.Windows.Forms.SaveFileDialog())
      {
        d.Title = "Save configuration";
        d.Filter = "Messaging client configuration|*.msgconfig|All Files|*.*";
        d.AddExtension = true;
        d.CheckFileExists = false;
        d.FilterIndex = 0;
        d.ValidateNames = true;
        if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          var s = new XmlWriterSettings();
          s.CloseOutput = true;
          s.Indent = true;
          using (var w = XmlWriter.Create(d.FileName, s))
          {
            ConfigurationDocument.Current.Save(w);
            // The path is remembered even in remote mode, but the title is changed only when the
            // document is local.
            m_CurrentFile = d.FileName;
            if (ConfigurationDocument.Current.ClientDefinition == null)
            {
              // In local mode nothing follows the " @ " separator.
              Title = m_WindowTitle + m_CurrentFile + " @ ";
            }
          }
        }
      }
    }

    private void CommandBinding_SaveAsRemoteExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // Passing true forces the user to pick a server and client again.
      CommandBinding_MessageClientUploadExecuted(true);
    }

    private void CommandBinding_OpenLocalExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      using (var d = new System.Windows.Forms.OpenFileDialog())
      {
        d.Title = "open configuration";
        d.Filter = "Messaging client configuration|*.msgconfig|All Files|*.*";
        d.AddExtension = true;
        d.CheckFileExists = true;
        d.FilterIndex = 0;
        d.ValidateNames = true;
        d.Multiselect = false;
        if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          var s = new XmlReaderSettings();
          s.CloseInput = false;
          using (var r = XmlReader.Create(d.FileName, s))
          {
            try
            {
              // Only after a successful load are the path and the mode changed. On failure
              // m_CurrentFile and the remote settings stay as they were.
              ConfigurationDocument.Current.LoadFrom(r);
              m_CurrentFile = d.FileName;

              // Clearing the remote settings puts the document in local mode, so a later Save
              // writes to this file.
              ConfigurationDocument.Current.ClientDefinition = null;
              ConfigurationDocument.Current.RemoteConfiguration = null;
              Title = m_WindowTitle + m_CurrentFile + " @ ";
            }
            catch (BadVersionException exc)
            {
              ProcessBadVersionException(exc);
            }
            catch (Exception exc)
            {
              MessageBox.Show(exc.Message, "Loading error");
            }
          }
        }
      }
    }



    private void CommandBinding_OpenRemoteExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      CommandBinding_MessageClientDownloadExecuted();
    }

    private void CommandBinding_NewLocalExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      ConfigurationDocument.Current.CreateEmpty();
      ConfigurationDocument.Current.ClientDefinition = null;
      ConfigurationDocument.Current.RemoteConfiguration = null;
      m_CurrentFile = null;
      // m_CurrentFile is null here and concatenates as empty, so the title becomes the prefix
      // followed by " @ ".
      Title = m_WindowTitle + m_CurrentFile + " @ ";
    }

    private void CommandBinding_NewRemoteExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      CommandBinding_MessageClientDownloadExecuted();
    }

    private void CommandBinding_OpenTestExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // Unlike New, this leaves ClientDefinition, RemoteConfiguration and the title unchanged.
      ConfigurationDocument.Current.CreateTest();
      m_CurrentFile = null;
    }

    /// <summary>
    /// Asks for alarm server and domain server connections, then for a client name. It then
    /// downloads three things in one progress dialog: the alarm server configuration, the messaging
    /// project and the domain server configuration. The results are applied to the document only
    /// after the alarm server part succeeds.
    /// </summary>
    private void CommandBinding_MessageClientDownloadExecuted()
    {
      var c = new Dialogs.Wpf.ConnectionDialog(new[] { "AlarmServer", "DomainServer" }, new string[0])
      {
        ConnectionProfilesService = new Dialogs.Wpf.FileConnectionProfilesService(),
        Owner = System.Windows.Application.Current.Windows[0],
        Title = DataModel.Resources.Commands.OpenRemote
      };

      bool? dr = c.ShowDialog();

      var cstr = string.Empty;
      var asd = c.SelectedConnectionProfile.GetServerIdentity("AlarmServer");
      var dsd = c.SelectedConnectionProfile.GetServerIdentity("DomainServer");

      // The client name is requested only when the connection dialog was confirmed; an empty or
      // null name aborts with a message.
      if (dr == true)
      {
        var csd = new ClientSelectorDialog(new FileInfo("clients_rep.conf")) { Owner = System.Windows.Application.Current.Windows[0] };
        dr = csd.ShowDialog();
        cstr = csd.SelectedClientName;
        if (string.IsNullOrEmpty(cstr))
        {
          MessageBox.Show(System.Windows.Application.Current.Windows[0], "Selected client name must be neither empty nor null", "Loading error");
          return;
        }
      }

      // dr now holds the client selector result, or the connection dialog result if that one was
      // not confirmed.
      if (dr != true)
      {
        return;
      }
      // Reset before downloading, so an abort in the progress dialog leaves the title showing
      // "empty".
      Title = m_WindowTitle + "empty";

      var clid = new ClientDefinition(cstr);


      // Connection details are stored in the document only after a successful download, so later
      // uploads can reuse them.
      var afsd = new RemoteConfiguration()
      {
        AlarmServerService = asd.Address,
        AlarmServerPassword = asd.Password,
        AlarmServerUser = asd.UserName,
        DomainServerService = dsd.Address,
        DomainServerPassword = dsd.Password,
        DomainServerUser = dsd.UserName
      };

      try
      {
        var conf = new AlarmServerClient("AlarmServerAccess", new Uri(asd.Address), true)
        {
          Credentials = new ServerCredentials()
          {
            Name = asd.UserName,
            Password = asd.Password,
            PasswordEncoding = PasswordEncoding.ClearText
          }
        };

        var sconfid = new AlarmServerConfigurationDownloadWorker(conf);

        // The project is stored beside the client configuration path with a ".proj" suffix. It is
        // parsed with XmlResolver set to null, so external resources referenced by the XML are not
        // fetched.
        var prid = AlarmServerWorker.CreateDownload<ConfigurationModel>(conf,
          DataId.FromPath(clid.ClientConfigPath + ".proj"), str => ConfigurationDocument.Load(new XmlTextReader(str) { XmlResolver = null }),
          "messaging projekt");
        var doms = new DomainServerConfigurationDownloadWorker(dsd);

        // The progress label shows the description of the first sub-item whose status is Started.
        // Anything but a true dialog result ends the download without touching the document.
        if (new ProgressDialogV2(new GroupWorkItem(gwi =>
          "stahuji " + gwi.SubItems.Where(i => i.WorkStatus == WorkItemStatus.Started).Select(i => i.WorkItemStateDescription)
          .FirstOrDefault(), false, sconfid, prid, doms))
        {
          Owner = System.Windows.Application.Current.Windows[0],
          CloseWhenFinished = true,
          Width = 300
        }.ShowDialog() != true)
        {
          return;
        }
        Title = m_WindowTitle + asd.Address + " @ " + cstr;

        // The alarm server configuration is required. The domain server and project results have
        // fallbacks below.
        if (sconfid.Error != null)
        {
          MessageBox.Show(System.Windows.Application.Current.Windows[0],
            "Obtained alarm server configuration is not valid",
            "Loading error");
          return;
        }

        // Remote mode is entered only here, after the alarm server data proved valid.
        ConfigurationDocument.Current.ClientDefinition = clid;
        ConfigurationDocument.Current.RemoteConfiguration = afsd;

        ConfigurationDocument.Current.AlarmServerConfiguration = sconfid.Data;
        ConfigurationDocument.Current.AlarmServerTrees = sconfid.Data.AlarmTrees.Items;

        if (doms.Error == null)
          ConfigurationDocument.Current.DomainServerConfiguration = doms.ParsedData;
        else
        {
          // Without domain data the editor continues, but user information is unavailable.
          ConfigurationDocument.Current.DomainServerConfiguration = null;
          MessageBox.Show(System.Windows.Application.Current.Windows[0],
            "Cannot get domain server configuration. Information about users will not be available during edit",
            "Loading error");

        }

        if (prid.Error == null)
        {
          ConfigurationDocument.Current.ConfigurationModel = prid.Data;
        }
        else
        {
          MessageBox.Show(System.Windows.Application.Current.Windows[0],
            "Obtained messaging server configuration is not valid, using empty",
            "Loading error");
          // A failed project download leaves an empty model while keeping the remote mode just
          // set.
          ConfigurationDocument.Current.CreateEmpty();
        }
      }
      catch (BadVersionException exc)
      {
        ProcessBadVersionException(exc);
      }
      catch (Exception exc)
      {
        MessageBox.Show(System.Windows.Application.Current.Windows[0], exc.Message, "Loading error");
      }
    }

    /// <summary>
    /// Uploads the engine definition, the project and alarm server data for the document's client.
    /// With ignoreRemoteConfiguration false and stored remote settings, no dialog is shown and dr
    /// stays null. The stored server and client are then used directly; this is the path Save takes
    /// in remote mode.
    /// </summary>
    private void CommandBinding_MessageClientUploadExecuted(bool ignoreRemoteConfiguration)
    {
      // A document with validation errors is never uploaded.
      if (ConfigurationDocument.Current.ErrorNodes.Count > 0)
      {
        MessageBox.Show(System.Windows.Application.Current.Windows[0],
          "An invalid configuration must not be uploaded to the server. Correct errors and try it again.",
          "Loading error");
        return;
      }

      bool? dr = null;

      var clid = ConfigurationDocument.Current.ClientDefinition;
      var remprop = ConfigurationDocument.Current.RemoteConfiguration;

      if (ignoreRemoteConfiguration || remprop == null)
      {
        var c = new Dialogs.Wpf.ConnectionDialog(new[] { "AlarmServer" }, new string[0])
        {
          ConnectionProfilesService = new Dialogs.Wpf.FileConnectionProfilesService(),
          Owner = System.Windows.Application.Current.Windows[0],
          Title = DataModel.Resources.Commands.SaveAsRemote
        };

        dr = c.ShowDialog();

        var asd = c.SelectedConnectionProfile.GetServerIdentity("AlarmServer");

        // Only the alarm server is chosen here, so the domain server fields are left empty.
        remprop = new RemoteConfiguration()
        {
          AlarmServerService = asd.Address,
          AlarmServerPassword = asd.Password,
          AlarmServerUser = asd.UserName,
          DomainServerService = "",
          DomainServerPassword = "",
          DomainServerUser = ""
        };
      }

      var cstr = string.Empty;

      if (dr == true)
      {
        // The client is asked for only after a newly confirmed connection, and only when forced or
        // when the document has no client yet. For example, remprop null with an existing clid
        // gives the connection dialog but keeps the stored client.
        if (ignoreRemoteConfiguration || clid == null)
        {
          var csd = new ClientSelectorDialog(new FileInfo("clients_rep.conf")) { Owner = System.Windows.Application.Current.Windows[0] };
          dr = csd.ShowDialog();
          cstr = csd.SelectedClientName;
          if (cstr == null || cstr == string.Empty)
          {
            MessageBox.Show(System.Windows.Application.Current.Windows[0], "Selected client name must be neither empty nor null", "Uploading error");
            return;
          }
          clid = new ClientDefinition(cstr);
        }
      }
      // Only an explicit false aborts. null means no dialog was shown and the stored settings
      // apply.
      if (dr == false)
      {
        return;
      }

      var conf = new AlarmServerClient("AlarmServerAccess", new Uri(remprop.AlarmServerService), true)
      {
        Credentials = new ServerCredentials()
        {
          Name = remprop.AlarmServerUser,
          Password = remprop.AlarmServerPassword,
          PasswordEncoding = PasswordEncoding.ClearText
        }
      };

      // CloseOutput is false so disposing each writer leaves the stream, supplied by the upload
      // worker, open.
      var s = new XmlWriterSettings()
      {
        CloseOutput = false,
        Indent = true
      };

      // The engine definition goes to ClientConfigPathV2 as the exported model. The project goes
      // to ClientConfigPath + ".proj", which is where the download reads it back.
      var engid = AlarmServerWorker.CreateUpload<ConfigurationDocument>(conf,
        DataId.FromPath(clid.ClientConfigPathV2), new MetadataClientPart("Konfigurace Dejvice"), ConfigurationDocument.Current,
        (data, str) =>
        {
          using (var wr = XmlWriter.Create(str, s))
            data.Export().WriteTo(new RalrovoXmlSerializer(wr));
        }, "messaging engine definice");

      var prid = AlarmServerWorker.CreateUpload<ConfigurationDocument>(conf,
        DataId.FromPath(clid.ClientConfigPath + ".proj"), new MetadataClientPart("Konfigurace Dejvice"), ConfigurationDocument.Current,
        (data, str) =>
        {
          using (var wr = XmlWriter.Create(str, s))
            data.Save(wr);
        }, "messaging projekt");

      IWorkItem srcid;
      // With a newly chosen server, its alarm server configuration is downloaded. Otherwise the
      // configuration already held by the document is uploaded back.
      if (dr == true)
        srcid = new AlarmServerConfigurationDownloadWorker(conf);
      else
        srcid = new AlarmServerConfigurationUploadWorker(conf, ConfigurationDocument.Current.AlarmServerConfiguration);

      // CloseWhenFinished is false, so the dialog stays open until the user closes it. Anything
      // but true ends the upload before the document or title change.
      if (new ProgressDialogV2(new GroupWorkItem(gwi => "nahravam " +
        gwi.SubItems.Where(i => i.WorkStatus == WorkItemStatus.Started).Select(i => i.WorkItemName).FirstOrDefault(),
        false,
        engid, prid, srcid))
      { CloseWhenFinished = false, Owner = System.Windows.Application.Current.Windows[0], Width = 300 }.ShowDialog() != true)
      {
        return;
      }

      // A bad alarm server download is only reported; the remote settings are still stored below.
      if (dr == true)
      {
        var srci = (AlarmServerConfigurationDownloadWorker)srcid;
        if (srci.Error != null)
        {
          MessageBox.Show(System.Windows.Application.Current.Windows[0],
            "Obtained alarm server configuration is not valid",
            "Loading error");
        }
        else
        {
          ServerConfiguration altID = srci.Data;
          ConfigurationDocument.Current.AlarmServerConfiguration = altID;
          ConfigurationDocument.Current.AlarmServerTrees = altID.AlarmTrees.Items;
        }
      }

      // Storing the connection and client makes later Save calls upload to the same target without
      // dialogs.
      ConfigurationDocument.Current.RemoteConfiguration = remprop;
      ConfigurationDocument.Current.ClientDefinition = clid;
      Title = m_WindowTitle + remprop.AlarmServerService + " @ " + clid.ClientFullId;
    }

    private void CommandBinding_ExitTestExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      Application.Current.Shutdown();
    }

    private void ProcessBadVersionException(BadVersionException exc)
    {
      // Shows the highest version this application reads next to the version found in the data.
      MessageBox.Show(System.Windows.Application.Current.Windows[0],
        string.Format("Provided configuration is of never version than this application can read.\n\nDesired version\t<={0}\nObtained version\t{1}",
        exc.NeededVersion,
        exc.ReadVersion), "Bad version error");
    }
  }
}
