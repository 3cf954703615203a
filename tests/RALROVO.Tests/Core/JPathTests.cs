using System;
using System.Text;
using RALROVO.Core.JPath;
using RALROVO.Core.JPath.Tokens;
using RALROVO.Core.JPath.Utility;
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

        // An empty or cut-off path is refused, not thrown out of TryParse.
        [Fact]
        public void Truncated_path_is_refused()
        {
            foreach (var path in new[] { "", "$[?(@.a==)]", "$[?(@.a<)]", "$[?(@.a==t)]" })
                Assert.False(JPathFactory.TryParse(path.AsSpan(), out JPathTokenBase[] _, out BitStack64 _), path);
        }

        // "$..a.b.c..d" needs b and c as a's child and grandchild; a.b.b.c.d has not.
        [Fact]
        public void Fixed_step_between_recursive_steps_skips_no_node()
        {
            var doc = Encoding.UTF8.GetBytes("{\"a\":{\"b\":{\"b\":{\"c\":{\"d\":1}}}}}");
            var names = new[] { "a", "b", "b", "c", "d" };
            var stack = new JNode[names.Length + 1];
            stack[0].SetAsRoot();
            for (int i = 0, at = 0; i < names.Length; i++)
            {
                at = Encoding.UTF8.GetString(doc).IndexOf("\"" + names[i] + "\"", at) + 1;
                stack[i + 1].SetAsProperty(at, 1);
            }
            Assert.True(JPathFactory.TryParse("$..a.b.c..d".AsSpan(), out JPathTokenBase[] tokens, out BitStack64 recursive));
            Assert.False(JPathRunner.EvaluateJPath(tokens, recursive, stack, doc));
        }

        // Each side of '||' counts, and the term closing an '&&' run is not an '||' branch of its own.
        [Fact]
        public void Filter_keeps_every_or_branch()
        {
            var doc = Encoding.UTF8.GetBytes("[{\"b\":1}]");
            var stack = new JNode[2];
            stack[0].SetAsRoot();
            stack[1].SetAsArrayItem(0);
            stack[1].StartIndex = 1;
            bool Filter(string path)
            {
                Assert.True(JPathFactory.TryParse(path.AsSpan(), out JPathTokenBase[] tokens, out BitStack64 recursive), path);
                return JPathRunner.EvaluateJPath(tokens, recursive, stack, doc);
            }
            Assert.True(Filter("$[?(@.a || @.b)]"));
            Assert.False(Filter("$[?(@.a && @.b || @.c)]"));
        }

        // Names compared with escapes on either side (an escaped backslash, a surrogate pair read backwards).
        [Fact]
        public void Escaped_text_compares_equal_to_its_plain_form()
        {
            var utf8 = Encoding.UTF8;
            Assert.True(UTF8Helpers.IsTextEqualEscaped(utf8.GetBytes(@"a\\b"), utf8.GetBytes(@"a\b")));
            Assert.True(UTF8Helpers.ConsumeSuffixEscaped(utf8.GetBytes(@"x\\"), utf8.GetBytes(@"x\"), out _));
            Assert.True(UTF8Helpers.ConsumeSuffixEscaped(utf8.GetBytes(@"\ud83d\ude00"), utf8.GetBytes("\U0001F600"), out _));
        }
    }
}
