using RALROVO.SharkPLC.Compiler.Utilities;
using Xunit;

namespace RALROVO.Tests.SharkPlc
{
    /// <summary>
    /// The compiler's identifiers (257): a member or index path appended to an identifier.
    /// </summary>
    public class IdentifierTests
    {
        [Fact]
        public void A_member_or_index_path_appends_to_an_identifier()
        {
            Assert.Equal(IdentifierHelpers.Parse("a.b.c[1]").OptEscapedValue, IdentifierHelpers.Append(IdentifierHelpers.Parse("a.b"), ".c[1]").OptEscapedValue);
            Assert.Equal(IdentifierHelpers.Parse("a[2]").OptEscapedValue, IdentifierHelpers.Append(IdentifierHelpers.Parse("a"), "[2]").OptEscapedValue);
        }
    }
}
