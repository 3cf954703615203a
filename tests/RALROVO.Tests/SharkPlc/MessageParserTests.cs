using System;
using System.Text;
using RALROVO.Core.JPath;
using RALROVO.Core.JPath.Tokens;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers;
using Xunit;

namespace RALROVO.Tests.SharkPlc
{
    /// <summary>
    /// The message parsers of the executable image (236) that print and map the values a net
    /// driver sends or receives.
    /// </summary>
    public class MessageParserTests
    {
        // A property that follows a sibling object is still found: the calls the JSON walker
        // makes for {"a":{},"b":2}.
        [Fact]
        public void JPath_finds_a_property_after_a_sibling_object()
        {
            Assert.True(JPathFactory.TryParse("$.b".AsSpan(), out JPathTokenBase[] tokens, out _));
            var formula = new JPathFormulaContext(new JPathFormula { TokenMap = new byte[] { 0, 1 }, MaxMatch = 1 }, tokens);
            var stack = new JNode[2];
            stack[0].SetAsRoot();
            var state = new MatcherState { Stack = stack, Document = Encoding.UTF8.GetBytes("{\"a\":{},\"b\":2}") };

            formula.PushNode(state, 0, JPathFormulaContext.CreateRecursiveMask(0));
            stack[1].SetAsProperty(2, 1);
            Assert.False(formula.PushNode(state, 1, JPathFormulaContext.CreateRecursiveMask(1)));
            formula.PopNode(state, 1);
            stack[1].SetAsProperty(9, 1);
            Assert.True(formula.Evaluate(state, 1, out int matchId));
            Assert.Equal(0, matchId);
        }

        // A zero-padded field keeps its sign in front; zeros appended past precision 99 follow the digits.
        [Fact]
        public void Numbers_print_with_sign_first_and_full_precision()
        {
            var buffer = new byte[400];
            Assert.True(NumericParser.TryPrintInteger(buffer, out int written, true, 5, false, false, 3));
            Assert.Equal("-005", Encoding.ASCII.GetString(buffer, 0, written));

            Assert.True(NumericParser.TryPrintFloat(buffer, out written, -1.5, false, false, 0, 101));
            Assert.Equal("-1.5" + new string('0', 100), Encoding.ASCII.GetString(buffer, 0, written));
        }

        // The last day of a leap year and of a 400-year cycle stay December 31 of that year.
        [Fact]
        public void Last_day_of_a_leap_year_is_December_31()
        {
            FormatStringParser.DateFromTicks(new DateTime(2004, 12, 31).Ticks, out int year, out sbyte month, out int day);
            Assert.Equal((2004, 12, 31), (year, (int)month, day));
            FormatStringParser.DateFromTicks(new DateTime(2000, 12, 31).Ticks, out year, out month, out day);
            Assert.Equal((2000, 12, 31), (year, (int)month, day));
        }

        // With an unknown state in entry 0, a value is written as the text of its own entry.
        [Fact]
        public void State_value_is_written_as_its_own_key()
        {
            var parser = new StateMappingParser
            {
                Keys = new[] { new ShortString("unknown"), new ShortString("off"), new ShortString("on") },
                Values = new[] { -1, 1, 2 },
                HasUnknownState = true,
                OutType = MappingType.Usint,
            };
            var output = new byte[16];

            Assert.True(parser.WriteToOutput(new byte[] { 1 }, output, out int written, false));
            Assert.Equal("off", Encoding.UTF8.GetString(output, 0, written));
        }
    }
}
