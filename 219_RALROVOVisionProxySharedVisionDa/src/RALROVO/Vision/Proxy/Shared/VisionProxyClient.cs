/*
 * Fetches vision proxy data with HTTP GET requests from a host and port fixed at construction.
 * Each public method builds a query path under the base URI and sends the request. It then either
 * deserializes the XML response into a model root (RwGlobal, Station or Schema) or decodes a short
 * text value. Responses are disposed through using blocks, and the client keeps no state besides
 * the host, port and base URI.
 */
using System;
using System.Text;
using System.Net;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Vision.Proxy.Shared.VisionDataModel;
using RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema;


namespace RALROVO.Vision.Proxy.Shared
{
    public class VisionProxyClient
    {

        private string m_Host;
        private int m_Port;

        private string m_BaseUri;

        public VisionProxyClient(string host, int port)
        {
            m_Host = host;
            m_Port = port;

            // The invariant culture keeps the port free of culture-specific formatting. The base
            // ends with a slash, and each request path is appended to it directly.
            m_BaseUri = string.Format(System.Globalization.CultureInfo.InvariantCulture, "http://{0}:{1}/", m_Host, m_Port);

        }

        private HttpWebRequest CreateGetRequest(string path)
        {
            // The path is concatenated to the base string, so callers pass paths without a leading
            // slash.
            HttpWebRequest req = WebRequest.Create(new Uri(m_BaseUri + path)) as HttpWebRequest;
            req.Method = "GET";
            return req;
        }

        public RwGlobal GetRwGlobal(string rwInstanceName, bool downloadDataPoints)
        {

            // string.Format writes the bool as True or False in the query.
            HttpWebRequest req = CreateGetRequest(string.Format("get/domains?rwInstanceName={0}&dp={1}",
                rwInstanceName, downloadDataPoints));

            using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
            {
                var stream = resp.GetResponseStream();
                var serializer = new RalrovoXmlSerializer(stream, null);
                try
                {
                    // Only deserialization failures are caught and turned into null. A failure in
                    // GetResponse happens outside the try and reaches the caller.
                    var result = serializer.ReadRoot<RwGlobal>(Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.RwGlobal);
                    return result;
                }
                catch (Exception)
                {
                    return null;
                }


            }
        }

        public Station GetStation(string rwInstanceName, string domainName, string stationName)
        {

            HttpWebRequest req = CreateGetRequest(string.Format("get/station?rwInstanceName={0}&domainName={1}&stationName={2}",
                rwInstanceName, domainName, stationName));


            using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
            {
                var stream = resp.GetResponseStream();
                var serializer = new RalrovoXmlSerializer(stream, null);
                // Unlike GetRwGlobal, this method lets deserialization errors reach the caller.
                var result = serializer.ReadRoot<Station>(Namespaces.Basic.RalrovoVisionProxy,
                    SerializationElements.Rw.Station);
                return result;

            }
        }

        public string GetValue(string rwInstanceName, string domainName, string stationName, Guid dpGuid, int interfNumber)
        {

            HttpWebRequest req = CreateGetRequest(string.Format("get/dpValue?rwInstanceName={0}&domainName={1}&stationName={2}&dpGuid={3}&interfNumber={4}",
                rwInstanceName, domainName, stationName, dpGuid, interfNumber));

            // Any completed response replaces this placeholder, even with an empty string when the
            // read returns no bytes.
            string value = "???";
            using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
            {

                var stream = resp.GetResponseStream();

                byte[] data = new byte[256];
                // Makes one Read call of at most 256 bytes. The value is decoded from exactly the
                // bytes that call returned, using the system default encoding.
                int count = stream.Read(data, 0, 256);
                value = System.Text.Encoding.Default.GetString(data, 0, count);

            }
            return value;
        }

        public Schema GetSchema(string rwInstanceName, string domainName, string stationName, string schemaName)
        {

            HttpWebRequest req = CreateGetRequest(string.Format("get/schema?rwInstanceName={0}&domainName={1}&stationName={2}&schemaName={3}",
                rwInstanceName, domainName, stationName, schemaName));

            using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
            {
                var stream = resp.GetResponseStream();
                var serializer = new RalrovoXmlSerializer(stream, null);
                // The root is read under the schema editor's Schema element name, not under an Rw
                // name.
                var result = serializer.ReadRoot<Schema>(Namespaces.Basic.RalrovoVisionProxy,
                    SerializationElements.SchemaEditor.Schema);
                return result;

            }

        }
    }
}
