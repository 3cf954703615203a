/*
 * Shows port monitor traffic for one channel as text, and can also append it to a timestamped file
 * under the solution directory. The constructor subscribes to channel clear and new-data events,
 * and closes the output file when the editing mode returns to default or the wrapped tab is
 * disabled. On each update, TryUpdateContent keeps only models for its own channel, drains their
 * queued entries, and formats each entry through a protocol handler. It then appends the text to
 * the document, trimmed to LineLimit lines, and to the file. Dispose closes the file and releases
 * the subscriptions. PortMonitorUnavailable has the same interface but shows nothing.
 */
#region Usings

using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.RibbonMenu;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.Core.Text;
using RALROVO.Core.Utility;
using RALROVO.Core.Nt;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.Helpers;
using RALROVO.SharkPLC.IDE.Definitions.PortMonitor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using ICSharpCode.AvalonEdit.Document;
using ItemModel = RALROVO.ApplicationModel.Infrastructure.Document.Item;
#endregion

namespace RALROVO.SharkPLC.IDE.Views.PortMonitor
{
  public class PortMonitorViewBase : ViewModelBase, IPortMonitorView
  {
    #region fields
    public static string DefaultViewKey { get { return "PortMonitor_Base"; } }

    /// <summary>
    /// Maximum number of document lines kept; WriteToDocument removes the oldest text once the
    /// count goes past it.
    /// </summary>
    protected const int LineLimit = 10000;

    protected readonly RalrovoTraceSource m_Trace;
    protected LookupBase m_Lookup;
    protected readonly PortMonitorTabBase m_WrappedItem;

    protected IDisposable m_ModeChangedSubscription;
    protected IDisposable m_EnabledChangedSubscription;
    protected IDisposable m_PortMonitorEventSubscription;

    protected TextWriter m_OutputFile;
    /// <summary>
    /// Save-to-file setting seen on the previous update, so the file is closed once when the
    /// setting turns from on to off.
    /// </summary>
    protected bool m_LastSaveToFileEnabledValue;

    bool m_WordWrap;

    #endregion

    #region creators

    public PortMonitorViewBase(PortMonitorTabBase wrappedItem)
    {
      m_Trace = TraceManager.Get(GetType(), "portmonitor", "debug");
      m_WrappedItem = wrappedItem;
      m_Lookup = GlobalContext.LookupManager.GetNewLookup(this, x => new CompositeLookup());

      // Both channel event subscriptions are combined so that Dispose releases them together. A
      // clear event empties the document only when its payload equals this tab's channel.
      m_PortMonitorEventSubscription = CompoundDisposable.Create(
        PortMonitorEvents.PortMonitorClearEvent.Subscribe(
        x =>
        {
          if (x.Equals(m_WrappedItem.Channel))
            Document.Text = String.Empty;
        }),
      PortMonitorEvents.PortMonitorNewData.Subscribe(
        x =>
        {
          // A payload that is not a ChannelStateModel becomes null, and TryUpdateContent ignores
          // null.
          TryUpdateContent(x as ChannelStateModel);
        }));

      m_ModeChangedSubscription = ApplicationEvents.EditingModeChangedEvent.Subscribe(
        modeChange =>
        {
          // Closing here resets m_OutputFile, so the next update with saving enabled opens a new
          // file with a new timestamp.
          if (modeChange.Item2.Equals(EditingModes.Default))
            CloseOutputFile();
        });

      m_EnabledChangedSubscription = m_WrappedItem.AddPropertyChangedHandler(x =>
      {
        if (!x.Enabled)
          CloseOutputFile();
      }, "Enabled");

      Document = new TextDocument();
      // An undo limit of zero keeps undo history from building up as text is appended
      // continuously.
      Document.UndoStack.SizeLimit = 0;
    }

    #endregion

    #region properties

    public bool WordWrap { get { return m_WordWrap; } set { ChangeProperty(ref m_WordWrap, value); } }
    public TextDocument Document { get; private set; }

    #endregion

