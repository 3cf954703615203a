/*
 * Runs a background thread that periodically samples the device's selected variables, pushes them
 * to the database through DataManipulation and reports each outcome in a status variable. Every
 * cycle first retries one batch from the file buffer. If saving is enabled and either the interval
 * has elapsed or the save-now flag has risen, it then builds a batch from good-quality values and
 * sends it. Start has to come before Stop, which waits for the thread to finish its current cycle,
 * and connection probing runs only until one URL answers.
 */
namespace RALROVO.AlvoTix.Engine
{
  using System;
  using System.Collections.Generic;

  using RALROVO.EvaluationEngine.FBD;
  using RALROVO.EvaluationEngine.FBD.Variables;
  using RALROVO.AlvoTix.DataAccess;
  using RALROVO.AlvoTix.DataAccess.RemoteAccess;
  using RALROVO.AlvoTix.DataAccess.Server;
  using RALROVO.AlvoTix.Engine.TorsaRixAccess;
  using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

  internal class TorsaRixStore
  {
    /// <summary>
    /// Version passed both to the variable description list and to status writes.
    /// </summary>
    private static readonly RemoteVersion m_RemoteVersion = new RemoteVersion(0,7,0,0);
    private static readonly int m_MaxArrayLength = 16384;

    private const long JALMEDOR_DB_STATUS_UNKNOWN = -1;
    private const long JALMEDOR_DB_STATUS_ERROR = 0;
    private const long JALMEDOR_DB_STATUS_CONNECTED = 1;
    private const long JALMEDOR_DB_STATUS_NO_BUFFER_SPACE = 10;
    private const long JALMEDOR_DB_STATUS_EXCEPTION = 11;
    private const long JALMEDOR_DB_STATUS_NO_CONNECTION = 12;
    private const long JALMEDOR_DB_STATUS_NO_SENDING_INTERVAL = 20;

    public TorsaRixStore(AlvoTixDevice device, string user, string password, string[] torsaRixUrls, string alvoTixRtId, int saveInterval, 
      VariableSelection typeOfVariablesToSend, int maxFileBufferSize, string bufferFilesPath, int valuesInRequest,
      int requestTimeout, bool useRtcForTimestamp, int decimals, string httpProxy, string httpProxyUserName, string httpProxyPassword, string httpProxyUserDomain) 
    {
      m_SessionId = Guid.NewGuid();
      m_User = user;
      m_Password = password;
      CreateAvailableTorsaRixsList(torsaRixUrls);      
      m_AlvoTixRtId = alvoTixRtId;
      m_SaveInterval = saveInterval;
      m_TypeOfVariablesToSave = typeOfVariablesToSend;
      m_FileBufferSize = maxFileBufferSize;
      m_ValuesInRequest = valuesInRequest;
      m_RequestTimeout = requestTimeout;
      m_UseRtcForTimestamp = useRtcForTimestamp;
      m_Decimals = decimals;
      m_HttpProxy = httpProxy;
      m_HttpProxyUserName = httpProxyUserName;
      m_HttpProxyPassword = httpProxyPassword;
      m_HttpProxyUserDomain = httpProxyUserDomain;

      // The buffer gets the same kilobyte size as m_FileBufferSize, and a size of 0 disables file
      // writes.
      m_DataBuffer = new FileDataBuffer(bufferFilesPath, maxFileBufferSize);

      //m_SaveInterval eqals to zero => don't save, only events
      if (m_SaveInterval<0) 
        m_SaveInterval = 60;

      m_Device = device;
      if (m_Device != null) {
        m_SavingEnabledVariable = m_Device.InternalDataStore.VariablesStore[VariablesStorage.JALMEDOR_DB_SAVING_ENABLED].EngineVariable;
        m_SaveNowVariable = m_Device.InternalDataStore.VariablesStore[VariablesStorage.JALMEDOR_DB_SAVE_NOW].EngineVariable;
        // Starting from the current value means a flag that is already true at construction does
        // not trigger a save.
        if (m_SaveNowVariable != null)
          m_LastSaveNowValue = m_SaveNowVariable.GetBoolValue();
      }
    }

    private void CreateAvailableTorsaRixsList(string[] urls)
    {
      m_TorsaRixUrls = new List<string>();
      m_TorsaRixUrls.AddRange(urls);
    }

    /// <summary>
    /// Starts the logging of value to TorsaRix.
    /// </summary>
    public void Start()
    {
      // m_Running is set before the thread starts, so the loop's first check already sees it.
      m_Running = true;
      m_Updater = new System.Threading.Thread(Execute);
      m_Updater.Name = "TorsaRix Store Thread";
      m_Updater.Start();
      SetStatusVariable(JALMEDOR_DB_STATUS_UNKNOWN);
    }

    /// <summary>
    /// Stops the logging of values to TorsaRix 
    /// </summary>
    public void Stop()
    {
      m_Running = false;
      // Join waits through the current cycle, which can include the several seconds of sleep in
      // FindConnectionParameters.
      m_Updater.Join();
      SetStatusVariable(JALMEDOR_DB_STATUS_UNKNOWN);
    }    
  
