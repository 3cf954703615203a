/*
 * Base class for text templates. A derived class fills m_Markers with TemplateMarker entries, each
 * holding its position and text. CreateText then rebuilds the text, copying the literal parts
 * between markers and asking a replace engine for each marker's substitute. The engine is
 * initialised once per call.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.Core.TextProcessing
{
    public abstract class TemplateManager
    {
        protected string m_TemplateText;
        protected List<TemplateMarker> m_Markers;

        public string TemplateText
        { get { return m_TemplateText; } }

        public TemplateManager(string templateText)
        {
            m_Markers = new List<TemplateMarker>();
            m_TemplateText = templateText;
        }

        public virtual bool TemplateRecognized
        { get { return m_Markers.Count > 0; } }

        public string CreateText(ITemplateMarkerReplaceEngine replaceEngine)
        {
            // Sorting by Position lets the copy loop walk the text forwards. Markers must not
            // overlap: if one starts before the previous one ends, the Substring length is
            // negative and throws.
            m_Markers.Sort((x, y) => x.Position.CompareTo(y.Position));

            if (replaceEngine == null)
                throw new ArgumentNullException("replaceEngine");

            StringBuilder sb = new StringBuilder();
            replaceEngine.Init();
            int oldMarkerEnd = 0;
            foreach (var marker in m_Markers)
            {
                // For example, with "Hi {name}!" and one marker at 3 of length 6, this copies "Hi
                // ", appends the engine's text, and then the final append adds "!".
                sb.Append(m_TemplateText.Substring(oldMarkerEnd, marker.Position - oldMarkerEnd));
                var replaced = replaceEngine.GetText(marker);
                sb.Append(replaced);
                oldMarkerEnd = marker.Position + marker.Text.Length;    // po markeru, kde je konec markeru
            }
            sb.Append(m_TemplateText.Substring(oldMarkerEnd));

            return sb.ToString();
        }
    }
}
