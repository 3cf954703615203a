using System;
using System.IO;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace RALROVO.SharkPLC.Licenses.RemoteAccess
{
    /// <summary>
    /// issue 18: the client of the licence server, written from its one caller (the IDE's licensing dialog 273):
    /// it posts the activation request to the licence's address followed by
    /// <see cref="Constants.ActivateLicenseRelativePath"/> (the library's constant, "appended to the license ID")
    /// and returns what the server answers. It decides nothing itself: the answer is the server's.
    /// </summary>
    public class BackendClient : IDisposable
    {
        private readonly string m_Url;
        private readonly HttpClient m_HttpClient;

        /// <param name="url">The licence's address on the licence server.</param>
        /// <param name="timeout">-1 ms waits without limit.</param>
        public BackendClient(string url, TimeSpan timeout)
        {
            m_Url = url;
            m_HttpClient = new HttpClient { Timeout = timeout };
        }

        public async Task<ActivateLicenseOutputMessage> ActivateLicense(ActivateLicenseInputMessage message)
        {
            string request;
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(ActivateLicenseInputMessage)).WriteObject(stream, message);
                request = Encoding.UTF8.GetString(stream.ToArray());
            }

            using (var response = await m_HttpClient.PostAsync(m_Url + "/" + Constants.ActivateLicenseRelativePath,
                new StringContent(request, Encoding.UTF8, "application/json")))
            using (var stream = await response.Content.ReadAsStreamAsync())
            {
                return (ActivateLicenseOutputMessage)new DataContractJsonSerializer(typeof(ActivateLicenseOutputMessage)).ReadObject(stream);
            }
        }

        public void Dispose()
        {
            m_HttpClient.Dispose();
        }
    }
}
