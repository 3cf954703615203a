using System.Collections.Generic;
using RALROVO.Core.DI.ApplicationContext;
using Xunit;

namespace RALROVO.Tests.Core
{
    public class ApplicationContextTests
    {
        // Metadata added while another caller goes through what DiagnosticsMetadata returned leaves that caller's loop intact.
        [Fact]
        public void Adding_metadata_while_the_metadata_is_enumerated_keeps_the_enumeration_going()
        {
            var context = new ApplicationContext().SetApplicationIdentification("scada", "1");
            var seen = new List<string>();

            foreach (var entry in context.DiagnosticsMetadata)
            {
                seen.Add(entry.Key);
                context.AddDiagnosticsMetadata(new Dictionary<string, string> { { "added " + entry.Key, entry.Value } });
            }

            Assert.Equal(2, seen.Count);
            Assert.Equal(4, context.DiagnosticsMetadata.Count);
        }
    }
}