    #region operations

    #region IPortMonitorView implementation
    public virtual void OnInvalidated()
    {
    }

    /// <summary>
    /// Any exception raised during processing or writing is logged as trace information and not
    /// rethrown, so one bad batch does not break the event subscription.
    /// </summary>
    public void TryUpdateContent(ChannelStateModel channelStateModel)
    {
      try
      {
        // Models are matched to this tab by channel name, not by reference.
        if (channelStateModel == null ||
            channelStateModel.ChannelName != ItemProperties.NameProperty.Get(m_WrappedItem.Channel))
          return;

        var output = new StringBuilder();
        ProcessEntries(channelStateModel, output);
        WriteToDocument(output);
        HandleSaveToFile(output);
      }
      catch (Exception e)
      {
        m_Trace.TraceInformation(String.Format("Error: {0}", e));
      }
    }
    #endregion

    #region processing functions

    protected virtual void ProcessEntries(ChannelStateModel channelStateModel, StringBuilder output)
    {
      // Dequeueing empties the model's queue, so each entry is shown at most once.
      while (channelStateModel.PortMonitorEntries.Count > 0)
      {
        var entry = channelStateModel.PortMonitorEntries.Dequeue();
        string result;
        // Entries with no handler, entries the handler rejects, and entries that produce empty
        // text are dropped.
        if (ConvertEntryToString(entry, m_WrappedItem.Channel, out result) && !String.IsNullOrEmpty(result))
          output.AppendLine(result);
      }
    }

    /// <summary>
    /// Finds the handler by the channel's communication protocol and the entry's tag, and returns
    /// false when there is none. For the Present time status, the text is prefixed with the local
    /// time as day.month.year and hours:minutes:seconds with four fraction digits. Times below
    /// MinimumValidTimestamp get the translated "Timestamp invalid" instead.
    /// </summary>
    protected bool ConvertEntryToString(PortMonitorEntry entry, ItemModel channel, out string result)
    {
      result = "";
      var protocol = ChannelProperties.CommunicationProtocol.Get(channel);
      var handler = PortMonitorHandlers.Current.GetHandler(protocol, entry.Tag);
      if (handler != null)
      {
        var isProcessed = handler.ProcessTag(entry, out result);
        if (isProcessed)
        {
          switch (handler.TimeStatus)
          {
            case PortMonitorTagTime.NoTime:
              break;
            case PortMonitorTagTime.Present:
              var timePrefix = (entry.Time < PortMonitorTagHandler.MinimumValidTimestamp)
                ? GT._("Timestamp invalid")
                : entry.Time.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss.ffff");
              result = timePrefix + " " + result;
              break;
            case PortMonitorTagTime.Timestamp:
              break;
          }
        }

        return isProcessed;
      }

      return false;
    }

    /// <summary>
    /// Inserting at the end offset of the last line appends at the end of the document. For
    /// example, after an insert that reaches 10005 lines, everything from the start through the end
    /// of Lines[5] is removed.
    /// </summary>
    void WriteToDocument(ISerializable output)
    {
      var lineCount = Document.Lines.Count;
      if (lineCount > 0)
        Document.Insert(Document.Lines[lineCount - 1].EndOffset, output.ToString());
      else
        Document.Insert(0, output.ToString());

      lineCount = Document.Lines.Count;
      if (lineCount > LineLimit)
        Document.Remove(0, Document.Lines[lineCount - LineLimit].EndOffset);
    }

    /// <summary>
    /// Opens the file lazily on the first enabled update and closes it when the setting was
    /// switched off since the last call. Each batch is flushed right away so the file stays
    /// current.
    /// </summary>
    void HandleSaveToFile(ISerializable output)
    {
      var isEnabled = ChannelProperties_Communication.PortMonitorSaveToFileProperty.Get(m_WrappedItem.Channel);
      if (isEnabled)
      {
        if (m_OutputFile == null)
        {
          CloseOutputFile();
          m_OutputFile = TryGetOutputFile();
        }
      }
      else if (m_LastSaveToFileEnabledValue)
      {
        CloseOutputFile();
      }

      m_LastSaveToFileEnabledValue = isEnabled;
      if (m_OutputFile != null)
      {
        m_OutputFile.Write(output.ToString());
        m_OutputFile.Flush();
      }
    }

