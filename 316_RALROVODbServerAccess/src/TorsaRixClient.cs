/*
 * Wraps the generated history service client so that the caller sets credentials once and gets
 * whole result sets instead of pages. Every public call passes the stored credentials to the inner
 * client. Several methods loop over offset-based pages, requesting the next page from the offsets
 * the server returns until those offsets say the data is done. The three constructors chain into
 * one, which builds the inner client from an endpoint configuration name and can optionally
 * redirect it to another URL. Close, Abort and Dispose all act on that single inner client.
 */
namespace RALROVO.Db.ServerAccess
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Security;
    using System.Threading.Tasks;

    using RALROVO.Db.Server.Shared;

    public class TorsaRixClient : IDisposable
    {
        /// <summary>
        /// Created once in the constructor and used by every call; this wrapper closes or aborts
        /// it.
        /// </summary>
        private HistoryDbAccessClient m_BaseClient;

        /// <summary>
        /// Sent unchanged with every request; it stays null until the Credentials property is set.
        /// </summary>
        private Credentials m_Credentials;

        /// <summary>
        /// Each constructor path ends in the three-argument constructor, which always replaces this
        /// default with the scheme, host and port of the real endpoint.
        /// </summary>
        private Uri m_BaseUri = new Uri("http://localhost:9876/");

        /// <summary>
        /// Reads and writes the binding of the inner client's endpoint, so these timeouts apply to
        /// every call made through this wrapper.
        /// </summary>
        public TimeSpan ReceiveTimeout { get { return m_BaseClient.Endpoint.Binding.ReceiveTimeout; } set { m_BaseClient.Endpoint.Binding.ReceiveTimeout = value; } }

        public TimeSpan SendTimeout { get { return m_BaseClient.Endpoint.Binding.SendTimeout; } set { m_BaseClient.Endpoint.Binding.SendTimeout = value; } }

        /// <summary>
        /// Runs once per application domain, before the first instance is created. It adds a
        /// handler to the process-wide certificate check that accepts a server certificate only
        /// when no SSL policy errors were reported.
        /// </summary>
        static TorsaRixClient()
        {
            System.Net.ServicePointManager.ServerCertificateValidationCallback += delegate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == SslPolicyErrors.None; };
        }

        public TorsaRixClient(string endPointConfigurationName)
            : this(endPointConfigurationName, true)
        {
        }

        public TorsaRixClient(string endPointConfigurationName, bool useSynchronizationContext)
            : this(useSynchronizationContext, endPointConfigurationName, null)
        {
        }

        public TorsaRixClient(bool useSynchronizationContext, string endPointConfigurationName, Uri serverUrl)
        {
            if (useSynchronizationContext)
            {
                var synchronizationContext = System.Threading.SynchronizationContext.Current;
            }

            // The endpoint configuration name must match a client endpoint in the application
            // configuration, or construction fails here.
            this.m_BaseClient = new HistoryDbAccessClient(endPointConfigurationName);

            // A null URL keeps the address from the configuration; otherwise only the address is
            // replaced, and the binding from the configuration is kept.
            if (serverUrl != null)
            {
                this.m_BaseClient.Endpoint.Address = new System.ServiceModel.EndpointAddress(serverUrl);
            }

            string baseUrl = this.m_BaseClient.Endpoint.Address.Uri.AbsoluteUri;
            baseUrl = baseUrl.Substring(0, baseUrl.Length - this.m_BaseClient.Endpoint.Address.Uri.AbsolutePath.Length);
            this.m_BaseUri = new Uri(baseUrl);
        }

        public Credentials Credentials
        {
            get
            {
                return this.m_Credentials;
            }

            set
            {
                this.m_Credentials = value;
            }
        }

        public void Close()
        {
            this.m_BaseClient.Close();
        }

        /// <summary>
        /// Returns whatever count the service sends back for the saved records.
        /// </summary>
        public int SaveData(ValueRecord[] records)
        {
            return this.m_BaseClient.SaveData(this.m_Credentials, records);
        }

        public async Task<int> SaveDataAsync(ValueRecord[] records)
        {
            var synchronizationContext = System.Threading.SynchronizationContext.Current;
            return await this.m_BaseClient.SaveDataAsync(this.m_Credentials, records);
        }

        /// <summary>
        /// Returns a task even though the name has no Async suffix. The list is copied into an
        /// array for the request object, so a null list fails before any call is made.
        /// </summary>
        public async Task<DeleteDataResponse> DeleteData(List<KeyValuePair[]> variableKeys, DateTime from, DateTime to)
        {
            var req = new RALROVO.Db.ServerAccess.DeleteDataRequest(this.m_Credentials, variableKeys.ToArray(), from, to);
            return await this.m_BaseClient.DeleteDataAsync(req);
        }

        public async Task<DeleteVariablesResponse> DeleteVariables(List<KeyValuePair[]> variableKeys)
        {
            var req = new RALROVO.Db.ServerAccess.DeleteVariablesRequest(this.m_Credentials, variableKeys.ToArray());
            return await this.m_BaseClient.DeleteVariablesAsync(req);
        }

        /// <summary>
        /// The out parameters sit in a different order than on the inner client, which takes both
        /// counts first and then both out offsets. This call returns a single page only.
        /// </summary>
        public MultipleValueRecord[] GetData(List<KeyValuePair[]> variableKeys, DateTime utcFrom, DateTime utcTo, int variableOffset, int variableCount, out int nextVariableOffset, int valueOffset, int valueCount, out int nextValueOffset, out string returnCode)
        {
            return this.m_BaseClient.GetData(this.m_Credentials, variableKeys.ToArray(), utcFrom, utcTo, variableOffset, variableCount, valueOffset, valueCount, out nextVariableOffset, out nextValueOffset, out returnCode);
        }

        public async Task<GetDataAsyncResult> GetDataAsync(List<KeyValuePair[]> variableKeys, DateTime utcFrom, DateTime utcTo, int variableOffset, int variableCount, int valueOffset, int valueCount)
        {
            return await this.m_BaseClient.GetDataAsyncAsync(this.m_Credentials, variableKeys.ToArray(), utcFrom, utcTo, variableOffset, variableCount, valueOffset, valueCount);
        }
        
        public MultipleValueRecord[] GetParticularData(List<KeyValuePair[]> variableKeys, DateTime? referenceTime, ParticularDataSpecification dataSpecification, int variableOffset, int variableCount, out int nextVariableOffset, out string returnCode)
        {
            return this.m_BaseClient.GetParticularData(this.m_Credentials, variableKeys.ToArray(), referenceTime, dataSpecification, variableOffset, variableCount, out nextVariableOffset, out returnCode);
        }

        /// <summary>
        /// Fetches every page of up to 1000 variables, starting at offset 0. A return code that
        /// does not start with "0" throws and discards the pages already collected. A next offset
        /// of 0 or below ends the loop. For example, if the server replies 1000, then 2000, then
        /// -1, three calls are made.
        /// </summary>
        public async Task<MultipleValueRecord[]> GetParticularDataAsync(KeyValuePair[][] variableKeys, DateTime? referenceTime, ParticularDataSpecification dataSpecification)
        {
            int nextVariableOffset = 0;
            var mvrs = new List<MultipleValueRecord>();

            do
            {
                var ar = await this.m_BaseClient.GetParticularDataAsyncAsync(this.m_Credentials, variableKeys, referenceTime, dataSpecification, nextVariableOffset, 1000);
                if (ar.ReturnCode.StartsWith("0"))
                {
                    mvrs.AddRange(ar.Data);
                }
                else
                {
                    throw new Exception("Bad return code: " + ar.ReturnCode);
                }

                nextVariableOffset = ar.NextVariableOffset;
            }
            while (nextVariableOffset > 0);

            return mvrs.ToArray();
        }

        /// <summary>
        /// Returns a single page of aggregates. The caller continues paging with the two out
        /// offsets.
        /// </summary>
        public VariableAggregate[] GetTransformedData(AggregationRequest request, List<KeyValuePair[]> variableKeys, int variableOffset, int variableCount, out int nextVariableOffset, int intervalOffset, int intervalCount, out int nextIntervalOffset, out string returnCode)
        {
            return this.m_BaseClient.GetTransformedData(this.m_Credentials, request, variableKeys.ToArray(), variableOffset, variableCount, intervalOffset, intervalCount, out nextVariableOffset, out nextIntervalOffset, out returnCode);
        }

        /// <summary>
        /// Pages over two dimensions at once, 100 variables by 1000 intervals, and stops when
        /// either next offset is negative. Unlike the other loops, it requires the prefix "0;". On
        /// failure it returns only the server's code and drops the data it has already gathered. On
        /// success it returns a combined result with the code "0;OK;" and both offsets set to -1.
        /// </summary>
        public async Task<GetTransformedDataAsyncResult> GetTransformedDataAsync(AggregationRequest request, List<KeyValuePair[]> variableKeys)
        {
            var values = new List<VariableAggregate>();

            int varOffset = 0;
            int intervalOffset = 0;

            while (varOffset >= 0 && intervalOffset >= 0)
            {
                var ar = await this.m_BaseClient.GetTransformedDataAsyncAsync(this.m_Credentials, request, variableKeys.ToArray(), varOffset, 100, intervalOffset, 1000);
                if (ar.ReturnCode.StartsWith("0;"))
                {
                    values.AddRange(ar.Data);
                    varOffset = ar.NextVariableOffset;
                    intervalOffset = ar.NextIntervalOffset;
                }
                else
                {
                    return new GetTransformedDataAsyncResult { ReturnCode = ar.ReturnCode };
                }
            }

            return new GetTransformedDataAsyncResult { ReturnCode = "0;OK;", Data = values, NextVariableOffset = -1, NextIntervalOffset = -1 };
        }

        public VariableStatistics[] GetVariableStats(List<KeyValuePair[]> variableKeys, int offset, int count, out int nextOffset, out string returnCode)
        {
            return this.m_BaseClient.GetVariableStats(this.m_Credentials, variableKeys.ToArray(), offset, count, out nextOffset, out returnCode);
        }

        /// <summary>
        /// The outer loop walks pages of variables and the inner loop walks pages of values.
        /// nextVariableOffset holds the variable offset fixed for all value pages, while each inner
        /// call overwrites varOffset with the server's next variable offset, which the outer
        /// condition then tests. For example, with variableCount 10, if the replies are (value
        /// offset 500, variable offset 10) and then (-1, 10), the next outer pass starts at
        /// variable 10.
        /// </summary>
        public List<MultipleValueRecord> GetAllData(List<KeyValuePair[]> variableKeys, DateTime utcFrom, DateTime utcTo, int variableCount, int valueCount, out string returnCode)
        {
            var allData = new List<MultipleValueRecord>();

            int nextVariableOffset;
            int varOffset = 0;
            do
            {
                int valueOffset = 0;
                nextVariableOffset = varOffset;
                int nextValueOffset;
                do
                {
                    var data = this.m_BaseClient.GetData(this.m_Credentials, variableKeys.ToArray(), utcFrom, utcTo, nextVariableOffset, variableCount, valueOffset, valueCount, out varOffset, out nextValueOffset, out returnCode);

                    // A failed page ends the whole method early. The data merged so far is
                    // returned, and returnCode holds the failing code.
                    if (!returnCode.StartsWith("0"))
                    {
                        return allData;
                    }

                    foreach (MultipleValueRecord mvr in data)
                    {
                        bool addNew = true;
                        foreach (MultipleValueRecord allDataMvr in allData)
                        {
                            // The same variable can arrive on several value pages. A record whose
                            // keys match one already kept has its values appended to that kept
                            // record, which changes the record in place instead of adding a
                            // duplicate entry.
                            if (KeyValuePair.Equals(mvr.Keys, allDataMvr.Keys, true, false))
                            {
                                allDataMvr.Values.AddRange(mvr.Values);
                                addNew = false;
                            }
                        }

                        if (addNew)
                        {
                            allData.Add(mvr);
                        }
                    }

                    valueOffset = nextValueOffset;
                }
                while (nextValueOffset >= 0);
            }
            while (varOffset >= 0);

            return allData;
        }
        
        /// <summary>
        /// Requests pages of 1000 and continues while the next offset is not negative. No return
        /// code is checked inside the loop, and the returned ReturnCode is only the code from the
        /// last page.
        /// </summary>
        public async Task<GetVariablesResult> GetVariables(List<KeyValuePair[]> variableKeys)
        {
            GetVariablesResult getVariablesResult = new GetVariablesResult();
            List<VariableDescription> tmpVariables = new List<VariableDescription>();
            int nextOffset = 0;
            GetVariablesResponse response;
            do
            {
                response = await this.m_BaseClient.GetVariablesAsync(new GetVariablesRequest(this.m_Credentials, variableKeys.ToArray(), nextOffset, 1000));
                tmpVariables.AddRange(response.GetVariablesResult);
                getVariablesResult.ReturnCode = response.returnCode;
                nextOffset = response.nextOffset;
            }
            while (response.nextOffset >= 0);

            getVariablesResult.Result = tmpVariables.ToArray();

            return getVariablesResult;
        }

        [Obsolete]
        public List<VariableDescription> GetAllVariables()
        {
            var allVariables = new List<VariableDescription>();
            bool moreDataAvailable;
            int nextOffset = 0;
            do
            {
                // The offset moves forward by the number of items actually received, not by a
                // value the server supplies. The loop ends when the server reports that no more
                // data is available.
                VariableDescription[] variables = this.m_BaseClient.GetAllVariables(this.m_Credentials, nextOffset, 200, out moreDataAvailable);
                nextOffset += variables.Length;
                allVariables.AddRange(variables);
            }
            while (moreDataAvailable);

            return allVariables;
        }

        /// <summary>
        /// The requested count shrinks by each page's size. For example, offset 50 and count 300
        /// with a first page of 200 lead to a second request at offset 250 for 100 items.
        /// </summary>
        [Obsolete]
        public List<VariableDescription> GetSubsetOfAllVariables(int offset, int count)
        {
            var subsetOfAllVariables = new List<VariableDescription>();
            bool moreDataAvailable;
            do
            {
                VariableDescription[] variables = this.m_BaseClient.GetAllVariables(this.m_Credentials, offset, count, out moreDataAvailable);
                offset += variables.Length;
                count -= variables.Length;
                subsetOfAllVariables.AddRange(variables);
            }
            while (moreDataAvailable && count > 0);

            return subsetOfAllVariables;
        }

        /// <summary>
        /// Tears down the inner client immediately, without the orderly shutdown that Close
        /// performs.
        /// </summary>
        public void Abort()
        {
            this.m_BaseClient.Abort();
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Pairs the merged variable list with the return code of the final page.
        /// </summary>
        public struct GetVariablesResult
        {
            public VariableDescription[] Result;

            public string ReturnCode;
        }

        /// <summary>
        /// There is no finalizer, so a call with disposing set to false does nothing. With true,
        /// the inner client is closed if it exists.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.m_BaseClient != null)
                {
                    this.m_BaseClient.Close();
                }
            }
        }
    }
}
