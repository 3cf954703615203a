/*
 * Parses one marker string of the form opening char, key, optional comma-separated parameters,
 * closing char.
 */
using System;
using System.Globalization;

namespace RALROVO.Core.TextProcessing
{
    public class TemplateMarker
    {
        public string Key
        { get; private set; }

        public int Position
        { get; private set; }

        public string[] Params
        { get; private set; }

        public string Text
        { get; private set; }

        private TemplateMarker() { }

        public TemplateMarker(string markerText, int position)
        {
            Text = markerText;
            // Strips exactly one character from each end whatever those characters are; a marker
            // shorter than 2 characters makes Substring throw.
            markerText = markerText.Substring(1, markerText.Length - 2); // zbavím se { } v markeru
            string[] splitted = markerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Split drops empty entries, so "{a,,b}" yields Key "a" and Params ["b"]. With only
            // one part the key is the untrimmed inner text and Params stays null.
            if ((splitted != null) && (splitted.Length > 1))   // pokud je víc než 1, je tam dodatečný název a parametry
            {
                Key = splitted[0].Trim();
                // Shifts the parameters one slot left over the key, trimming spaces and then
                // single quotes. The resize then drops the last, now duplicate, slot: "{fmt, 'x',
                // y}" gives Key "fmt" and Params ["x", "y"].
                for (int i = 1; i < splitted.Length; i++)
                {
                    splitted[i - 1] = splitted[i].Trim().Trim(new char[] { '\'' });
                }
                Array.Resize(ref splitted, splitted.Length - 1);
                Params = splitted;
            }
            else
            {
                Params = null;
                Key = markerText;
            }
            Position = position;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Key:{0}", Key, Position);
        }
    }
}
