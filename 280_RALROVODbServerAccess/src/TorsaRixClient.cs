/*
 * Wraps a generated WCF client for a history database service: it builds an HTTP or HTTPS binding
 * from named settings, stores one set of credentials and passes them with every call. The
 * constructor must run first because every other member uses the inner client it creates.
 * Single-call methods pass their arguments through and return one page of results. Helper methods
 * such as GetAllData, GetVariables, GetParticularDataAsync and GetTransformedDataAsync call the
 * server repeatedly, move offsets forward, and gather the pages into one result. A static
 * constructor sets a process-wide TLS certificate check.
 */
using RALROVO.Core.Ntp.Access.Client;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Net.Security;
using System.Net;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using RALROVO.Db.Server.Shared;
using System.Linq;

namespace RALROVO.Db.ServerAccess {

    /// <summary>
    /// Owns one HistoryDbAccessClient, created in the constructor. The Credentials value set on
    /// this object is sent with each request. Close, Abort and Dispose all act on that same inner
    /// client.
    /// </summary>
    public class TorsaRixClient : IDisposable {

        private HistoryDbAccessClient m_BaseClient;
        private RALROVO.Db.Server.Shared.Credentials m_Credentials;
        /// <summary>
        /// Reads and writes the binding that the constructor built, so values set here replace the
        /// CloseTimeout/ReceiveTimeout values that came from the binding settings.
        /// </summary>
        public TimeSpan ReceiveTimeout {
            get { return m_BaseClient.Endpoint.Binding.ReceiveTimeout; }
            set { m_BaseClient.Endpoint.Binding.ReceiveTimeout = value; }
        }
        public TimeSpan SendTimeout {
            get { return m_BaseClient.Endpoint.Binding.SendTimeout; }
            set { m_BaseClient.Endpoint.Binding.SendTimeout = value; }
        }

        /// <summary>
        /// Runs once per AppDomain, before the first instance is created. It adds a handler to the
        /// global ServicePointManager callback, so it also affects other HTTPS traffic in the
        /// process that goes through that callback. If other handlers are registered on the
        /// multicast delegate, the result of the last one invoked is the one that counts.
        /// </summary>
        static TorsaRixClient() {
            ServicePointManager.ServerCertificateValidationCallback += (se, cert, chain, sslerror) => {
                // A certificate is accepted only when the chain, the name and the availability
                // checks all pass with no SslPolicyErrors flag set.
                return sslerror == SslPolicyErrors.None;
            };
        }


