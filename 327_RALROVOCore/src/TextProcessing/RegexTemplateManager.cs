/*
 * Template whose markers are the matches of a caller-supplied regex in the template text.
 */
using System;
using System.Text.RegularExpressions;

namespace RALROVO.Core.TextProcessing
{
    public class RegexTemplateManager : TemplateManager
    {
        Regex m_Regex;

        public RegexTemplateManager(string templateText, Regex markerRecognition)
            : base(templateText)
        {
            m_Regex = markerRecognition;
            // Markers are collected in the constructor, so TemplateRecognized is true exactly when
            // the regex matched at least once.
            ProcessTemplate();
        }

        private void ProcessTemplate()
        {
            MatchCollection matches = m_Regex.Matches(m_TemplateText);
            foreach (Match match in matches)
            {
                // Each match's full text and index become a marker, so the regex must capture the
                // whole marker, including its delimiters, for TemplateMarker to parse it.
                m_Markers.Add(new TemplateMarker(match.Value, match.Index));
            }
        }
    }
}
