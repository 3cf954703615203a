/*
 * Checks two rules for how requests are read. The XML round trip of a project-stats request keeps
 * an empty project list distinct from a null one. TreatRequestV3 refuses a body with an empty
 * credentials object before calling the handler and writes the refusal into the response stream.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core2.Rest.RemoteData;
using RALROVO.SCADA.Shared.RemoteAccess;
using Xunit;

namespace RALROVO.Tests.Scada
{
    /// <summary>
    /// Requests as the SCADA server (292) reads them: a paged request through the XML format, and a
    /// V3 request through 414's TreatRequestV3.
    /// </summary>
    public class ScadaRequestTests
    {
        /// <summary>
        /// Writes the request under the request namespace with element name req, reads it back with
        /// the same name, and returns only ProjectIds; Count is set but not checked.
        /// </summary>
        static Guid[] RoundTrip(Guid[] projectIds)
        {
            const string ns = RequestBase.RequestXmlNamespace;
            string xml = RalrovoXmlSerializer.ToXml(ns, "req", new GetProjectStatsRequest { ProjectIds = projectIds, Count = 10 }, null);
            return RalrovoXmlSerializer.ReadFromXml<GetProjectStatsRequest>(ns, "req", xml, null).ProjectIds;
        }

        [Fact]
        public void An_empty_project_list_reads_back_as_none_and_an_absent_one_as_all()
        {
            Assert.Empty(RoundTrip(new Guid[0]));
            Assert.Null(RoundTrip(null));
        }

        [Fact]
        public async Task A_v3_request_with_empty_credentials_is_refused_before_its_handler()
        {
            bool handled = false;
            var response = new MemoryStream();
            // The body holds only an empty credentials object, and handled stays false unless the
            // handler delegate is reached.
            await TreatRequestUtilities.TreatRequestV3<BaseResponseDataV3, BaseRequestDataV3>("test", new MemoryStream(Encoding.UTF8.GetBytes("{\"credentials\":{}}")),
                response, "json", () => "test", mime => { }, req => { handled = true; return Task.FromResult(new ResponseV3<BaseResponseDataV3>(new ResultV3(), new BaseResponseDataV3())); }, null, null);

            Assert.False(handled);
            // The refusal text is searched in the raw response bytes decoded as UTF-8.
            Assert.Contains("Missing credentials.", Encoding.UTF8.GetString(response.ToArray()));
        }
    }
}
