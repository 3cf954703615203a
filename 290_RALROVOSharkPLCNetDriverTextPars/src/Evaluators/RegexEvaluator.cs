/*
 * Runs .NET regular expressions over text replies. Init compiles one pattern per id using options
 * mapped from RegexFlags, and SelectFormula chooses one. ProcessFormula decodes the reply as UTF-8
 * and stores up to matchCount successive matches, which GetResult reads by match and group index.
 * Matches accumulate until Cleanup clears them.
 */
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.Regex;
using System;
using System.Text.RegularExpressions;
using System.Text;

namespace RALROVO.SharkPLC.NetDriver.TextParser.Evaluators
{
    public class RegexEvaluator : TextEvaluatorBase
    {
        private Regex m_SelectedRegex;
        private Regex[] m_Regexes;

        private int m_MatchCount;
        private Match[] m_Matches;

        public RegexEvaluator(byte patternCount)
        {
            // 255 slots are enough for the largest byte matchCount.
            this.m_Matches = new Match[byte.MaxValue];
            this.m_Regexes = new Regex[patternCount];
        }

        public void Init(byte id, string pattern, RegexFlags flags)
        {
            // Each RegexFlags bit maps to the RegexOptions value of the same name; other bits add
            // nothing.
            var options = RegexOptions.None;
            if (flags.HasFlag(RegexFlags.IgnoreCase))
            {
                options |= RegexOptions.IgnoreCase;
            }

            if (flags.HasFlag(RegexFlags.CultureInvariant))
            {
                options |= RegexOptions.CultureInvariant;
            }

            if (flags.HasFlag(RegexFlags.Singleline))
            {
                options |= RegexOptions.Singleline;
            }

            if (flags.HasFlag(RegexFlags.Multiline))
            {
                options |= RegexOptions.Multiline;
            }

            try
            {
                this.m_Regexes[id] = new Regex(pattern, options);
            }
            catch
            {
                // An invalid pattern leaves the slot null, which SelectFormula passes on and
                // ProcessFormula reports as false.
                this.m_Regexes[id] = null;
            }
        }

        public override void SelectFormula(byte regexId)
        {
            if (regexId >= this.m_Regexes.Length)
            {
                this.m_SelectedRegex = null;
                return;
            }

            this.m_SelectedRegex = this.m_Regexes[regexId];
        }

        public override void Cleanup()
        {
            Array.Clear((Array)this.m_Matches, 0, this.m_MatchCount);
            this.m_MatchCount = 0;
        }

        public override bool ProcessFormula(ReadOnlyMemory<byte> buffer, byte matchCount, bool checkOverlap, out bool overlap)
        {
            overlap = false;
            var regex = this.m_SelectedRegex;
            if (regex  == null)
            {
                return false;
            }

            string replyText;
            try
            {
                // The whole reply is copied into a string, because Regex works on text rather than
                // bytes.
                replyText = Encoding.UTF8.GetString(buffer.ToArray());
            }
            catch 
            {
                return false;
            }

            Match match = null;
            // The count is not reset here, so an earlier run without Cleanup leaves fewer slots,
            // or none, for this reply.
            while (this.m_MatchCount < matchCount)
            {
                // The first pass scans from the start of the text; later passes continue after the
                // previous match.
                match = match == null ? regex.Match(replyText) : match.NextMatch();

                if (!match.Success)
                {
                    break;
                }

                this.m_Matches[this.m_MatchCount] = match;
                ++this.m_MatchCount;
            }

            // A successful last match means the loop stopped at the limit, so one more NextMatch
            // shows whether the reply held extra matches. Example: with matchCount 2 and three
            // matches in the text, two are stored and overlap is true.
            if (checkOverlap && match != null && match.Success)
            {
                overlap = match.NextMatch().Success;
            }

            return true;
        }

        public override bool GetResult(byte matchIndex, byte groupIndex, out string result)
        {
            if (matchIndex < this.m_MatchCount)
            {
                var match = this.m_Matches[matchIndex];
                if (groupIndex < match.Groups.Count)
                {
                    // Group 0 is the whole match; higher indexes are capture groups in Regex
                    // numbering.
                    result = match.Groups[groupIndex].Value;
                    return true;
                }
            }

            result = string.Empty;
            return false;
        }
    }
}
