using System;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SCADA.Shared.RemoteAccess;
using Xunit;

namespace RALROVO.Tests.Scada
{
    /// <summary>
    /// Requests as the SCADA server (292) reads them: a paged request through the XML format.
    /// </summary>
    public class ScadaRequestTests
    {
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
    }
}
