namespace RALROVO.AlvoTix.Engine.TorsaRixAccess 
{
  using System;
  using System.Collections;
  using System.Runtime.Serialization.Formatters.Binary;
  using RALROVO.JalmeDor.SCADA.ClientUpdater;
  using RALROVO.JalmeDor.SCADA.ClientUpdater.HtmlPage;
  using RALROVO.JalmeDor.SCADA.Execution.WebInterface.RestService;
  using RALROVO.JalmeDor.SCADA.Execution.WebInterface.RestService.Data;
  using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
  using RALROVO.JalmeDor.SCADA.Runtime.Server.RestClient;

  /// <summary>
  /// wrapper class for manipulating with JalmeDor SCADA DB ClientUpdater class
  /// </summary>
  internal class DataManipulation
  {
    /// <summary>
    /// REFUSED is returned for any exception while sending; ERROR when sending finished but
    /// reported no success.
    /// </summary>
    public enum TorsaRixResult
    { 
      ERROR, 
      OK,       
      REFUSED    
    };

    public DataManipulation(string dbUrl, bool checkRunTimeStatus, string user, string password, int requestTimeout, int decimals, 
      string httpProxy, string httpProxyUserName, string httpProxyPassword, string httpProxyUserDomain)    
    {      
      mDataManipulation = new ClientUpdaterHtmlPageGetSetList(dbUrl, checkRunTimeStatus, user, password, requestTimeout, 1024, 0, decimals, httpProxy, httpProxyUserName, httpProxyPassword, httpProxyUserDomain);
      if (dbUrl != null && dbUrl.Length > 0 && dbUrl.StartsWith("http://")) {
        mRestDataWriter = new RestDataWriter(dbUrl, "*", "Admins", "Service", "1", 0, 0, user, password, 5000);
        mValuePushAddresses = new ArrayList();
        // The service path is appended to dbUrl as is, without inserting a separator.
        mValuePushAddresses.Add(dbUrl + "BIN/RALROVO.JalmeDor.SCADA.Execution.WebInterface.RestService/");
      }
    }

    /// <summary>
    /// The url argument is the one probed, while credentials and proxy settings come from the
    /// client built in the constructor.
    /// </summary>
    public bool IsServerAlive(string url, bool checkRunTimeStatus)
    {
      return ClientUpdater.IsServerAlive(url, checkRunTimeStatus, mDataManipulation.User, mDataManipulation.Password, mDataManipulation.HttpProxy, mDataManipulation.HttpProxyUserName, mDataManipulation.HttpProxyPassword, mDataManipulation.HttpProxyUserDomain);
    }