    /// <summary>
    /// main method which connects to torsarix server, gets and saves values       
    /// </summary>
    public void Execute() 
    {
      bool torsaRixConnected = false;
      // MinValue makes the first enabled cycle save at once; an interval of 0 replaces it with
      // MaxValue, so only the save-now flag triggers saves.
      DateTime timeToWriteValues = DateTime.MinValue;
      TimeSpan dtSend = TimeSpan.FromSeconds(m_SaveInterval);
      
      if (m_SaveInterval==0)
        timeToWriteValues = DateTime.MaxValue;

      // Writes always go to the first URL; FindConnectionParameters only probes the list.
      RALROVO.AlvoTix.Engine.TorsaRixAccess.DataManipulation dataManipulation = new RALROVO.AlvoTix.Engine.TorsaRixAccess.DataManipulation(m_TorsaRixUrls[0], true, m_User, m_Password, 
        m_RequestTimeout, m_Decimals, m_HttpProxy, m_HttpProxyUserName, m_HttpProxyPassword, m_HttpProxyUserDomain);
      
      VariableDescriptionList variableDescriptionList = new VariableDescriptionList(m_RemoteVersion);
      // The description list is built once, so the set of sampled variables is fixed when the
      // thread starts.
      variableDescriptionList.AddAllDescriptions(m_TypeOfVariablesToSave, m_Device.InternalDataStore.EvalEngine.Variables);

      while (m_Running) {
                          
        try {
          // Once a probe succeeds the flag stays true and probing is never repeated.
          if (!torsaRixConnected)
            torsaRixConnected = FindConnectionParameters(dataManipulation);
        }
        catch {
          // The loop carries on after a failed probe and still tries to send.
          SetStatusVariable(JALMEDOR_DB_STATUS_NO_CONNECTION);                    
        }                
        
        try {
          DateTime startCycleTime = DateTime.UtcNow;
          //save values from data buffer
          if (m_DataBuffer != null) {
            try {
              // One buffered batch per cycle, and only an OK result moves the read pointer. A null
              // from GetDataToSend makes the send throw, which the empty catch absorbs.
              m_DataBuffer.DataSentResponse(dataManipulation.InsertIntoRALROVODb(m_DataBuffer.GetDataToSend(), m_ValuesInRequest, m_SaveInterval)==DataManipulation.TorsaRixResult.OK);
            } catch { 
            }          
          }

          bool m_SaveCurrentData = false;
          if (m_SaveNowVariable != null) {
            // Only a false-to-true change of the save-now flag forces a save.
            if (m_LastSaveNowValue != m_SaveNowVariable.GetBoolValue() && m_LastSaveNowValue==false) {
              m_SaveCurrentData = true;
            }
            m_LastSaveNowValue = m_SaveNowVariable.GetBoolValue();
          }

          // A missing saving-enabled variable counts as enabled.
          if (m_SavingEnabledVariable==null || m_SavingEnabledVariable.GetBoolValue()) {            
            if (timeToWriteValues <= startCycleTime || m_SaveCurrentData) {                        
              ValueItemsList valuesToSave = new ValueItemsList();
              
              foreach (VariableDescription vDesc in variableDescriptionList) {
                // Array variables are never sampled.
                if (vDesc.VariableType != VariableType.VT_Array) {
                  VariableItem eVar = m_Device.InternalDataStore.EvalEngine.Variables[vDesc.GUID];
                  try {
                    // A value is taken only with the Good quality bit and a time strictly between
                    // the two bounds; a variable that throws while being read is skipped.
                    if (eVar != null && (eVar.EngineVariable.ValueAttrs.RuntimeAttributes.Quality & ValueQuality.Good) == ValueQuality.Good && eVar.EngineVariable.ValueAttrs.RuntimeAttributes.Time > new DateTime(1970,1,1,1,0,0) && eVar.EngineVariable.ValueAttrs.RuntimeAttributes.Time < new DateTime(2500,1,1,1,0,0)) {
                      ValueItem valueItem = new ValueItem(new ValueID("",eVar.AccessGUID,eVar.EngineVariable.Name,""), 
                        m_UseRtcForTimestamp ? DateTime.UtcNow : eVar.EngineVariable.ValueAttrs.RuntimeAttributes.Time, eVar.EngineVariable.GetValue());
                      valuesToSave.Add(valueItem);
                    }                    
                  }
                  catch { 
                  }
                }
              }

              if (valuesToSave.Count > 0) {                
                valuesToSave.ListDescription = new ValueItemListDescription(TimeSpan.FromDays(1), "listName", m_AlvoTixRtId, m_Device.AlvoTixDeviceConfiguration.Properties.Name);
                DataManipulation.TorsaRixResult result = dataManipulation.InsertIntoRALROVODb(valuesToSave, m_ValuesInRequest, m_SaveInterval);
                // REFUSED, which covers any exception during the send, is shown as the
                // no-buffer-space status.
                switch (result) {
                  case DataManipulation.TorsaRixResult.ERROR:
                    SetStatusVariable(JALMEDOR_DB_STATUS_ERROR);
                    break;
                  case DataManipulation.TorsaRixResult.OK:
                    SetStatusVariable(JALMEDOR_DB_STATUS_CONNECTED);
                    break;
                  case DataManipulation.TorsaRixResult.REFUSED:
                    SetStatusVariable(JALMEDOR_DB_STATUS_NO_BUFFER_SPACE);
                    break;
                }
                // Batches that returned OK or REFUSED are appended to the file buffer; an ERROR
                // result leaves them out.
                if (result != DataManipulation.TorsaRixResult.ERROR && m_DataBuffer!=null) {
                  try {
                    m_DataBuffer.SaveData(valuesToSave);
                  }
                  catch { 
                  }
                }
              }
              // With interval 0 the loop restarts without sleeping, and the deadline stays at
              // MaxValue.
              if (m_SaveInterval==0)
                continue;

              // A cycle that ran longer than the interval while connected is flagged; with
              // interval 60 and a 75-second cycle the status becomes the no-sending-interval code.
              if (m_StatusVariableValue == JALMEDOR_DB_STATUS_CONNECTED && startCycleTime+dtSend < DateTime.UtcNow) {
                SetStatusVariable(JALMEDOR_DB_STATUS_NO_SENDING_INTERVAL);
              }
              // The next deadline counts from the cycle's start, so send time adds no drift;
              // continue skips the sleep, so an overdue save runs at once.
              timeToWriteValues = startCycleTime+dtSend;
              continue;
            }
          }
          // Idle cycles pause 100 ms before polling the buffer and the flags again.
          System.Threading.Thread.Sleep(100);
        }
        catch (Exception e) {
          AlvoTixDevice.EventLog.WriteLineToBuffer(9, 12, string.Format("TorsaRix.Connect() exception: {0}",e.ToString()));
          SetStatusVariable(JALMEDOR_DB_STATUS_EXCEPTION);
          System.Threading.Thread.Sleep(100);
        }
      }
    }
 
