using System.IO;
using System.Linq;
using System.Text;
using RALROVO.Core.Persistence.Json.Stj;
using Xunit;

namespace RALROVO.Tests.Core
{
    public class SystemTextJsonHelperTests
    {
        public class Limits { public int MaxCount { get; set; } }

        // A JSON file saved with a UTF-8 byte order mark (as Windows editors save it) reads like one without.
        [Fact]
        public void StreamStartingWithAByteOrderMark_IsRead()
        {
            var bytes = new byte[] { 0xEF, 0xBB, 0xBF }.Concat(Encoding.UTF8.GetBytes("{\"maxCount\":5}")).ToArray();
            using (var stream = new MemoryStream(bytes))
                Assert.Equal(5, SystemTextJsonHelper.DeserializeFromStream<Limits>(stream).MaxCount);
        }
    }
}
