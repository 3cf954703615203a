using System;
using System.Text;
using RALROVO.Core.JPath;
using RALROVO.Core.JPath.Tokens;
using RALROVO.Core.Nt.Collections;
using Xunit;

namespace RALROVO.Tests.Core
{
    public class JPathTests
    {
        private static readonly byte[] Document = Encoding.UTF8.GetBytes("{\"a\":{\"b\":1}}");

        // The node chain a JSON walker holds at the value of "b": root, property a, property b.
        private static bool Matches(string path)
        {
            Assert.True(JPathFactory.TryParse(path.AsSpan(), out JPathTokenBase[] tokens, out BitStack64 recursive));
            var stack = new JNode[3];
            stack[0].SetAsRoot();
            stack[1].SetAsProperty(2, 1);
            stack[2].SetAsProperty(7, 1);
            return JPathRunner.EvaluateJPath(tokens, recursive, stack, Document);
        }

        [Fact]
        public void Path_matches_its_node_only()
        {
            Assert.True(Matches("$.a.b"));
            Assert.False(Matches("$.a.c"));
            Assert.True(Matches("$..b"));
        }

        [Fact]
        public void Path_without_root_marker_is_refused()
        {
            Assert.False(JPathFactory.TryParse("a.b".AsSpan(), out JPathTokenBase[] _, out BitStack64 _));
        }
    }
}