        /// <summary>
        /// Uses the synchronization context by default and the default server address.
        /// </summary>
        public TorsaRixClient(string endPointConfigurationName)
            : this(endPointConfigurationName, true) {
        }
        public TorsaRixClient(string endPointConfigurationName, bool useSynchronizationContext)
            : this(useSynchronizationContext, endPointConfigurationName, null) {
        }
        /// <summary>
        /// The field initializer runs before the three-argument constructor body, so the default
        /// address can be built from this value. The constructor then replaces it with the scheme,
        /// host and port of the endpoint it actually used.
        /// </summary>
        private Uri m_BaseUri = new Uri("http://localhost:9876/");
        /// <summary>
        /// Only "TorsaRixAccess" (HTTP) and "TorsaRixHttpsAccess" (HTTPS) are accepted; any
        /// other name throws NotSupportedException. When serverUrl is null, the server's default
        /// address (TorsaRixAccess on the default base URI) is passed to the client.
        /// </summary>
        public TorsaRixClient(bool useSynchronizationContext, string endPointConfigurationName, Uri serverUrl) {
            if (useSynchronizationContext) {
                SynchronizationContext context = SynchronizationContext.Current;
            }
            EndpointAddress address = null;
            if (serverUrl != null) {
                address = new EndpointAddress(serverUrl);
            }
            else {
                address = new EndpointAddress(new Uri(m_BaseUri, "TorsaRixAccess"));
            }

            switch (endPointConfigurationName) {
                case "TorsaRixAccess":
                    // Settings are looked up by the same name as the case. When none are
                    // registered, a new settings object supplies its own defaults.
                    ClientBindingSettingBasicHttp bsetHttp = ClientBindingSettingController.GetBindingSetting<ClientBindingSettingBasicHttp>("TorsaRixAccess");
                    if (bsetHttp == null) bsetHttp = new ClientBindingSettingBasicHttp();
                    // The security mode is passed to the constructor, and the remaining fields are
                    // copied one by one below. The per-field copying differs between the two
                    // branches: this HTTP branch also copies
                    // Security.Message.ClientCredentialType, and the HTTPS branch does not.
                    BasicHttpBinding httpBinding = new BasicHttpBinding(bsetHttp.Security.SecurityMode);
                    //applying settigns
                    httpBinding.CloseTimeout = bsetHttp.CloseTimeout;
                    httpBinding.OpenTimeout = bsetHttp.OpenTimeout;
                    httpBinding.ReceiveTimeout = bsetHttp.ReceiveTimeout;
                    httpBinding.SendTimeout = bsetHttp.SendTimeout;
                    httpBinding.AllowCookies = bsetHttp.AllowCookies;
                    httpBinding.BypassProxyOnLocal = bsetHttp.BypassProxyOnLocal;
                    httpBinding.MaxBufferSize = bsetHttp.MaxBufferSize;
                    httpBinding.MaxBufferPoolSize = bsetHttp.MaxBufferPoolSize;
                    httpBinding.MaxReceivedMessageSize = bsetHttp.MaxReceivedMessageSize;
                    httpBinding.TextEncoding = bsetHttp.TextEncoding;
                    httpBinding.TransferMode = bsetHttp.TransferMode;
                    httpBinding.UseDefaultWebProxy = bsetHttp.UseDefaultWebProxy;
                    httpBinding.ReaderQuotas.MaxDepth = bsetHttp.ReaderQuotas.MaxDepth;
                    httpBinding.ReaderQuotas.MaxStringContentLength = bsetHttp.ReaderQuotas.MaxStringContentLength;
                    httpBinding.ReaderQuotas.MaxArrayLength = bsetHttp.ReaderQuotas.MaxArrayLength;
                    httpBinding.ReaderQuotas.MaxBytesPerRead = bsetHttp.ReaderQuotas.MaxBytesPerRead;
                    httpBinding.ReaderQuotas.MaxNameTableCharCount = bsetHttp.ReaderQuotas.MaxNameTableCharCount;
                    httpBinding.Security.Transport.ClientCredentialType = bsetHttp.Security.Transport.ClientCredentialType;
                    httpBinding.Security.Transport.ProxyCredentialType = bsetHttp.Security.Transport.ProxyCredentialType;
                    httpBinding.Security.Message.ClientCredentialType = bsetHttp.Security.Message.ClientCredentialType;
                    m_BaseClient = new HistoryDbAccessClient(httpBinding, address);
                    break;
                case "TorsaRixHttpsAccess":
                    ClientBindingSettingBasicHttps bsetHttps = ClientBindingSettingController.GetBindingSetting<ClientBindingSettingBasicHttps>("TorsaRixHttpsAccess");
                    if (bsetHttps == null) bsetHttps = new ClientBindingSettingBasicHttps();
                    BasicHttpsBinding httpsBinding = new BasicHttpsBinding(bsetHttps.Security.SecurityMode);
                    httpsBinding.CloseTimeout = bsetHttps.CloseTimeout;
                    httpsBinding.OpenTimeout = bsetHttps.OpenTimeout;
                    httpsBinding.ReceiveTimeout = bsetHttps.ReceiveTimeout;
                    httpsBinding.SendTimeout = bsetHttps.SendTimeout;
                    httpsBinding.AllowCookies = bsetHttps.AllowCookies;
                    httpsBinding.BypassProxyOnLocal = bsetHttps.BypassProxyOnLocal;
                    httpsBinding.MaxBufferSize = bsetHttps.MaxBufferSize;
                    httpsBinding.MaxBufferPoolSize = bsetHttps.MaxBufferPoolSize;
                    httpsBinding.MaxReceivedMessageSize = bsetHttps.MaxReceivedMessageSize;
                    httpsBinding.TextEncoding = bsetHttps.TextEncoding;
                    httpsBinding.TransferMode = bsetHttps.TransferMode;
                    httpsBinding.UseDefaultWebProxy = bsetHttps.UseDefaultWebProxy;
                    httpsBinding.ReaderQuotas.MaxDepth = bsetHttps.ReaderQuotas.MaxDepth;
                    httpsBinding.ReaderQuotas.MaxStringContentLength = bsetHttps.ReaderQuotas.MaxStringContentLength;
                    httpsBinding.ReaderQuotas.MaxArrayLength = bsetHttps.ReaderQuotas.MaxArrayLength;
                    httpsBinding.ReaderQuotas.MaxBytesPerRead = bsetHttps.ReaderQuotas.MaxBytesPerRead;
                    httpsBinding.ReaderQuotas.MaxNameTableCharCount = bsetHttps.ReaderQuotas.MaxNameTableCharCount;
                    httpsBinding.Security.Transport.ClientCredentialType = bsetHttps.Security.Transport.ClientCredentialType;
                    httpsBinding.Security.Transport.ProxyCredentialType = bsetHttps.Security.Transport.ProxyCredentialType;
                    m_BaseClient = new HistoryDbAccessClient(httpsBinding, address);
                    break;
                default:
                    throw new NotSupportedException("Usupported end point: " + endPointConfigurationName);
            }
            // cut off remote path to get base adress
            string uriString = m_BaseClient.Endpoint.Address.Uri.AbsoluteUri;
            uriString = uriString.Substring(0, uriString.Length - m_BaseClient.Endpoint.Address.Uri.AbsolutePath.Length);
            this.m_BaseUri = new Uri(uriString);

        }