    /// <summary>
    /// Never returns false: it returns true at the first live URL, otherwise it sleeps and throws,
    /// so the caller's catch records the failure.
    /// </summary>
    private bool FindConnectionParameters(RALROVO.AlvoTix.Engine.TorsaRixAccess.DataManipulation dataManipulation)
    {
      Exception lastException = null;
      foreach (string url in m_TorsaRixUrls) {
        try {
          if (dataManipulation.IsServerAlive(url, true)) {
            return true;
          }
        }
        catch (Exception e) {
          lastException = e;        
          // Each URL that throws costs 2 s, and a failed pass over the list adds another 3 s.
          System.Threading.Thread.Sleep(2000);
        }
      }
      System.Threading.Thread.Sleep(3000);
      if (lastException != null)
        throw lastException;

      // Reached when every URL answered without throwing but reported not alive.
      throw new System.ArgumentException("JalmeDor Db execute should not be here.");
    }

    private void SetStatusVariable(long how)
    {
      if (m_Device != null) {
        // Stored only when a device exists; the sending-interval check reads this value.
        m_StatusVariableValue = how;
        VariableImageList statusVariables = new VariableImageList();
        statusVariables.AddVariable(new VariableImage(VariablesStorage.JALMEDOR_DB_STATUS_GUID, how, VariableType.VT_Int64, ValueAttributes.NowAndGood));
        m_Device.AlvoTixDataStorage.SetVariables(statusVariables,m_RemoteVersion);
      }
    }


    #region members
    private Guid m_SessionId;    
    /// <summary>
    /// volatile, so the worker thread sees the write made by Stop.
    /// </summary>
    private volatile bool m_Running;
    private AlvoTixDevice m_Device;
    private System.Threading.Thread m_Updater;    
    private IVariable m_SavingEnabledVariable;
    private IVariable m_SaveNowVariable;
    private bool m_LastSaveNowValue;
    private string m_User;
    private string m_Password;
    private List<string> m_TorsaRixUrls;
    private string m_HttpProxy;
    private string m_HttpProxyUserName;
    private string m_HttpProxyPassword;
    private string m_HttpProxyUserDomain;
    private string m_AlvoTixRtId;
    private int m_SaveInterval;
    private int m_FileBufferParts = 100;
    private int m_FileBufferSize;
    private VariableSelection m_TypeOfVariablesToSave;
    /// <summary>
    /// Starts at -1, the same value as the unknown status.
    /// </summary>
    private long m_StatusVariableValue = -1;
    private int m_ValuesInRequest;
    private int m_RequestTimeout;
    private bool m_UseRtcForTimestamp;
    private int m_Decimals;
    #endregion
 
    private IDataBuffer m_DataBuffer;
    private DateTime m_LastSaveTime = DateTime.MinValue;    

  }    
}
