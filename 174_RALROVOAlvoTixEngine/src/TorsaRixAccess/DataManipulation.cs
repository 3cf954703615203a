/*
 * Sends buffered variable values to a history web service and checks whether that service is
 * alive. The constructor stores the connection, credential and proxy settings and builds the
 * service proxy through Connect. InsertIntoRALROVODb rebuilds the proxy if it is still null, turns
 * each value into a typed record with four key pairs, and sends the records in batches of a given
 * size. It stops at the first batch the server does not fully accept. Errors are written to the
 * shared AlvoTixDevice event log rather than thrown.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlvoTix.Engine.TorsaRix;

using System.Net;
using RALROVO.AlvoTix.DataAccess;
using System.Resources;
using System.Threading;

namespace RALROVO.AlvoTix.Engine.TorsaRixAccess
{
    public class DataManipulation
    {
        private volatile string mPath;
        private volatile bool mUseHttps;
        private string m_UserName = "";
        private string m_Password = "";
        /// <summary>
        /// Number of decimals used to round double values before saving; -1 or below sends them
        /// unrounded.
        /// </summary>
        private int m_DecimalPlaces = 2;
        private int m_RequestTimeout;
        #region Fields
        private HistoryDbAccessService m_TorsaRixService = null;
        private string m_HttpProxy = null;
        private string m_HttpProxyUserName = null;
        private string m_HttpProxyPassword = null;
        private string m_HttpProxyUserDomain = null;
        #endregion

        public DataManipulation(string path, bool useHttps, string user, string password, int requestTimeout, int decimalPlaces,
            string httpProxy, string httpProxyUserName, string httpProxyPassword, string httpProxyUserDomain)
        {
            m_Password = password;
            m_UserName = user;
            mUseHttps = useHttps;
            mPath = path;
            m_DecimalPlaces = decimalPlaces;

            m_RequestTimeout = requestTimeout;

            m_HttpProxy = httpProxy;
            m_HttpProxyUserName = httpProxyUserName;
            m_HttpProxyPassword = httpProxyPassword;
            m_HttpProxyUserDomain = httpProxyUserDomain;

            // Connect returns null on failure; InsertIntoRALROVODb tries again later with the
            // stored timeout.
            m_TorsaRixService = Connect(requestTimeout);

            if (m_TorsaRixService != null)
            {
                m_TorsaRixService.Timeout = requestTimeout;
            }
        }

        

        #region Servers communication


        /// <summary>
        /// "Connect" the proxy.
        /// </summary>
        private HistoryDbAccessService Connect(int requestTimeout)
        {
            try
            {
                HistoryDbAccessService rv = new HistoryDbAccessService();
                rv.Url = mPath;
                rv.Timeout = requestTimeout;

                // A proxy is used only when an address is given. Credentials are attached only if
                // a user name is set and the password is not null, and a null domain becomes an
                // empty string.
                if (m_HttpProxy != null && m_HttpProxy.Length > 0)
                {
                    if (m_HttpProxyUserName != null && m_HttpProxyUserName.Length > 0 && m_HttpProxyPassword != null)
                    {
                        // The second argument makes local addresses bypass the proxy, and the
                        // bypass list is empty.
                        rv.Proxy = new System.Net.WebProxy(m_HttpProxy, true, new string[] { }, new NetworkCredential(m_HttpProxyUserName, m_HttpProxyPassword, (m_HttpProxyUserDomain != null ? m_HttpProxyUserDomain : "")));
                    }
                    else
                    {
                        rv.Proxy = new System.Net.WebProxy(m_HttpProxy);
                    }
                }

                return rv;
            }
            catch (Exception exc)
            {
                AlvoTixDevice.EventLog.WriteLineToBuffer((int)LogLevel.LogLevel9, (int)LogFacilityBits.ALVOTIX, string.Format("TorsaRix.Connect() exception: {0}", exc.ToString()));
            }

            // Reached only after the exception has been logged; callers treat null as "not
            // connected".
            return null;
        }
        #endregion Servers communication

        /* Values are saved to RALROVO Db */
        #region Saving Values
        public enum TorsaRixResult
        {
            OK = 0,
            ERROR,
            REFUSED
        }

        /// <summary>
        /// Returns OK without contacting the server when groupToSave is null or no service object
        /// can be created. REFUSED means a batch came back only partly saved, and ERROR means an
        /// exception stopped the transfer.
        /// </summary>
        internal TorsaRixResult InsertIntoRALROVODb(ValueItemsList groupToSave, int valuesInRequest, long saveInterval)
        {
            TorsaRixResult rv = TorsaRixResult.OK;

            if (m_TorsaRixService == null)
            {
                m_TorsaRixService = Connect(m_RequestTimeout);
            }

            if (groupToSave != null &&
                m_TorsaRixService != null)
            {
                System.DateTime startInsertTime = System.DateTime.UtcNow;

                try
                {
                    if (m_TorsaRixService == null)
                    {
                        throw new ApplicationException("TorsaRixService access object is null.");
                    }

                    int startIndex = 0;
                    // Each outer pass sends one batch; for example 250 items with valuesInRequest
                    // 100 are sent as 0–99, 100–199 and 200–249.
                    while (startIndex < groupToSave.Count)
                    {

                        int i = 0;

                        List<ValueRecord> toSave = new List<ValueRecord>();
                        // The upper bound is never past the end of the list, so the last batch may
                        // be shorter than valuesInRequest.
                        for (i = startIndex; i < (startIndex + Math.Min(groupToSave.Count - startIndex, valuesInRequest)); i++)
                        {
                            try
                            {
                                ValueRecord newVRecord = new ValueRecord();

                                // A null value is skipped, but i still advances, so a batch can
                                // hold fewer records than valuesInRequest.
                                if (groupToSave[i].Value == null)
                                {
                                    continue;
                                }

                                // Chosen by runtime type name; a type not listed here still yields
                                // a record, but with none of the value fields set.
                                switch (groupToSave[i].Value.GetType().Name)
                                {
                                    case "Double":
                                        // Math.Round with 2 places turns 3.14159 into 3.14; more
                                        // than 15 places makes Math.Round throw, and that record
                                        // is then logged and skipped.
                                        newVRecord.DoubleValue = (double)(m_DecimalPlaces > -1 ? Math.Round((double)groupToSave[i].Value, m_DecimalPlaces) : (double)groupToSave[i].Value);
                                        newVRecord.DoubleValueSpecified = true;
                                        newVRecord.HistoryValueType = HistoryValueType.Double;
                                        break;
                                    case "Boolean":
                                        newVRecord.BooleanValue = Boolean.Parse(groupToSave[i].Value.ToString());
                                        newVRecord.BooleanValueSpecified = true;
                                        newVRecord.HistoryValueType = HistoryValueType.Boolean;
                                        break;
                                    case "Int64":
                                        newVRecord.Int64Value = (Int64)(groupToSave[i].Value);
                                        newVRecord.Int64ValueSpecified = true;
                                        newVRecord.HistoryValueType = HistoryValueType.Int64;
                                        break;
                                    case "String":
                                        newVRecord.StringValue = groupToSave[i].Value.ToString();
                                        newVRecord.HistoryValueType = HistoryValueType.String;
                                        break;
                                    case "DateTime":
                                        newVRecord.DateTimeValue = (DateTime)(groupToSave[i].Value);
                                        newVRecord.HistoryValueType = HistoryValueType.ISODateTime;
                                        break;
                                }

                                // Timestamp, GoodThrough, interval and the ForceSave flag are set
                                // the same way for every record, whatever its value type.
                                newVRecord.HistoryValueTypeSpecified = true;
                                newVRecord.UtcTimeStamp = groupToSave[i].TimeStamp;
                                newVRecord.UtcTimeStampSpecified = true;

                                newVRecord.GoodThroughSpecified = true;
                                newVRecord.GoodThrough = groupToSave[i].TimeStamp;
                                newVRecord.Interval = saveInterval;
                                newVRecord.IntervalSpecified = true;

                                newVRecord.ForceSave = false;
                                newVRecord.ForceSaveSpecified = true;

                                // keys
                                newVRecord.Keys = new KeyValuePair[4];

                                // GUID and AlvoTixRtId are marked as keys; VariableName and
                                // AlvoTixProject travel along as plain attributes.
                                KeyValuePair tmpPair = new KeyValuePair();
                                tmpPair.IsKey = true;
                                tmpPair.IsKeySpecified = true;
                                tmpPair.Key = "GUID";
                                tmpPair.Value = groupToSave[i].Id.GUID.ToString().ToLower();
                                newVRecord.Keys[0] = tmpPair;
                                tmpPair = new KeyValuePair();
                                tmpPair.IsKey = true;
                                tmpPair.IsKeySpecified = true;
                                tmpPair.Key = "AlvoTixRtId";
                                tmpPair.Value = groupToSave.ListDescription.AlvoTixRtId;

                                newVRecord.Keys[1] = tmpPair;

                                tmpPair = new KeyValuePair();
                                tmpPair.IsKey = false;
                                tmpPair.IsKeySpecified = false;
                                tmpPair.Key = "VariableName";
                                tmpPair.Value = groupToSave[i].Id.Name;
                                newVRecord.Keys[2] = tmpPair;

                                tmpPair = new KeyValuePair();
                                tmpPair.IsKey = false;
                                tmpPair.IsKeySpecified = false;
                                tmpPair.Key = "AlvoTixProject";
                                // Only the project name text before the first character with code
                                // 1 is sent; a null project name ends up as an empty string.
                                try { tmpPair.Value = groupToSave.ListDescription.ProjectName.Split(Convert.ToChar(1))[0]; }
                                catch { tmpPair.Value = ""; }
                                newVRecord.Keys[3] = tmpPair;

                                toSave.Add(newVRecord);
                            }
                            catch (Exception exc)
                            {
                                // Only the failing record is dropped; the other records in the
                                // batch are still sent.
                                AlvoTixDevice.EventLog.WriteLineToBuffer((int)LogLevel.LogLevel9, (int)LogFacilityBits.ALVOTIX, string.Format("InsertIntoRALROVODb exception: {0}\nRecord: {1}", exc.ToString(), (groupToSave[i] != null ? groupToSave[i].Id.Name : "null")));
                            }
                        }

                        Credentials cred = new Credentials();
                        cred.Name = m_UserName;
                        cred.Password = m_Password;

                        int numberSaved = 0;
                        bool serverAlive = true;

                        AlvoTixDevice.EventLog.WriteLineToBuffer((int)LogLevel.LogLevel2, (int)LogFacilityBits.ALVOTIX, string.Format("Trying to save {0} values to TorsaRix", toSave.Count));

                        // The server reports how many records it stored; serverAlive is not
                        // checked here.
                        m_TorsaRixService.SaveData(cred, toSave.ToArray(), out numberSaved, out serverAlive);
                        AlvoTixDevice.EventLog.WriteLineToBuffer((int)LogLevel.LogLevel2, (int)LogFacilityBits.ALVOTIX, string.Format("TorsaRixServer returned: {0}", numberSaved));

                        // Compared with the records actually built, not the batch size, so skipped
                        // null values do not count as refusals; once a batch is refused, the
                        // batches after it are not sent.
                        if (numberSaved != toSave.Count)
                        {
                            AlvoTixDevice.EventLog.WriteLineToBuffer((int)LogLevel.LogLevel6, (int)LogFacilityBits.ALVOTIX, string.Format("InsertIntoRALROVODb: server refused to save all data."));
                            rv = TorsaRixResult.REFUSED;
                            break;
                        }

                        // i is the index just past the last item read, so the next batch begins
                        // where this one ended.
                        startIndex = i;
                    }
                }
                catch (Exception exc)
                {
                    // The elapsed time since the insert started is logged together with the inner
                    // exception, so a failure can be told apart from a timeout.
                    AlvoTixDevice.EventLog.WriteLineToBuffer((int)LogLevel.LogLevel9, (int)LogFacilityBits.ALVOTIX, string.Format("InsertIntoRALROVODb exception [{0}s after SaveData execution]: {1}\nInner exc: {2}",
                        (System.DateTime.UtcNow - startInsertTime).TotalSeconds, exc.ToString(), (exc.InnerException != null ? exc.InnerException.ToString() : "none")));

                    rv = TorsaRixResult.ERROR;
                }
            }

            return rv;
        }
        #endregion

        /* Diagnostic services */
        #region Diagnostic services
        /// <summary>
        /// Asks the server at the given url whether it is alive. The url is kept
        /// for further requests only if setNewUrl is true.
        /// </summary>
        internal bool IsServerAlive(string url, bool setNewUrl)
        {
            bool ok = false;

            bool hasRunningInstance = false;

            // The current URL is saved so it can be put back after the probe.
            string oldUrl = m_TorsaRixService.Url;

            m_TorsaRixService.Url = url;
            // hasRunningInstance is received but not used; only ok decides the result.
            m_TorsaRixService.ServerAlive(out ok, out hasRunningInstance);

            // With setNewUrl false, the service goes back to its previous URL, so the probe does
            // not redirect later saves.
            if (!setNewUrl)
            {
                m_TorsaRixService.Url = oldUrl;
            }

            return ok;
        }
        #endregion
    }
}