    public TorsaRixResult InsertIntoRALROVODb(ValueItemsList valuesToSave, int valuesInRequest, int timeout)
    {
      // Returning OK here makes the caller treat the batch as handled even though nothing is sent.
      if (SavingManagement.SavingManagement.Stopped) {
        AlvoTixDevice.EventLog.WriteLineToBuffer(2, 12, string.Format("0Saving management stopped data saving. {0} values will not be saved/buffered.", valuesToSave.Count));
        return TorsaRixResult.OK;
      }
      int j;
      int result = 0;
      // On the REST path result is set to 1 once a send returns without throwing.
      bool useRestForValuePush = false;
      ValueItem valueItem;      
      // This line sits outside the try, so a null list throws to the caller instead of becoming
      // REFUSED.
      AlvoTixDevice.EventLog.WriteLineToBuffer(2, 12, string.Format("0Enter InsertIntoTorsaRix with {0} values", valuesToSave.Count));      
      double startTicks = System.Environment.TickCount;
      try {
        if (mValuePushAddresses != null) {
          // Switching to string dates and values changes the caller's list, and it stays switched
          // afterwards.
          valuesToSave.ReturnStringDates = true;
          valuesToSave.ReturnStringValues = true;
          useRestForValuePush = true;
        }
        // An empty list that takes this branch ends at valuesToSave[0], which throws and is turned
        // into REFUSED by the catch.
        if (valuesToSave.Count <= valuesInRequest) {
          if (useRestForValuePush) {
            // The REST writer reports failure only by throwing, so reaching the next line counts
            // as success.
            mRestDataWriter.WriteValuesWebService(mValuePushAddresses, -1, AlvoTixRtId, false, valuesToSave);            
            result = 1;
          } else {
            result = mDataManipulation.SetVariablesValues(valuesToSave);
          }
          valueItem = valuesToSave[0];          
        } else {
          // Built once and reused on later calls; it lists only the service for the HTML-page
          // client's server address.
          if (mWebServiceList == null) {
            //initialize webservice access
            mWebServiceList = new ArrayList();
            mWebServiceList.Add(new RALROVO.AlvoTix.Engine.SavingManagement.ClientUpdater(mDataManipulation.ServerAddress, 180000).GetWebService());
          }

          RALROVO.AlvoTix.Engine.SavingManagement.WebServicePurgeList webServicePurgeList = new RALROVO.AlvoTix.Engine.SavingManagement.WebServicePurgeList(valuesInRequest);
          webServicePurgeList.Fill(mWebServiceList);
          RALROVO.AlvoTix.Engine.SavingManagement.WSComparer comparer = new RALROVO.AlvoTix.Engine.SavingManagement.WSComparer(2, valuesInRequest);          

          // Each hit covers the slice StartIndex..StartIndex+Count. For example, 2500 values with
          // valuesInRequest 1000 would be expected to give slices of 1000, 1000 and 500. If any
          // slice fails, the whole result fails.
          bool sliceFailed = false;
          foreach (RALROVO.AlvoTix.Engine.SavingManagement.WSAccessData wsData in webServicePurgeList.Hits(comparer)) {
            if (useRestForValuePush) {
              ValueItemsList sendValuesToSave = new ValueItemsList();
              // Each slice is copied into its own list that carries the original ListDescription.
              sendValuesToSave.AddRange(valuesToSave.GetRange(wsData.StartIndex, wsData.Count));
              sendValuesToSave.ListDescription = valuesToSave.ListDescription;
              mRestDataWriter.WriteValuesWebService(mValuePushAddresses, -1, AlvoTixRtId, false, sendValuesToSave);              
              result = 1;
            } else {
              //insert values to TorsaRix via webservice
              AlvoTixDataStorage dataStorage = new AlvoTixDataStorage(wsData.WS);
              result = dataStorage.SetVariablesValues(valuesToSave.GetRange(wsData.StartIndex, wsData.Count), System.Guid.NewGuid());
              // result keeps only the value from the last slice, so a failure in an earlier slice
              // is remembered separately.
              if (result < 1) {
                sliceFailed = true;
              }
            }
            // The timeout is set on the access entry after its slice has been sent.
            wsData.Timeout = timeout;            
          }

          if (sliceFailed) {
            result = 0;
          }
          // The sliced path logs its last item, the single-request path its first.
          valueItem = valuesToSave[valuesToSave.Count - 1];
        }
        AlvoTixDevice.EventLog.WriteLineToBuffer(2, 12, string.Format("0Last save values: {0};{1};{2};{3};{4}", valueItem.Id.VariableGuid, valueItem.Id.VariableName, valueItem.TimeStamp, valueItem.Value, valueItem.Value.GetType()));        
      }
      catch (Exception e) {
        AlvoTixDevice.EventLog.WriteLineToBuffer(7, 12, string.Format("0InsertIntoTorsaRix exception: {0}", e.ToString()));
        return TorsaRixResult.REFUSED;
      }

      // TickCount is in milliseconds; only sends longer than three seconds are logged.
      double endTicks = System.Environment.TickCount;
      if (endTicks-startTicks > 3000) {
        AlvoTixDevice.EventLog.WriteLineToBuffer(2, 12, string.Format("0InsertIntoJalmeDor duration : {0} ms, count: {1}", endTicks-startTicks, valuesToSave.Count));
      }

      // Any positive count from SetVariablesValues counts as OK; zero or a negative count is
      // ERROR.
      return result>=1 ? TorsaRixResult.OK : TorsaRixResult.ERROR;
    }

    private ClientUpdaterHtmlPageGetSetList mDataManipulation;
    private RestDataWriter mRestDataWriter;
    private ArrayList mValuePushAddresses;
    private ArrayList mWebServiceList;
    private int mValuesInRequest;
  }
}