        /// <summary>
        /// Starts as null and is passed unchanged in every request, so it must be set before
        /// calling the server when the service needs credentials.
        /// </summary>
        public Credentials Credentials {
            get { return m_Credentials; }
            set { m_Credentials = value; }
        }

        public void Close() {
            m_BaseClient.Close();
        }
        /// <summary>
        /// Sends the records in one call and returns the server's integer result.
        /// </summary>
        public int SaveData(ValueRecord[] records) {
            return m_BaseClient.SaveData(m_Credentials, records);
        }
        public async Task<int> SaveDataAsync(ValueRecord[] records) {
                return await m_BaseClient.SaveDataAsync(m_Credentials, records);
        }
        /// <summary>
        /// Copies the list into an array for the request message. A null list throws
        /// NullReferenceException before any call is made.
        /// </summary>
        public async Task<DeleteDataResponse> DeleteData(List<KeyValuePair[]> variableKeys, DateTime from, DateTime to) {
            DeleteDataRequest dataReq = new DeleteDataRequest(m_Credentials, variableKeys.ToArray(), from, to);
            return await m_BaseClient.DeleteDataAsync(dataReq);
        }
        public async Task<DeleteVariablesResponse> DeleteVariables(List<KeyValuePair[]> variableKeys) {
            DeleteVariablesRequest varReq = new DeleteVariablesRequest(m_Credentials, variableKeys.ToArray());
            return await m_BaseClient.DeleteVariablesAsync(varReq);
       }
        /// <summary>
        /// Fetches one page only. The wrapper's out parameters are interleaved with the inputs,
        /// while the inner client takes them at the end, so they are reordered here.
        /// </summary>
        public MultipleValueRecord[] GetData(List<KeyValuePair[]> variableKeys, DateTime utcFrom, DateTime utcTo, int variableOffset, int variableCount, out int nextVariableOffset, int valueOffset, int valueCount, out int nextValueOffset, out string returnCode) {
            return m_BaseClient.GetData(m_Credentials, variableKeys.ToArray(), utcFrom, utcTo, variableOffset, variableCount, valueOffset, valueCount, out nextVariableOffset, out nextValueOffset, out returnCode);
        }
        public async Task<GetDataAsyncResult> GetDataAsync(List<KeyValuePair[]> variableKeys, DateTime utcFrom, DateTime utcTo, int variableOffset, int variableCount, int valueOffset, int valueCount) {
                return await m_BaseClient.GetDataAsyncAsync(m_Credentials, variableKeys.ToArray(), utcFrom, utcTo, variableOffset, variableCount, valueOffset, valueCount);
            }
        public MultipleValueRecord[] GetParticularData(List<KeyValuePair[]> variableKeys, DateTime? referenceTime, ParticularDataSpecification dataSpecification, int variableOffset, int variableCount, out int nextVariableOffset, out string returnCode) {
            return m_BaseClient.GetParticularData(m_Credentials, variableKeys.ToArray(), referenceTime, dataSpecification, variableOffset, variableCount, out nextVariableOffset, out returnCode);
        }
        /// <summary>
        /// Requests 1000 variables per page and keeps going while NextVariableOffset is positive;
        /// zero or a negative value ends the loop. A return code not starting with "0" throws, and
        /// the pages already gathered are lost.
        /// </summary>
        public async Task<MultipleValueRecord[]> GetParticularDataAsync(KeyValuePair[][] variableKeys, DateTime? referenceTime, ParticularDataSpecification dataSpecification) {
                int offset = 0; // variable offset
                List<MultipleValueRecord> mvrs = new List<MultipleValueRecord>();
                do {
                    GetParticularDataAsyncResult res = await m_BaseClient.GetParticularDataAsyncAsync(m_Credentials, variableKeys, referenceTime, dataSpecification, offset, 1000);
                    if (res.ReturnCode.StartsWith("0"))
                        mvrs.AddRange(res.Data);
                    else
                        throw new Exception("Bad return code: " + res.ReturnCode);
                    offset = res.NextVariableOffset;
                } while (offset > 0);
                return mvrs.ToArray();
        }
        public VariableAggregate[] GetTransformedData(AggregationRequest request, List<KeyValuePair[]> variableKeys, int variableOffset, int variableCount, out int nextVariableOffset, int intervalOffset, int intervalCount, out int nextIntervalOffset, out string returnCode) {
            return m_BaseClient.GetTransformedData(m_Credentials, request, variableKeys.ToArray(), variableOffset, variableCount, intervalOffset, intervalCount, out nextVariableOffset, out nextIntervalOffset, out returnCode);
        }
        /// <summary>
        /// Pages over two axes at once: 100 variables and 1000 intervals per request. It continues
        /// until either next offset is negative. This method requires the return code to start with
        /// "0;", which is stricter than the "0" check used elsewhere. On failure it returns only
        /// that code and discards the data gathered so far. On success it returns every aggregate
        /// with a fixed "0;OK;" code and both offsets set to -1.
        /// </summary>
        public async Task<GetTransformedDataAsyncResult> GetTransformedDataAsync(AggregationRequest request, List<KeyValuePair[]> variableKeys) {
                List<VariableAggregate> values = new List<VariableAggregate>();
                int varOffset = 0;
                int iOffset = 0;
                while (varOffset >= 0 && iOffset >= 0) {
                    // variableKeys is copied into a new array on every iteration.
                    GetTransformedDataAsyncResult dataResult = await m_BaseClient.GetTransformedDataAsyncAsync(m_Credentials, request, variableKeys.ToArray(), varOffset, 100, iOffset, 1000);
                    if (dataResult.ReturnCode.StartsWith("0;")) {
                        values.AddRange(dataResult.Data);
                        varOffset = dataResult.NextVariableOffset;
                        iOffset = dataResult.NextIntervalOffset;
                    }
                    else {
                        return new GetTransformedDataAsyncResult() { ReturnCode = dataResult.ReturnCode };
                    }
                }
                return new GetTransformedDataAsyncResult() { ReturnCode = "0;OK;", Data = values, NextVariableOffset = -1, NextIntervalOffset = -1 };
            }
        /// <summary>
        /// The server's return code is received but thrown away, so the caller sees only the
        /// integer result.
        /// </summary>
        public int ReplaceData(List<KeyValuePair[]> variableKeys, DateTime from, DateTime to, ValueRecord[] records) {
            string returnCode;
            return m_BaseClient.ReplaceData(m_Credentials, variableKeys.ToArray(), from, to, records, out returnCode);
        }
        public async Task<ReplaceDataResponse> ReplaceDataAsync(List<KeyValuePair[]> variableKeys, DateTime from, DateTime to, ValueRecord[] records) {
            ReplaceDataRequest dataReq = new ReplaceDataRequest(m_Credentials, variableKeys.ToArray(), from, to, records);
            return await m_BaseClient.ReplaceDataAsync(dataReq);
        }
        /// <summary>
        /// Single-page statistics call. The caller loops on nextOffset.
        /// </summary>
        public VariableStatistics[] GetVariableStats(List<KeyValuePair[]> variableKeys, int offset, int count, out int nextOffset, out string returnCode) {
            return m_BaseClient.GetVariableStats(m_Credentials, variableKeys.ToArray(), offset, count, out nextOffset, out returnCode);
        }
        /// <summary>
        /// Walks pages in two nested loops. The outer loop picks a variable window; the inner loop
        /// pages through values inside that window. Example with variableCount 10 and valueCount
        /// 500: calls at (0,0) then (0,500). If the server returns next value offset -1 and next
        /// variable offset 10, the outer loop restarts at (10,0). It stops when the next variable
        /// offset is negative. On a return code not starting with "0", it returns what was gathered
        /// so far, and returnCode holds the failing code.
        /// </summary>
        public List<MultipleValueRecord> GetAllData(List<KeyValuePair[]> variableKeys, DateTime utcFrom, DateTime utcTo, int variableCount, int valueCount, out string returnCode) {
            List<MultipleValueRecord> all = new List<MultipleValueRecord>();
            int variableOffset = 0;
            int vvo = 0;
            do {
                // Reset on each outer pass, so each variable window starts reading values from the
                // first one.
                int nextValueOffset = 0;
                // vvo holds the next variable offset from the previous inner call. Each inner call
                // overwrites it, and only the last value is used to move the window.
                variableOffset = vvo;
                do {
                    
                    var data = m_BaseClient.GetData(m_Credentials, variableKeys.ToArray(), utcFrom, utcTo, variableOffset, variableCount, nextValueOffset, valueCount, out vvo, out nextValueOffset, out returnCode);
                    if (!returnCode.StartsWith("0")) 
                        return all;
                    // Records whose keys match an entry already in the list get their values
                    // appended there instead of being added again. A record is added only when
                    // nothing matched, so each key set appears at most once. The search is a
                    // linear scan of all entries for every record.
                    foreach (var value in data) {
                        bool merged = false;
                        foreach (var va in all) {
                            if (KeyValuePair.Equals(value.Keys, va.Keys, true, false)) {
                                va.Values.AddRange(value.Values);
                                merged = true;
                            }
                        }
                        if (!merged)
                            all.Add(value);
                    }
                } while (nextValueOffset >= 0);
            } while (vvo >= 0);

            return all;
        }
        /// <summary>
        /// Requests 1000 variables per page until nextOffset is negative. The return code is never
        /// checked. Each page overwrites ReturnCode, so the result carries only the last page's
        /// code.
        /// </summary>
        public async Task<GetVariablesResult> GetVariables(List<KeyValuePair[]> variableKeys) {
                GetVariablesResult res;
                res = new GetVariablesResult();
                List<VariableDescription> tmp = new List<VariableDescription>();
                int offset = 0; // variable offset
                GetVariablesResponse resp;
                do {
                    resp = await m_BaseClient.GetVariablesAsync(new GetVariablesRequest(m_Credentials, variableKeys.ToArray(), offset, 1000));
                    tmp.AddRange(resp.GetVariablesResult);
                    res.ReturnCode = resp.returnCode;
                    offset = resp.nextOffset;
                } while (resp.nextOffset >= 0);
                res.Result = tmp.ToArray();
                return res;
            }

