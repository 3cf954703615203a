/*
 * Wraps a ScadaClient for one login source to fetch data point values and property history in
 * pages of 2000, and to execute actions. Each public call first asks the login delegate for a user
 * name and password entry and builds fresh server credentials. It then loops over server
 * responses, feeding the returned offset and state into the next request until the server reports
 * a negative offset. Values are grouped by project id, and history items without an interval take
 * the page's interval. After disposal, credential negotiation throws ObjectDisposedException, so
 * every request method fails from then on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using RALROVO.Core.Access.Client;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.RemoteAccess.Client;


namespace RALROVO.SCADA.ServerAccess
{
    public class GetDataPointValuesResult
    {
        /// <summary>
        /// Holds each project's value list, keyed by project id, and is filled only through
        /// AddData.
        /// </summary>
        Dictionary<Guid, List<DataPointValueItem>> m_Data;

        /// <summary>
        /// Returns the stored list or a new empty one with capacity 200. The new list is stored
        /// only when addIfCreated is true, so reads for an unknown project return an empty list
        /// without growing the dictionary.
        /// </summary>
        private List<DataPointValueItem> EnsureData(Guid projectId, bool addIfCreated)
        {
            List<DataPointValueItem> projectItems;
            if (!m_Data.TryGetValue(projectId, out projectItems))
            {
                projectItems = new List<DataPointValueItem>(200);
                if (addIfCreated)
                {
                    m_Data[projectId] = projectItems;
                }
            }
            return projectItems;
        }

        /// <summary>
        /// Set from the first page only; the server time on later pages is ignored.
        /// </summary>
        public DateTime ServerTime { get; internal set; }

        internal GetDataPointValuesResult()
        {
            m_Data = new Dictionary<Guid, List<DataPointValueItem>>();
        }

        /// <summary>
        /// Appends to any list already held for the project, so pages for the same project
        /// accumulate in arrival order.
        /// </summary>
        internal void AddData(Guid projectId, IEnumerable<DataPointValueItem> data)
        {
            var projectItems = EnsureData(projectId, true);
            projectItems.AddRange(data);
        }

        /// <summary>
        /// Never returns null: an unknown project yields an empty sequence, and a known project
        /// yields the stored list itself.
        /// </summary>
        public IEnumerable<DataPointValueItem> GetDataByProjectId(Guid projectId)
        {
            return EnsureData(projectId, false);
        }
    }

    public class GetHistoryResult
    {
        public Uri HistoryId;
        public List<ValuePropertyHistoryItem> History;

        public GetHistoryResult()
        {
            History = new List<ValuePropertyHistoryItem>();
        }
    }

    public delegate void ProgressDelegate(ProgressData progressInfo);
    /// <summary>
    /// The methods in this class only ever report 50 here.
    /// </summary>
    public struct ProgressData
    {
        public int PercentDone;
    }

    public delegate LoginData LoginDataProviderDelegate();
    public struct LoginData
    {
        public string UserName;
        public RALROVO.Core.Access.Server.PasswordEntry Password;
    }

    public class ScadaSingleUserClient : IDisposable
    {
        ScadaClient m_Client;

        LoginDataProviderDelegate m_LoginDataProvider;

        /// <summary>
        /// Uses the whole baseUri as the client id, so URIs differing only in host get different
        /// ids.
        /// </summary>
        public ScadaSingleUserClient(Uri baseUri, LoginDataProviderDelegate loginDataProvider, IEnumerable<InitPluginParams> plugins)
            : this(baseUri.AbsoluteUri, baseUri, loginDataProvider, plugins)
        {
        }

        /// <summary>
        /// loginDataProvider is required because every request calls it to build credentials.
        /// </summary>
        public ScadaSingleUserClient(string id, Uri baseUri, LoginDataProviderDelegate loginDataProvider, IEnumerable<InitPluginParams> plugins)
        {
            if (loginDataProvider == null)
            {
                throw new ArgumentNullException("loginDataProvider");
            }
            m_Client = new ScadaClient(id, baseUri, plugins);
            m_LoginDataProvider = loginDataProvider;
        }

        /// <summary>
        /// changeTimeLimit must be UTC, and propertyNames must not be null because ToArray is
        /// called on it.
        /// </summary>
        public async Task<GetDataPointValuesResult> GetDataPointValuesByIdAsync(DataPointsOfProject[] dataPoints, DateTime changeTimeLimit, IEnumerable<string> propertyNames, ProgressDelegate progress, CancellationToken cancelationToken)
        {
            if (dataPoints == null)
            {
                throw new ArgumentNullException("dataPoints");
            }
            if (changeTimeLimit.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("changeTimeLimit must be in UTC time.");
            }

            var result = new GetDataPointValuesResult();

            var request = new GetValuesRequest();
            // Credentials are obtained once and reused for every page of this call.
            request.Credentials = await NegotiateCredentialsAsync();
            request.DataPoints = dataPoints;
            request.PropNamesToSerialize = propertyNames.ToArray();
            request.Offset = 0;
            request.Count = 2000;
            request.ChangeTimeLimit = changeTimeLimit;
            // The first request carries no state. Each later request sends back the ServerState
            // and NextOffset from the previous response.
            request.ServerState = null;

            bool firstRun = true;
            while (true)
            {
                // Progress stays fixed at 50 on every page, and cancellation is checked only
                // before each download, not during it.
                if (progress != null) progress(new ProgressData() { PercentDone = 50 });
                cancelationToken.ThrowIfCancellationRequested();

                var envValues = await m_Client.DownloadValuesExplicitlyAsync(request);
                if (firstRun)
                {
                    result.ServerTime = envValues.ServerTime;
                    firstRun = false;
                }
                foreach (var values in envValues.Values)
                {
                    result.AddData(values.ProjectId, values.Values);
                }

                // A negative NextOffset ends paging. For example, a NextOffset of 2000 makes the
                // next request ask from Offset 2000.
                if (envValues.NextOffset < 0)
                {
                    break;
                }

                request.ServerState = envValues.ServerState;
                request.Offset = envValues.NextOffset;
            }
            
            return result;
        }

        public async Task<GetHistoryResult> GetHistoryAsync(Guid projectId, Guid dataPointId, DateTime from, DateTime to, ProgressDelegate progress, CancellationToken cancelationToken)
        {
            if (from.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("from must be in UTC time.");
            }
            if (to.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("to must be in UTC time.");
            }

            var request = new GetHistoryRequest();
            request.Credentials = await NegotiateCredentialsAsync();
            request.ProjectId = projectId;
            request.DpId = dataPointId;
            // Every history request uses this one fixed provider id.
            request.ProviderId = new Guid("689E32FA-24A2-448E-9374-6158E6E6CB15");
            request.From = from;
            request.To = to;
            request.Offset = 0;
            request.Count = 2000;
            request.HistoryState = null;

            var result = new GetHistoryResult();
            bool firstRun = true;
            while (true)
            {
                if (progress != null) progress(new ProgressData() { PercentDone = 50 });
                cancelationToken.ThrowIfCancellationRequested();

                // from and to must be UTC, as checked above; paging mirrors the value download but
                // carries HistoryState instead.
                var history = (await m_Client.DownloadHistoryAsync(request)).HistoryEnvironment;
                if (firstRun)
                {
                    // The property name comes from the server's first page, and the invariant
                    // culture keeps the URI text independent of the current culture.
                    result.HistoryId = new Uri(string.Format(System.Globalization.CultureInfo.InvariantCulture, "scada://prop/{0}/{1}/{2}", projectId, dataPointId, history.PropertyName));
                }

                // A null History ends the loop even on the first page, which leaves the result
                // empty but with HistoryId already set.
                if (history.History == null)
                {
                    break;
                }

                foreach (var item in history.History)
                {
                    var newItem = item;
                    // Items without their own interval take the page-wide interval from the
                    // envelope.
                    if (!newItem.Interval.HasValue)
                    {
                        newItem.Interval = history.Interval;
                    }
                    result.History.Add(newItem);
                }

                if (history.NextValueOffset < 0)
                {
                    break;
                }

                request.HistoryState = history.HistoryState;
                request.Offset = history.NextValueOffset;
            }

            return result;
        }

        public async Task ExecuteActionsAsync(Guid projectId, IEnumerable<ActionDefinitionItem> actions, ProgressDelegate progress, CancellationToken cancelationToken)
        {
            // The actions are copied into a new list for this project and sent as one request with
            // no paging.
            var tmpActions = new ActionDefinitions(projectId, new List<ActionDefinitionItem>(actions));

            var request = new ExecuteActionsRequest(await NegotiateCredentialsAsync(), tmpActions);
            
            // Progress is reported once before sending, and cancellation cannot stop the request
            // once it has started.
            if (progress != null) progress(new ProgressData() { PercentDone = 50 });
            cancelationToken.ThrowIfCancellationRequested();

            await m_Client.ExecuteActionsAsync(request);
        }

        /// <summary>
        /// Calls the provider on every request, so changed login data takes effect on the next
        /// call.
        /// </summary>
        private async Task<ServerCredentials> NegotiateCredentialsAsync()
        {
            if (m_Client == null)
            {
                throw new ObjectDisposedException("ScadaClient");
            }
            var loginData = m_LoginDataProvider();
            return new ServerCredentials(loginData.UserName, loginData.Password);
        }

        #region IDisposable Support

        /// <summary>
        /// Only managed cleanup happens here, and nulling m_Client makes repeated Dispose calls do
        /// nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_Client != null)
                {
                    m_Client.Dispose();
                    m_Client = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