    /// <summary>
    /// Builds the path from the solution's definition stream directory as
    /// portmonitor/yyMMdd_HHmmss_&lt;channel name&gt;.txt, and appends if that file already exists.
    /// Returns null when the channel has no solution ancestor, the directory is still missing, or
    /// opening fails; an open failure is reported through a task trace.
    /// </summary>
    TextWriter TryGetOutputFile()
    {
      var solution = m_WrappedItem.Channel.ParentsFirstOrDefault("solution");
      if (solution != null)
      {
        var solutionDirectory = ItemProperties.DefinitionStreamDirectoryProperty.Get(solution);
        var trafficDirectory = solutionDirectory + Path.DirectorySeparatorChar + "portmonitor";
        if (!Directory.Exists(trafficDirectory))
        {
          m_Trace.TraceInformation("Creating directory at: " + trafficDirectory);
          FileAccessLock.CreateDirectory(new DirectoryInfo(trafficDirectory));
        }

        // Checked again because the directory may still not exist after the create call.
        if (Directory.Exists(trafficDirectory))
        {
          var fileName = trafficDirectory + Path.DirectorySeparatorChar + DateTime.Now.ToString("yyMMdd_HHmmss") + "_" + ItemProperties.NameProperty.Get(m_WrappedItem.Channel) + ".txt";
          try
          {
            return File.AppendText(fileName);
          }
          catch (Exception e)
          {
            CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.DebugEngine, GT._("Port Monitor"), GT._("Cannot save to file {0}, {1}"), fileName, e.Message);
          }
        }
        else
        {
          m_Trace.TraceInformation("Directory " + trafficDirectory + " does not exist.");
        }
      }

      return null;
    }

    void CloseOutputFile()
    {
      if (m_OutputFile != null)
      {
        m_OutputFile.Close();
        m_OutputFile.Dispose();
        // Setting the field to null lets HandleSaveToFile open a fresh file later and makes
        // repeated calls harmless.
        m_OutputFile = null;
      }
    }

    #endregion

    protected override void OnFocused() { }

    protected override void OnUnfocused() { }

    /// <summary>
    /// Each field is set to null after disposal, so a second Dispose call does nothing more.
    /// </summary>
    public void Dispose()
    {
      CloseOutputFile();

      m_PortMonitorEventSubscription?.Dispose();
      m_PortMonitorEventSubscription = null;

      m_ModeChangedSubscription?.Dispose();
      m_ModeChangedSubscription = null;

      m_EnabledChangedSubscription?.Dispose();
      m_EnabledChangedSubscription = null;
    }
    #endregion
  }

  /// <summary>
  /// Has no document: Document is always null, WordWrap always reads false and ignores writes, and
  /// every operation does nothing.
  /// </summary>
  public class PortMonitorUnavailable : ViewModelBase, IPortMonitorView
  {
    #region fields

    public const string DefaultViewKey = "PortMonitor_Unavailable";

    LookupBase m_Lookup;

    #endregion

    #region creators

    public PortMonitorUnavailable(PortMonitorTabBase wrappedItem)
    {
      m_Lookup = GlobalContext.LookupManager.GetNewLookup(this, x => new CompositeLookup());
    }

    #endregion

    #region properties

    public TextDocument Document { get { return null; } }
    public bool WordWrap { get { return false; } set { } }
    #endregion

    #region operations

    protected override void OnFocused() { }

    protected override void OnUnfocused() { }

    public void Dispose()
    {
    }

    #region IPortMonitorView implementation
    public void TryUpdateContent(ChannelStateModel channelStateModel)
    {
    }

    public void OnInvalidated()
    {
    }
    #endregion
    #endregion
  }
}