        /// <summary>
        /// Advances the offset by the number of rows actually returned, not by the requested 200,
        /// and stops when the server reports no further rows.
        /// </summary>
        [Obsolete]
        public List<VariableDescription> GetAllVariables() {
            List<VariableDescription> result = new List<VariableDescription>();
            int offset = 0;
            bool hasNext;
            do {
                var res = m_BaseClient.GetAllVariables(m_Credentials, offset, 200, out hasNext);
                offset += res.Length;
                result.AddRange(res);
            } while (hasNext);
            return result;
        }
        /// <summary>
        /// Stops when the server has no more rows or the requested count is used up. Example:
        /// offset 0 and count 500 with pages of 200 leads to calls (0,500), (200,300), (400,100).
        /// That is, unless hasNext turns false earlier.
        /// </summary>
        [Obsolete]
        public List<VariableDescription> GetSubsetOfAllVariables(int offset, int count) {
            List<VariableDescription> result = new List<VariableDescription>();
            bool hasNext;
            do {
                var res = m_BaseClient.GetAllVariables(m_Credentials, offset, count, out hasNext);
                offset += res.Length;
                count -= res.Length;
                result.AddRange(res);
            } while (hasNext && count > 0);
            return result;
        }

        #region IDisposable Support

        /// <summary>
        /// Tears down the inner client right away without a graceful close, unlike Close and
        /// Dispose.
        /// </summary>
        public void  Abort()
        {
            m_BaseClient.Abort();
        }

        public void Dispose() {
            Dispose(true);
        }
        /// <summary>
        /// Only the disposing path does any work, and it closes the inner client if one was
        /// created.
        /// </summary>
        private void Dispose(bool disposing) {
            if (disposing) {
                if (m_BaseClient != null) m_BaseClient.Close();
            }
        }
        #endregion

        /// <summary>
        /// Holds every variable description gathered by GetVariables, together with the return code
        /// of the last page.
        /// </summary>
        public struct GetVariablesResult {
            public VariableDescription[] Result;
            public string ReturnCode;
        }
    }
}
