using System;

namespace RALROVO.Controls.Wpf.Converters
{

    /// <summary>
    /// A rule to replace a string.
    /// </summary>
    public class StringReplaceRule
    {

        /// <summary>
        /// The string to replace.
        /// </summary>
        public string String { get; set; }

        /// <summary>
        /// THe replacement string.
        /// </summary>
        public string Replace { get; set; }

    }

}
