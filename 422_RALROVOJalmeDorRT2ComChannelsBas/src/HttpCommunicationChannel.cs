/*
 * Sends a request body as an HTTP POST with a JSON content type and copies the response body into
 * a caller-supplied stream, implementing IAsyncCommunicationChannel as a request/response
 * transport only. The stream-style read, write, wait, clear and control members throw
 * NotSupportedException. The parameter-set constructor stores the sets and calls Init, which
 * builds one HttpClient whose base address is the first set's BaseUrl, and ExecuteRequestAsync
 * posts relative to that address. Close disposes and clears the client, after which
 * ExecuteRequestAsync returns without sending until Init runs again. The parameter sets are
 * persisted by ReadFrom and WriteTo as a "pars" list of "p" items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using RALROVO.Core.License;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Channels.BasicTransport
{
    [SerializationGuid("012A219C-93E3-4EFA-9B1D-6F09E1D99F74")]
    public class HttpCommunicationChannel : IAsyncCommunicationChannel
    {
        /// <summary>
        /// Connection parameter sets; only entry 0 is read, for its BaseUrl. Set to null when
        /// ReadFrom finds no stored list.
        /// </summary>
        HttpConnectionParams[] m_Params;
       
        /// <summary>
        /// Static, so a single instance is created for the type on first use and shared by every
        /// channel.
        /// </summary>
        private static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();
       
        #region constructor
        /// <summary>
        /// Leaves the parameters and the client unset, so Init must run after parameters are
        /// supplied (for example through ReadFrom) before ExecuteRequestAsync can send anything.
        /// </summary>
        public HttpCommunicationChannel()
        {
           
        }
        public HttpCommunicationChannel(HttpConnectionParams[] connParamSet) : this()
        {
            // Init reads entry 0, so callers must pass at least one parameter set.
            if (connParamSet == null)
            {
                connParamSet = new HttpConnectionParams[0];
            }
            this.m_Params = connParamSet;
            Init();
        }
        #endregion
        #region IAsyncCommunicationChannel implementation
        /// <summary>
        /// Created by Init and cleared by Close; while it is null ExecuteRequestAsync completes
        /// without sending or writing to the result stream.
        /// </summary>
        HttpClient m_HttpClient;

        public void Init()
        {
            m_HttpClient = new HttpClient();
            // BaseUrl must be an absolute URI, because the Uri(string) constructor rejects
            // relative strings.
            m_HttpClient.BaseAddress = new Uri(m_Params[0].BaseUrl);     
        }

        /// <summary>
        /// Posts count bytes of buffer starting at offset to the context path and copies the whole
        /// response body into resultStream, which is written to but neither rewound nor disposed. A
        /// non-success status code raises no exception here; its body is copied like any other.
        /// </summary>
        public async Task ExecuteRequestAsync(string context, byte[] buffer, int offset, int count, Stream resultStream)
        {
            try
            {
                if (m_HttpClient != null)
                {
                    if (m_HttpClient.BaseAddress == null)
                    {
                        // Restores the base address from the first parameter set if it has been
                        // cleared.
                        m_HttpClient.BaseAddress = new Uri(m_Params[0].BaseUrl);
                    }
                    using (HttpContent content = new ByteArrayContent(buffer, offset, count))
                    {
                        // The body is labelled application/json whatever the bytes actually
                        // contain.
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        using (var response = await m_HttpClient.PostAsync(context, content))
                        {
                            using (response.Content)
                            {
                                await response.Content.CopyToAsync(resultStream);
                            }
                        }

                    }

                }
            }
            catch
            {
                // Any failure waits two seconds before rethrowing the same exception, so the
                // caller's next attempt is delayed by that much.
                await Task.Delay(2000);
                throw;
            }
        }

        /// <summary>
        /// The suspend flag has no effect here: the client is cancelled, disposed and dropped in
        /// every case, and errors during shutdown are swallowed so Close does not throw.
        /// </summary>
        public void Close(bool suspend)
        {
            try
            {
                if (m_HttpClient != null)
                {
                    m_HttpClient.CancelPendingRequests();
                    m_HttpClient.Dispose();
                }
            }
            catch { }
            finally
            {
                // Cleared in finally so that a failed dispose still leaves the channel in the
                // closed state.
                m_HttpClient = null;
            }
        }

        public Task<int> ReadAsync(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
        public Task ReadBlockAsync(byte[] buffer, int offset, int count, TimeSpan timeout)
        {
            throw new NotSupportedException();
        }
        public Task<bool> WaitForDataAsync(TimeSpan timeout)
        {
            throw new NotSupportedException();
        }
        public void IoControl(int requestCode, int value)
        {
            throw new NotSupportedException();
        }

        public void RegisterDriverCallback(IAsyncChannelEvents eventCallbacks)
        {
            m_EventCallbacks = eventCallbacks;
        }
        public Task WriteAsync(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Because the method is async, the exception comes back as a faulted task rather than
        /// being thrown at the call.
        /// </summary>
        public async Task ClearInputAsync()
        {
            throw new NotSupportedException();
        }

        public object GetSpecificInfo(string key) { return null; }    
        
        public string DefaultName => "httpComChan";
        /// <summary>
        /// Resolved from the runtime type through GetType, so a subclass reports the guid of its
        /// own type.
        /// </summary>
        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        /// <summary>
        /// Replaces the parameter sets from the stored list; the existing client and its base
        /// address are not rebuilt here.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            IList<HttpConnectionParams> pars;
            pars = reader.ReadListOfObjects<HttpConnectionParams>("http://dev.vendor.example/rt2com", "pars", "p", new object[0]);
            if (pars != null)
            {
                this.m_Params = pars.ToArray<HttpConnectionParams>();
            }
            else
            {
                this.m_Params = null;
            }
        }

        /// <summary>
        /// Writes nothing when the sets are null, so a channel read without a list is written back
        /// without one.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            if (this.m_Params != null)
            {
                writer.WriteListOfObjects<HttpConnectionParams>("http://dev.vendor.example/rt2com", "pars", "p", this.m_Params);
            }
        }

        IAsyncChannelEvents m_EventCallbacks;

        /// <summary>
        /// Disposes the client without clearing the field.
        /// </summary>
        public void Destroy()
        {
            if (m_HttpClient != null)
            {
                m_HttpClient.Dispose();
            }
        }
        #endregion
    }
}
