using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.IO;
using RALROVO.Core.License;

namespace RALROVO.JalmeDor.RT2Com.Channels.BasicTransport
{
    /// <summary>
    /// Реализует интерфейс <see cref="IAsyncCommunicationChannel"/> и дает возможность работы
    /// по http транспорту.
    /// </summary>
    [SerializationGuid("012A219C-93E3-4EFA-9B1D-6F09E1D99F74")]
    public class HttpCommunicationChannel : IAsyncCommunicationChannel
    {
        /// <summary>
        /// The module license is checked once per process, before the first channel of this type is
        /// created.
        /// </summary>
        static HttpCommunicationChannel()
        {
            ProductLicense.CheckModuleLicense(null, true, true);
        }

        private HttpConnectionParams[] m_Params;
        private HttpClient m_HttpClient;
        private IAsyncChannelEvents m_EventCallbacks;

        #region Constructors

        public HttpCommunicationChannel() {}
        /// <summary>
        /// A null set becomes an empty array, but Init still reads element zero, so an empty set
        /// throws IndexOutOfRangeException here.
        /// </summary>
        public HttpCommunicationChannel(HttpConnectionParams[] connParamSet) : this()
        {
            if (connParamSet == null)
                connParamSet = new HttpConnectionParams[0];
            m_Params = connParamSet;
            Init();
        }

        #endregion

        /// <summary>
        /// Requires m_Params to hold at least one entry. A channel created with the parameterless
        /// constructor and filled by ReadFrom has no HttpClient until Init is called.
        /// </summary>
        public void Init()
        {
            m_HttpClient = new HttpClient();
            // Only the first parameter set is used. Any others in the array are ignored.
            m_HttpClient.BaseAddress = new Uri(m_Params[0].BaseUrl);
        }

        /// <summary>
        /// The request is a single POST of buffer[offset..offset+count) to a path relative to
        /// BaseAddress, and the response body is copied into resultStream. A non-success status
        /// code is not checked, so an error body is copied like any other.
        /// </summary>
        public async Task ExecuteRequestAsync(string context, byte[] buffer, int offset, int count, Stream resultStream)
        {
            // Проверяем, что базовый адрес прописан. Если нет, то переинициализируем
            if (m_HttpClient.BaseAddress == null)
                m_HttpClient.BaseAddress = new Uri(m_Params[0].BaseUrl);
            using (var content = new ByteArrayContent(buffer, offset, count))
            {
                // The payload is always labelled as JSON, whatever bytes the caller passes in.
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                using (var response = await m_HttpClient.PostAsync(context, content))
                    using (response.Content)
                        await response.Content.CopyToAsync(resultStream);
            }
        }

        /// <summary>
        /// There is no connection state to drop, and HttpClient stays alive until Destroy.
        /// </summary>
        public void Close(bool suspend)
        {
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
        /// Because this method is async, the exception surfaces on the returned task rather than
        /// being thrown at the call.
        /// </summary>
        public async Task ClearInputAsync()
        {
            throw new NotSupportedException();
        }

        public object GetSpecificInfo(string key)
        {
            return null;
        }

        #region IRalrovoSerializable

        /// <summary>
        /// Получает или задает имя тега по умолчанию для данного объекта.
        /// </summary>
        /// <remarks>Если имя тега не указано при сериализации, тогда данный объект будет сериализован
        /// с данным именем тега.
        /// Если необходимо чтобы реализация не использовалась в качестве элемента коллекции,
        /// тогда ошибка десериализации будет в случае если имя тега не совпадет с именем,
        /// указанным в коллекции (при условии, что для элемента коллекции нет переопределения имен тегов).
        /// </remarks>
        public string DefaultName
        {
            get { return "httpComChan"; }
        }

        /// <summary>
        /// Получает независимый идентификатор типа.
        /// </summary>
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        /// <summary>
        /// A missing list leaves m_Params null. Init or the first request will then fail with
        /// NullReferenceException.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            var parList = reader.ReadListOfObjects<HttpConnectionParams>("http://schemas.example/rt2com", "pars", "p");
            if (parList != null)
                m_Params = parList.ToArray();
            else
                m_Params = null;
        }

        public void WriteTo(IWriter writer)
        {
            if (m_Params != null)
                writer.WriteListOfObjects("http://schemas.example/rt2com", "pars", "p", m_Params);
        }

        /// <summary>
        /// Throws if Init never ran, because m_HttpClient is still null.
        /// </summary>
        public void Destroy()
        {
            m_HttpClient.Dispose();
        }

        #endregion 
    }
}
