/*
 * Bridges AlvoTix runtime connections to an OPC-style item server. CreateServerItems reads a
 * config file in one of two formats, builds an AlvoTixRefresher for each accepted connection, and
 * lets each refresher register its variables in four shared static tables before a background
 * thread is started. That thread asks every second for changed item handles, and RefreshItems
 * converts their values, qualities and timestamps and hands them to SetItemValue. WriteItems goes
 * the other way, converting incoming values and passing them to the refresher that owns each
 * variable. ShutdownSignal stops the thread before closing the connections.
 */
using System;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace QuaveTo
{
  public class AppPlugin : GenericServer
  {
    /// <summary>
    /// Byte distance between consecutive days in the 1588-byte schedule block, so day d starts at d
    /// * 224.
    /// </summary>
    private const int RCTPG_DAY_OFFSET = 224;
    /// <summary>
    /// Byte distance (28) between the eight transition slots of one day; slot s of day d starts at
    /// d * 224 + s * 28, e.g. day 2, slot 3 is at 448 + 84 = 532.
    /// </summary>
    private const int RCTPG_TRANSITION_OFFSET = 0x1C;
    /// <summary>
    /// Directory of the executing assembly with a trailing separator; the config and log file names
    /// are built on it.
    /// </summary>
    private static readonly string m_exec_path;
    /// <summary>
    /// Used as the timestamp of items that have no value yet, and as the fake value of DateTime
    /// items.
    /// </summary>
    private static DateTime m_minimal_time = new DateTime(1970, 1, 1);
    /// <summary>
    /// Holds the bare file name here; the static constructor prefixes it with m_exec_path.
    /// </summary>
    private static string m_log_name = "jalmedor_alvotix_opc_accessor.log";
    private static TraceListener m_log_listener;
    /// <summary>
    /// Maps an OPC item handle to its ExtendedVariableDescription, filled by each refresher's
    /// InitializeVariables. This table and the three below are Synchronized wrappers because the
    /// refresh thread and WriteItems callers may use them from different threads.
    /// </summary>
    private static Hashtable m_opc_id_extended_description_mapping;
    /// <summary>
    /// Maps a handle to a special tag name; "TPG_short" selects the 112-word ushort schedule
    /// layout, and any other entry selects the 1588-byte layout.
    /// </summary>
    private static Hashtable m_opc_id_special_tags_mapping;
    /// <summary>
    /// Maps an extended GUID to the latest VariableImage. An entry may hold a null image, which
    /// RefreshItems reports with quality 0.
    /// </summary>
    private static Hashtable m_ext_guid_var_image_mapping;
    /// <summary>
    /// Maps an extended GUID to the refresher that owns the variable. Writes are routed through it,
    /// and its DeviceDesc options are read from it.
    /// </summary>
    private static Hashtable m_ext_guid_var_image_owner_refresher_mapping;
    /// <summary>
    /// Holds every refresher created by CreateServerItems; the refresh thread and ShutdownSignal
    /// iterate over it.
    /// </summary>
    private static ArrayList m_refreshers;
    /// <summary>
    /// Shared empty values, sent as typed fake values for byte-array and special items.
    /// </summary>
    private static ByteArrayValue m_empty_alvotix_byte_array = new ByteArrayValue();
    private static byte[] m_empty_byte_array = new byte[0];
    /// <summary>
    /// One schedule switch point within a day. CompareTo orders by seconds since midnight, e.g.
    /// 01:02:03 compares as 3723.
    /// </summary>
    private class RCTPGDayTransition : IComparable
    {
      public long hour;
      public long minute;
      public long second;
      public uint function;
      #region IComparable Members

      public int CompareTo(object obj)
      {
        RCTPGDayTransition right = (RCTPGDayTransition)obj;
        return (hour * 60 * 60 + minute * 60 + second).CompareTo(right.hour * 60 * 60 + right.minute * 60 + right.second);
      }

      #endregion
    }

    /// <summary>
    /// The switch points of one weekday, kept in the order they were added; both packed layouts
    /// keep at most the first eight.
    /// </summary>
    private class RCTPGDay
    {
      public ArrayList tarnsitions;
      public RCTPGDay()
      {
        tarnsitions = new ArrayList();
      }
    }

    /// <summary>
    /// A week of seven days indexed 0..6. Each day is created up front, so callers can add
    /// transitions without null checks.
    /// </summary>
    private class RCTPGWeek
    {
      public RCTPGDay[] days;
      public RCTPGWeek()
      {
        days = new RCTPGDay[7];
        for (int i = 0; i < 7; ++i)
          days[i] = new RCTPGDay();
      }
    }

    /// <summary>
    /// Runs once before the class is first used. It makes sure a config file exists next to the
    /// assembly, then replaces all Trace listeners with a single log file. Any existing log file is
    /// deleted first, so each start begins an empty log.
    /// </summary>
    static AppPlugin()
    {
      m_exec_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar;
      CheckConfigPresence();
      m_log_name = m_exec_path + m_log_name;
      Trace.Listeners.Clear();
      if (File.Exists(m_log_name))
        File.Delete(m_log_name);
      m_log_listener = new TextWriterTraceListener(m_log_name);
      Trace.Listeners.Add(m_log_listener);
      MyTraceWriteLine(true, "JalmeDor AlvoTix OPC Accessor Server successfully started");
    }

    /// <summary>
    /// Writes the embedded default config next to the assembly only when alvotix_opc.config is
    /// absent, so an existing file is never overwritten. The copy runs in 16 KB chunks and ends at
    /// the first read that returns fewer bytes than the buffer. If the resource is missing, nothing
    /// is written and the later XmlDocument.Load in CreateServerItems throws.
    /// </summary>
    private static void CheckConfigPresence()
    {
      string dst = m_exec_path + "alvotix_opc.config";
      if (!File.Exists(dst))
      {
        Stream sourceStream = null;
        try
        {
          sourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("QuaveTo.Resources.alvotix_opc.config.default");
          if (sourceStream != null)
          {
            using (FileStream fs = new FileStream(dst, FileMode.Create))
            {

              byte[] data = new byte[16384];
              int bytesRead;
              do
              {
                bytesRead = sourceStream.Read(data, 0, 16384);
                fs.Write(data, 0, bytesRead);
              } while (bytesRead == 16384);
            }
          }
        }
        finally
        {
          if (sourceStream != null)
            sourceStream.Close();
        }
      }
    }

    /// <summary>
    /// Prefixes each message with the local time and a tab, then flushes at once so the log is
    /// current even if HandleCommonException kills the process.
    /// </summary>
    internal static void MyTraceWriteLine(bool date, string message)
    {
      Trace.WriteLine(string.Format("{0}\t{1}", DateTime.Now.ToString(), message));
      Trace.Flush();
    }

    /// <summary>
    /// Returns 0 once connections are set up and the refresh thread is running, and 1 otherwise. A
    /// root element named OPCServerConfiguration selects the attribute-based format with
    /// Connections/Connection elements; any other root is parsed as a ClientConfig. An exception
    /// escaping either path is logged and ends the process through HandleCommonException.
    /// </summary>
    public int CreateServerItems(string cmdParams)
    {
      // The tables are recreated on each call, so handle mappings from an earlier call are
      // discarded.
      m_refreshers = new ArrayList();
      m_opc_id_extended_description_mapping = Hashtable.Synchronized(new Hashtable());
      m_opc_id_special_tags_mapping = Hashtable.Synchronized(new Hashtable());
      m_ext_guid_var_image_mapping = Hashtable.Synchronized(new Hashtable());
      m_ext_guid_var_image_owner_refresher_mapping = Hashtable.Synchronized(new Hashtable());

      try
      {
        AppPlugin.MyTraceWriteLine(true, "Creating server items");
        XmlDocument doc = new XmlDocument();
        AppPlugin.MyTraceWriteLine(true, string.Format("Trying to open config file {0}", m_exec_path + "alvotix_opc.config"));
        doc.Load(m_exec_path + "alvotix_opc.config");
        if (doc.DocumentElement.Name == "OPCServerConfiguration")
        {
          foreach (XmlNode connections_node in doc.DocumentElement.ChildNodes)
          {
            if (connections_node.Name == "Connections")
            {
              DeviceDescription connection_description = new DeviceDescription();
              // The counter is incremented before use, so the first Connection gets index 1 here,
              // while the ClientConfig path numbers from 0.
              int runtime_index = 0;
              foreach (XmlNode node in connections_node.ChildNodes)
              {
                if (node.Name == "Connection")
                {
                  runtime_index++;

                  connection_description.BranchSeparator = ".";

                  // A missing attribute makes the indexer return null, so .Value throws and the
                  // catch supplies the default. The same pattern gives every default below and
                  // also covers numbers or booleans that fail to parse.
                  try
                  {
                    connection_description.Host = node.Attributes["Host"].Value;
                  }
                  catch
                  {
                    connection_description.Host = "localhost";
                  }

                  try
                  {
                    connection_description.Port = XmlConvert.ToInt32(node.Attributes["Port"].Value);
                  }
                  catch
                  {
                    connection_description.Port = 12345;
                  }

                  foreach (XmlNode child in node.ChildNodes)
                  {
                    switch (child.Name)
                    {
                      case "UserName":

                        try
                        {
                          connection_description.UserName = child.Attributes["Value"].Value;
                        }
                        catch
                        {
                          connection_description.UserName = "admin";
                        }

                        break;

                      case "Password":

                        try
                        {
                          connection_description.Password = child.Attributes["Value"].Value;
                        }
                        catch
                        {
                          connection_description.Password = "rw";
                        }

                        break;

                      case "VarSelect":

                        try
                        {
                          // Enum names are matched case-insensitively; an unknown name falls back
                          // to VisibleVars.
                          connection_description.VarSelect = (VariableSelection)Enum.Parse(typeof(VariableSelection), child.Attributes["Value"].Value, true);
                        }
                        catch
                        {
                          connection_description.VarSelect = VariableSelection.VisibleVars;
                        }

                        break;

                      case "OPCTagNamePrefix":

                        try
                        {
                          connection_description.NamePrefix = child.Attributes["Value"].Value;
                        }
                        catch
                        {
                          connection_description.NamePrefix = "AlvoTix";
                        }

                        break;

                      case "UseLocalTime":

                        try
                        {
                          connection_description.UseLocalTime = XmlConvert.ToBoolean(child.Attributes["Value"].Value);
                        }
                        catch
                        {
                          connection_description.UseLocalTime = true;
                        }

                        break;

                      case "ForceRefresh":

                        try
                        {
                          connection_description.ForceRefresh = XmlConvert.ToBoolean(child.Attributes["Value"].Value);
                        }
                        catch
                        {
                          connection_description.ForceRefresh = false;
                        }

                        break;

                      case "UseDefinitionFile":

                        try
                        {
                          connection_description.UseDefinitionFile = child.Attributes["Value"].Value;
                        }
                        catch
                        {
                          connection_description.UseDefinitionFile = null;
                        }

                        break;
                    }
                  }

                  // A connection gets a refresher only if it ends up with a prefix, a host and a
                  // nonzero port; otherwise it is skipped silently.
                  if (connection_description.NamePrefix != null && connection_description.Host != null && connection_description.Port != 0)
                  {
                    AlvoTixRefresher refresher = new AlvoTixRefresher(connection_description, runtime_index, null);
                    AppPlugin.MyTraceWriteLine(true, string.Format("Adding connection {0} to: {1} : {2}", connection_description.NamePrefix, connection_description.Host, connection_description.Port));
                    m_refreshers.Add(refresher);
                  }
                }
              }

              // The counter is passed by ref, so numbering continues from one refresher to the
              // next instead of restarting at 1000. An exception from one refresher is swallowed
              // so the others still initialize.
              int ext_guid_counter = 1000;
              foreach (AlvoTixRefresher refresher in m_refreshers)
              {
                try
                {
                  refresher.InitializeVariables(ref ext_guid_counter, m_opc_id_extended_description_mapping, m_opc_id_special_tags_mapping, m_ext_guid_var_image_mapping, m_ext_guid_var_image_owner_refresher_mapping);
                }
                catch { }
              }
              refreshThread = new Thread(new ThreadStart(RefreshThreadExecute));
              refreshThread.Name = "VariablesRefreshThread";
              refreshThread.Priority = ThreadPriority.Normal;
              refreshThread.Start();
              // Only the first Connections element is used. If the root has none, the method
              // returns 1 below without starting the thread.
              return 0;
            }
          }
          return 1;
        }

        // In the ClientConfig format, host, port, credentials and CID come from each connection
        // entry, and the CID becomes the tag name prefix.
        ClientConfig cfg = new ClientConfig(doc);
        for (int ii = 0; ii < cfg.Count; ii++)
        {
          ConnectionConfig cc = cfg[ii];
          DeviceDescription connection_description = new DeviceDescription();
          connection_description.Host = cc.Host;
          connection_description.Port = cc.Port;
          connection_description.UserName = cc.Credentials.User;
          connection_description.Password = cc.Credentials.Password;
          connection_description.NamePrefix = cc.CID;

          for (int jj = 0; jj < cc.ClientSpecificNodesCount; jj++)
          {
            XmlNode config_info = cc.GetClientSpecificNode(jj);
            // Only client-specific nodes named opc in this namespace carry OPC options; other
            // nodes are ignored. Element names here are lower camel case and are read from inner
            // text rather than from a Value attribute.
            if (config_info.Name == "opc" && config_info.NamespaceURI == "http://dev.jalmedor.net/xml/config/client/opc")
            {
              foreach (XmlNode child in config_info.ChildNodes)
              {
                switch (child.Name)
                {
                  case "varSelect":

                    try
                    {
                      connection_description.VarSelect = (VariableSelection)Enum.Parse(typeof(VariableSelection), child.InnerText, true);
                    }
                    catch
                    {
                      connection_description.VarSelect = VariableSelection.VisibleVars;
                    }

                    break;

                  case "useLocalTime":

                    try
                    {
                      connection_description.UseLocalTime = XmlConvert.ToBoolean(child.InnerText);
                    }
                    catch
                    {
                      connection_description.UseLocalTime = true;
                    }

                    break;

                  case "forceRefresh":

                    try
                    {
                      connection_description.ForceRefresh = XmlConvert.ToBoolean(child.InnerText);
                    }
                    catch
                    {
                      connection_description.ForceRefresh = false;
                    }
                    break;

                  case "branchSeparator":

                    try
                    {
                      connection_description.BranchSeparator = child.InnerText;
                    }
                    catch
                    {
                      connection_description.BranchSeparator = ".";
                    }

                    break;

                  case "definitionFile":

                    try
                    {
                      connection_description.UseDefinitionFile = child.InnerText;
                    }
                    catch
                    {
                      connection_description.UseDefinitionFile = null;
                    }

                    break;

                  case "createTypedFakeValues":

                    try
                    {
                      connection_description.CreateTypedFakeValues = XmlConvert.ToBoolean(child.InnerText);
                    }
                    catch
                    {
                      connection_description.CreateTypedFakeValues = false;
                    }

                    break;
                  case "exportShortTpg":

                    try
                    {
                      connection_description.ExportShortTpg = XmlConvert.ToBoolean(child.InnerText);
                    }
                    catch
                    {
                      connection_description.ExportShortTpg = false;
                    }
                    break;
                }
              }
            }
          }

          if (connection_description.NamePrefix != null && connection_description.Host != null && connection_description.Port != 0)
          {
            // Here the runtime index is the connection's position in the ClientConfig, starting at
            // 0.
            AlvoTixRefresher refresher = new AlvoTixRefresher(connection_description, ii, cc);
            AppPlugin.MyTraceWriteLine(true, string.Format("Adding connection {0} to: {1} : {2} [{3}]", connection_description.NamePrefix, connection_description.Host, connection_description.Port, cc.CID));
            m_refreshers.Add(refresher);
          }
        }
        int ext_guid_counter1 = 1000;
        foreach (AlvoTixRefresher refresher in m_refreshers)
        {
          try
          {
            refresher.InitializeVariables(ref ext_guid_counter1, m_opc_id_extended_description_mapping, m_opc_id_special_tags_mapping, m_ext_guid_var_image_mapping, m_ext_guid_var_image_owner_refresher_mapping);
          }
          catch { }
        }

        refreshThread = new Thread(new ThreadStart(RefreshThreadExecute));
        refreshThread.Name = "VariablesRefreshThread";
        refreshThread.Priority = ThreadPriority.Normal;
        refreshThread.Start();
        return 0;
      }
      catch (Exception ex)
      {
        AppPlugin.MyTraceWriteLine(true, "Server items couldn't be created due to: " + ex.Message);
        this.HandleCommonException(ex, true);
      }
      return 1;
    }

    static Thread refreshThread;
    /// <summary>
    /// Acts as both the stop request and its acknowledgement. While it is null the refresh loop
    /// keeps running; once ShutdownSignal assigns it, the loop exits and sets it.
    /// </summary>
    static ManualResetEvent StopThread = null;

    /// <summary>
    /// Stops the refresh thread first, waiting at most 5 seconds for its acknowledgement, then sets
    /// every refresher's stop flag and closes each one. A Close that throws is logged without
    /// ending the process.
    /// </summary>
    public void ShutdownSignal()
    {
      MyTraceWriteLine(true, "Shutting down...");

      StopThread = new ManualResetEvent(false);
      // WaitOne returns after 5000 ms even if the event was never set, so shutdown continues
      // either way.
      StopThread.WaitOne((int)5000, true);
      StopThread.Close();
      StopThread = null;

      // All refreshers are flagged before any of them is closed.
      foreach (AlvoTixRefresher refresher in AppPlugin.m_refreshers)
      {
        refresher.SetStopFlag();
      }

      foreach (AlvoTixRefresher refresher in AppPlugin.m_refreshers)
      {
        try
        {
          refresher.Close();
        }
        catch (Exception ex)
        {
          AppPlugin.MyTraceWriteLine(true, "Can't close connection " + refresher.RuntimeIndex);
          this.HandleCommonException(ex, false);
        }
      }

      MyTraceWriteLine(true, "Shut down");
    }

    /// <summary>
    /// Logs, pauses one second, and kills the current process when exit is true; with false it only
    /// logs and returns.
    /// </summary>
    public void HandleCommonException(System.Exception exc, bool exit)
    {
      AppPlugin.MyTraceWriteLine(true, "Killing the server: " + exc.Message);
      Thread.Sleep(1000);
      if (exit)
        Process.GetCurrentProcess().Kill();
    }

    /// <summary>
    /// Sends each value to the refresher owning its variable, with one SetVariables call per value;
    /// unknown handles are skipped. Returns 0 if at least one value was sent. Returns 1 if none
    /// were sent, or if an int item receives a non-int, in which case that item's error is set to 1
    /// and the remaining values are not processed. An exception ends the process.
    /// </summary>
    public int WriteItems(int instanceHandle, DeviceItemValue[] values, out int[] errors)
    {
      errors = new int[values.Length];
      for (int i = 0; i < values.Length; i++)
      {
        errors[i] = 0;
      }
      try
      {
        bool written = false;
        foreach (DeviceItemValue value in values)
        {
          ValueAttributes value_attributes = new ValueAttributes();
          int handle = value.Handle;
          ExtendedVariableDescription ext_desc = m_opc_id_extended_description_mapping[handle] as ExtendedVariableDescription;
          if (ext_desc != null)
          {
            AlvoTixRefresher refresher = m_ext_guid_var_image_owner_refresher_mapping[ext_desc.ExtGUID] as AlvoTixRefresher;
            if (refresher != null)
            {
              // Without an explicit quality and timestamp, the write is marked Good (192 maps to
              // Good) and stamped with the current UTC time.
              short quality = 192;
              DateTime timestamp = DateTime.UtcNow;

              if (value.QualitySpecified)
                quality = value.Quality;

              if (value.TimestampSpecified)
                timestamp = value.Timestamp;

              value_attributes.RuntimeAttributes.Quality = GetValueQuality(quality);
              value_attributes.RuntimeAttributes.Time = timestamp;

              VariableImageList vi = new VariableImageList();
              VariableImage write_vi = new VariableImage(ext_desc.Description.GUID, value.Value, ext_desc.Description.VariableType, value_attributes);
              // The conversions mirror RefreshItems: ints widen to long, schedules are rebuilt
              // from the packed layout chosen by the special tag name, and byte arrays are wrapped
              // in ByteArrayValue. Other types keep value.Value unchanged.
              if (write_vi.VariableType == RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableType.IntVariable)
              {
                if (!(value.Value is int))
                {
                  // The error slot is located by searching values for the current element.
                  errors[Array.IndexOf(values, value)] = 1;
                  return 1;
                }
                write_vi.Value = (long)(int)value.Value;
              }
              else if (write_vi.VariableType == RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableType.SpecialVariable)
              {
                object special_name = m_opc_id_special_tags_mapping[handle];
                if ("TPG_short".Equals(special_name))
                {
                  write_vi.Value = CreateTPGValueFromShort(value.Value);
                }
                else
                {
                  write_vi.Value = CreateTPGValueFromRC(value.Value);
                }
              }
              else if (write_vi.VariableType == RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableType.ByteArrayVariable)
              {
                write_vi.Value = new ByteArrayValue(Guid.Empty, value.Value as byte[]);
              }
              vi.AddVariable(write_vi);

              refresher.SetVariables(vi);
              written = true;
            }
          }
        }
        if (written)
          return 0;
      }
      catch (Exception exc)
      {
        HandleCommonException(exc, true);
      }

      return 1;
    }

    public int WriteItems(DeviceItemValue[] values, out int[] errors)
    {
      return WriteItems(0, values, out errors);
    }

    /// <summary>
    /// Packs a schedule into 112 ushorts: seven days of eight slots, each slot a pair of (minutes
    /// since midnight, function). E.g. a transition at 06:30:45 with function 3 becomes 390, 3, and
    /// the seconds are dropped. Unused slots become 65535, 65535, and transitions beyond the eighth
    /// in a day are left out.
    /// </summary>
    private ushort[] CreateShortTPG(VariableImage var_image)
    {
      RCTPGWeek tpg_week = CreateTPGWeek((TPGValue)var_image.Value);
      ushort[] short_tpg = new ushort[16 * 7];
      // Write position that advances by 2 per slot, so slot s of day d starts at d * 16 + s * 2.
      int good = 0;
      for (int day_ind = 0; day_ind < 7; ++day_ind)
      {
        RCTPGDay day = tpg_week.days[day_ind];
        for (int sp_ind = 0; sp_ind < 8; ++sp_ind)
        {
          if (sp_ind < day.tarnsitions.Count)
          {
            RCTPGDayTransition rct = (RCTPGDayTransition)day.tarnsitions[sp_ind];
            if (rct != null)
            {
              short_tpg[good] = (ushort)(rct.hour * 60 + rct.minute);
              short_tpg[good + 1] = (ushort)rct.function;
            }
          }
          else
          {
            short_tpg[good] = 65535;
            short_tpg[good + 1] = 65535;
          }
          good += 2;
        }
      }
      return short_tpg;
    }

    /// <summary>
    /// A null handle array means refresh every known item.
    /// </summary>
    public int RefreshItems(int[] appHandles)
    {
      // value, quality and time are reassigned for every handle that reaches SetItemValue. Handles
      // with no description, or with no GUID entry in the image table, are skipped and never sent.
      // An exception for a single handle is swallowed so the rest still refresh, and the result is
      // 0 in every case.
      short quality = 0;
      object value = null;
      DateTime time = m_minimal_time;

      try
      {
        if (appHandles == null)
        {
          // Takes a snapshot of every registered handle; the refresh thread itself passes only
          // changed IDs.
          appHandles = new int[m_opc_id_extended_description_mapping.Count];
          int pos = 0;
          foreach (DictionaryEntry entry in m_opc_id_extended_description_mapping)
          {
            appHandles[pos] = (int)entry.Key;
            pos++;
          }
        }

        foreach (int id in appHandles)
        {
          try
          {
            ExtendedVariableDescription vd = (m_opc_id_extended_description_mapping[id] as ExtendedVariableDescription);
            if (vd != null && m_ext_guid_var_image_mapping.ContainsKey(vd.ExtGUID))
            {
              VariableImage vi = (m_ext_guid_var_image_mapping[vd.ExtGUID] as VariableImage);
              if (!object.ReferenceEquals(vi, null))
              {
                if (vi.VariableType == RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableType.IntVariable)
                {
                  // The image holds a boxed long, which is unboxed as long and then narrowed to
                  // int, the type WriteItems requires for the reverse direction.
                  value = (int)(long)vi.Value;
                }
                else if (vi.VariableType == RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableType.SpecialVariable)
                {
                  object obj_special = m_opc_id_special_tags_mapping[id];
                  if ("TPG_short".Equals(obj_special))
                  {
                    value = CreateShortTPG(vi);
                  }
                  else
                  {
                    value = CreateJalmeDorTPG(vi);
                  }
                }
                else if (vi.VariableType == RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableType.ByteArrayVariable)
                {
                  // Only the raw bytes are sent, not the ByteArrayValue wrapper.
                  value = ((ByteArrayValue)vi.Value).DataArray;
                }
                else
                {
                  value = vi.Value;
                }

                time = vi.ValueAttrs.RuntimeAttributes.Time;

                // With ForceRefresh, a nonzero quality gets the current UTC time. If that quality
                // is good, it alternates with the clock: 216 on even minutes and 192 on odd ones,
                // e.g. 216 at 10:14 and 192 at 10:15. Quality 0 keeps the variable's own
                // timestamp.
                if (vd.Refresher.DeviceDesc.ForceRefresh)
                {
                  quality = GetOPCQuality(vi.ValueAttrs.RuntimeAttributes.Quality);

                  if (quality != 0)
                  {
                    time = DateTime.UtcNow;

                    if ((quality & 192) == 192)
                    {
                      if ((time.Minute % 2) == 0)
                        quality = 216;
                      else
                        quality = 192;
                    }
                  }
                }
                else
                {
                  quality = GetOPCQuality(vi.ValueAttrs.RuntimeAttributes.Quality);
                }

                // This runs after ForceRefresh, so a forced UtcNow is converted to local time as
                // well.
                if (vd.Refresher.DeviceDesc.UseLocalTime)
                  time = time.ToLocalTime();
              }
              else
              {
                // The image is present in the table but null, so the item gets quality 0 and the
                // 1970 timestamp. Its value stays null unless the owning refresher asks for typed
                // fake values, in which case a zero-like value of the declared type is sent.
                value = null;
                quality = 0;
                time = m_minimal_time;
                AlvoTixRefresher refr = m_ext_guid_var_image_owner_refresher_mapping[vd.ExtGUID] as AlvoTixRefresher;
                if (refr != null && refr.DeviceDesc.CreateTypedFakeValues)
                {
                  switch (vd.Description.VariableType)
                  {
                    case RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableType.BoolVariable:
                      value = false;
                      break;
                    case RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableType.ByteArrayVariable:
                      value = m_empty_alvotix_byte_array.DataArray;
                      break;
                    case RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableType.DateTimeVariable:
                      value = m_minimal_time;
                      break;
                    case RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableType.DoubleVariable:
                      value = 0.0;
                      break;
                    case RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableType.IntVariable:
                      value = 0;
                      break;
                    case RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableType.StringVariable:
                      value = "";
                      break;
                    case RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableType.SpecialVariable:
                      value = m_empty_byte_array;
                      break;
                    case RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableType.UndefinedVariable:
                    default:
                      value = null;
                      break;
                  }
                }
              }
              // SetItemValue is reached once for every handle that passed the description and GUID
              // checks.
              SetItemValue(id, value, quality, time);
            }
          }
          catch (Exception)
          {
          }
        }
      }
      catch (Exception)
      {

      }
      return 0;
    }

    /// <summary>
    /// Refreshes changed handles once per second until ShutdownSignal assigns StopThread, then sets
    /// the event to release ShutdownSignal. The stop check comes after the sleep, so a request is
    /// noticed only after the current refresh and its one-second pause.
    /// </summary>
    private void RefreshThreadExecute()
    {
      do
      {
        RefreshItems(GetChangedValuesIds(true));
        Thread.Sleep(1000);
      } while (StopThread == null);

      StopThread.Set();
    }

    /// <summary>
    /// Concatenates the change lists of all refreshers in list order, passing resetList unchanged
    /// to each one.
    /// </summary>
    private int[] GetChangedValuesIds(bool resetList)
    {
      ArrayList ids = new ArrayList();
      foreach (AlvoTixRefresher refr in m_refreshers)
        ids.AddRange(refr.GetChangedValuesIds(resetList));
      int[] res = new int[ids.Count];
      ids.CopyTo(res);
      return res;
    }

    /// <summary>
    /// Maps PLC quality to OPC: Good gives 192 (good) and anything else gives 0 (bad).
    /// </summary>
    public static short GetOPCQuality(ValueQuality quality)
    {
      // Good is tested as a bit mask, so Good combined with other flags still maps to 192.
      if ((quality & ValueQuality.Good) == ValueQuality.Good)
        return 192;
      else
        return 0;
    }

    /// <summary>
    /// Any OPC quality with both 192 bits set counts as Good; everything else counts as Bad.
    /// </summary>
    public static ValueQuality GetValueQuality(short opc_quality)
    {
      // 192 is a two-bit mask, so 216 (which contains both bits) maps to Good, while 64 alone maps
      // to Bad.
      if ((opc_quality & 192) == 192)
        return ValueQuality.Good;
      return ValueQuality.Bad;
    }

    /// <summary>
    /// Reads each item's Start as whole days plus a time of day and files a transition under that
    /// day. E.g. 2 days 07:15:30 goes to day 2 as hour 7, minute 15, second 30. Day numbers outside
    /// 0..6 are clamped, items keep their enumeration order, and function is Int64Value cast to
    /// uint.
    /// </summary>
    private RCTPGWeek CreateTPGWeek(TPGValue tpg)
    {
      RCTPGWeek rctpg_week = new RCTPGWeek();
      foreach (TPGItem item in tpg)
      {
        int day_index = ValidateDayIndex(item.Start.Ticks / TimeSpan.TicksPerDay);
        ValidateDayIndex(item.End.Ticks / TimeSpan.TicksPerDay);
        RCTPGDayTransition rct = new RCTPGDayTransition();
        rct.hour = (item.Start.Ticks % TimeSpan.TicksPerDay) / TimeSpan.TicksPerHour;
        rct.minute = ((item.Start.Ticks % TimeSpan.TicksPerDay) % TimeSpan.TicksPerHour) / TimeSpan.TicksPerMinute;
        rct.second = (((item.Start.Ticks % TimeSpan.TicksPerDay) % TimeSpan.TicksPerHour) % TimeSpan.TicksPerMinute) / TimeSpan.TicksPerSecond;
        rct.function = (uint)item.Int64Value;
        rctpg_week.days[day_index].tarnsitions.Add(rct);
      }
      return rctpg_week;
    }

    /// <summary>
    /// Clamps to 0..6, so 9 gives 6 and -1 gives 0.
    /// </summary>
    private int ValidateDayIndex(long day)
    {
      if (day > 6)
        return 6;
      if (day < 0)
        return 0;
      return (int)day;
    }

    /// <summary>
    /// Writes up to eight transitions per day into the block: hour, minute and second at offsets
    /// 0-2, the low byte of function at 4, and 1 at 8 to flag the slot. Bytes that are not written
    /// keep their prior value.
    /// </summary>
    private void FillRCStructure(RCTPGWeek tpg_week, byte[] rc_tpg)
    {
      for (int d = 0; d < 7; ++d)
      {
        RCTPGDay day = tpg_week.days[d];
        for (int s = 0; s < 8 && s < day.tarnsitions.Count; ++s)
        {
          RCTPGDayTransition sp = (RCTPGDayTransition)day.tarnsitions[s];
          int place = d * RCTPG_DAY_OFFSET + s * RCTPG_TRANSITION_OFFSET;
          rc_tpg[place] = (byte)sp.hour;
          rc_tpg[place + 1] = (byte)sp.minute;
          rc_tpg[place + 2] = (byte)sp.second;
          rc_tpg[place + 4] = (byte)sp.function;
          rc_tpg[place + 8] = 1; // Has Event
        }
      }
    }

    /// <summary>
    /// The block starts zeroed, so only slots that hold a transition have their event byte set to
    /// 1.
    /// </summary>
    private byte[] CreateJalmeDorTPG(VariableImage var_image)
    {
      RCTPGWeek tpg_week = CreateTPGWeek((TPGValue)var_image.Value);
      byte[] rc_tpg = new byte[1588];
      FillRCStructure(tpg_week, rc_tpg);
      return rc_tpg;
    }

    /// <summary>
    /// Rebuilds a slot's start as days plus time of day, taking the day from index / 224, e.g.
    /// index 532 gives day 2. An index outside the array gives TimeSpan.Zero.
    /// </summary>
    private static TimeSpan ParseTime(byte[] tpg_array, int index)
    {
      TimeSpan tempTime = TimeSpan.Zero;
      if (index >= 0 && (index + 3) < tpg_array.Length)
      {
        int day = index / RCTPG_DAY_OFFSET;
        byte hour = tpg_array[index];
        byte minute = tpg_array[index + 1];
        byte second = tpg_array[index + 2];
        tempTime = TimeSpan.FromDays(day) + TimeSpan.FromHours(hour) + TimeSpan.FromMinutes(minute) + TimeSpan.FromSeconds(second);
      }
      return tempTime;
    }

    /// <summary>
    /// A slot counts only when its byte at +8 lies inside the array and is exactly 1.
    /// </summary>
    private static bool IsEvent(byte[] tpg_array, int index)
    {
      bool is_event = (index >= 0) && ((index + 8) < tpg_array.Length) && (tpg_array[index + 8] == 1);
      return is_event;
    }

    /// <summary>
    /// Scans all 56 slots in day and slot order and turns each flagged slot into a TPGItem. The
    /// item's double, bool, long and string values all come from the function byte, with the bool
    /// taken from its lowest bit, so function 5 gives true. Only Start is set from the slot's time.
    /// </summary>
    private static TPGValue ParseRCTPGStructure(byte[] tpg_array)
    {
      List<TPGItem> items = new List<TPGItem>();
      for (int d = 0; d < 7; ++d)
      {
        for (int s = 0; s < 8; ++s)
        {
          int index = d * RCTPG_DAY_OFFSET + s * RCTPG_TRANSITION_OFFSET;
          if (IsEvent(tpg_array, index))
          {
            byte function = tpg_array[index + 4];
            TPGItem tempItem = new TPGItem();
            tempItem.Start = ParseTime(tpg_array, index);
            tempItem.DoubleValue = function;
            tempItem.BoolValue = ((function & 1) == 1);
            tempItem.Int64Value = function;
            tempItem.StringValue = function.ToString();
            items.Add(tempItem);
          }
        }
      }
      TPGItem[] itemsArray = new TPGItem[items.Count];
      items.CopyTo(itemsArray);
      return TPGValue.CreateWellDefined(itemsArray);
    }

    /// <summary>
    /// Anything other than a byte array of exactly 1588 bytes yields a minimal schedule rather than
    /// an error.
    /// </summary>
    private TPGValue CreateTPGValueFromRC(object val_array)
    {
      byte[] rc_tpg = val_array as byte[];
      if (rc_tpg != null && rc_tpg.Length == 1588)
      {
        return ParseRCTPGStructure(rc_tpg);
      }
      return TPGValue.CreateMinimalWellDefined();
    }

    /// <summary>
    /// The reverse of CreateShortTPG: reads 56 (minutes, function) pairs from a 112-element ushort
    /// array. A slot is skipped only when minutes is at least 1440 and function is 65535, which
    /// drops the padding. E.g. the day-1 pair 390, 3 becomes Start 1 day 06:30 with BoolValue true.
    /// An input of the wrong type or length gives a minimal schedule.
    /// </summary>
    private TPGValue CreateTPGValueFromShort(object Value)
    {
      ushort[] short_tpg = Value as ushort[];
      if (short_tpg != null && short_tpg.Length == 7 * 16)
      {
        List<TPGItem> items = new List<TPGItem>();
        int good = 0;
        for (int d = 0; d < 7; ++d)
        {
          for (int s = 0; s < 8; ++s)
          {
            ushort minutes = short_tpg[good];
            ushort func = short_tpg[good + 1];
            if (minutes < 1440 || func < 65535)
            {
              TPGItem tempItem = new TPGItem();
              tempItem.Start = new TimeSpan(TimeSpan.TicksPerMinute * minutes + TimeSpan.TicksPerDay * d);
              tempItem.DoubleValue = func;
              tempItem.BoolValue = ((func & 1) == 1);
              tempItem.Int64Value = func;
              tempItem.StringValue = func.ToString();
              items.Add(tempItem);
            }
            good += 2;
          }
        }
        TPGItem[] itemsArray = new TPGItem[items.Count];
        items.CopyTo(itemsArray);
        return TPGValue.CreateWellDefined(itemsArray);
      }
      return TPGValue.CreateMinimalWellDefined();
    }
  }

  /// <summary>
  /// Pairs an item name with its VariableDescription so descriptions can be ordered by name.
  /// </summary>
  class ExtendedDescription
  {
    public string ItemName;
    public VariableDescription Description;
    public ExtendedDescription(string item_name, VariableDescription description)
    {
      this.ItemName = item_name;
      this.Description = description;
    }
  }

  class ExtendedDescriptionComparer : IComparer<ExtendedDescription>
  {
    public ExtendedDescriptionComparer()
    {
    }
    #region IComparer<ExtendedDescription> Members

    /// <summary>
    /// Uses String.Compare, which is culture-sensitive and sorts a null name before any string.
    /// </summary>
    public int Compare(ExtendedDescription x, ExtendedDescription y)
    {
      return String.Compare(x.ItemName, y.ItemName);
    }

    #endregion
  }
}
