using System.Linq;
using RALROVO.SharkPLC.Compiler;
using Xunit;

namespace RALROVO.Tests.SharkPlc
{
    public class CompilerTests
    {
        // Job 1, as far as it goes: the compiler's own entry takes an ST unit. The generated lexer's and
        // parser's prediction tables came empty (the grammar never shipped), so the unit is refused with
        // the recognizer's own error (the lexer's, at the first character) and no sasm is written.
        [Fact]
        public void StUnitIsRefusedWithTheRecognizersError()
        {
            const string st = "PROGRAM Counter\nVAR\n  n : INT;\nEND_VAR\n  n := n + 1;\nEND_PROGRAM\n";

            var results = Compiler.Compile("default", "counter.st", st, out string sasm);

            Assert.True(results.ErrorCount > 0);
            var error = Assert.IsType<LexerError>(results.Messages.First());
            Assert.Contains("no viable alternative at character 'p'", results.GetMessageBody(error));
            Assert.Equal(string.Empty, sasm);
        }
    }
}
