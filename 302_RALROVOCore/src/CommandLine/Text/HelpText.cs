using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CommandLine.Text
{
    public class CopyrightInfo
    {
        private readonly string m_Author;
        private readonly int[] m_Years;

        public CopyrightInfo(string author, params int[] years)
        {
            Assumes.NotNullOrEmpty(author, "author");
            m_Author = author;
            m_Years = years ?? new int[0];
        }

        /// <summary>
        /// With no years the author follows the prefix directly; with two years the text reads the
        /// years joined by a comma and a space, then the author.
        /// </summary>
        public override string ToString()
            => m_Years.Length == 0 ? $"Copyright (C) {m_Author}" : $"Copyright (C) {string.Join(", ", m_Years)} {m_Author}";

        public static implicit operator string(CopyrightInfo info) => info.ToString();
    }

    /// <summary>
    /// Heading, copyright, the lines added before the options, then one line per option with its
    /// help text.
    /// </summary>
    public class HelpText
    {
        private readonly List<string> m_PreOptionsLines = new List<string>();
        private readonly List<BaseOptionAttribute> m_Options = new List<BaseOptionAttribute>();

        public string Heading { get; set; }
        public string Copyright { get; set; }
        public bool AddDashesToOption { get; set; }

        public event EventHandler<FormatOptionHelpTextEventArgs> FormatOptionHelpText;

        public void AddPreOptionsLine(string value) => m_PreOptionsLines.Add(value);

        public void AddOptions(object options)
        {
            Assumes.NotNull(options, "options");
            var type = options.GetType();
            // Public and non-public instance properties carrying OptionAttribute come first, then
            // methods carrying HelpOptionAttribute, with inherited attributes counted. Each call
            // appends, so passing the same object twice lists its options twice.
            m_Options.AddRange(type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(p => (BaseOptionAttribute)p.GetCustomAttribute<OptionAttribute>(true)).Where(a => a != null));
            m_Options.AddRange(type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(m => (BaseOptionAttribute)m.GetCustomAttribute<HelpOptionAttribute>(true)).Where(a => a != null));
        }

        /// <summary>
        /// Joins the non-empty names with a comma and a space, short name first. With
        /// AddDashesToOption, short v and long verbose give "-v, --verbose"; with both names empty
        /// the result is empty.
        /// </summary>
        private string Names(string shortName, string longName)
        {
            var names = new List<string>();
            if (!string.IsNullOrEmpty(shortName))
                names.Add((AddDashesToOption ? "-" : "") + shortName);
            if (!string.IsNullOrEmpty(longName))
                names.Add((AddDashesToOption ? "--" : "") + longName);
            return string.Join(", ", names);
        }

        /// <summary>
        /// One line per error of the last parse of options, each indented by indent spaces.
        /// </summary>
        public string RenderParsingErrorsText(CommandLineOptionsBase options, int indent)
        {
            var sb = new StringBuilder();
            foreach (var error in options.LastPostParsingState.Errors)
            {
                // UnknownOption is tested before ViolatesRequired, so an error with both flags
                // reads as unknown, and anything else counts as a bad value. With indent 2 and
                // dashes on, a missing required o/output gives "  -o, --output option is
                // required".
                var what = error.UnknownOption ? "is unknown" : error.ViolatesRequired ? "is required" : "has a missing or bad value";
                sb.Append(' ', indent).Append(Names(error.BadOption.ShortName, error.BadOption.LongName)).Append(" option ").AppendLine(what);
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(Heading))
                sb.AppendLine(Heading);
            if (!string.IsNullOrEmpty(Copyright))
                sb.AppendLine(Copyright);
            foreach (var line in m_PreOptionsLines)
                sb.AppendLine(line);
            sb.AppendLine();
            var names = m_Options.Select(o => Names(o.ShortName, o.LongName)).ToList();
            // The width is the longest name plus four. Names "-v, --verbose" (13 characters) and
            // "-h" give 17, so "-h" gets 15 spaces of padding before its help text.
            var width = names.Count == 0 ? 0 : names.Max(n => n.Length) + 4;
            for (var i = 0; i < m_Options.Count; i++)
            {
                // Names were built before any handler runs, while HelpText is read after the
                // handler returns; the event fires once per option, in list order.
                FormatOptionHelpText?.Invoke(this, new FormatOptionHelpTextEventArgs(m_Options[i]));
                sb.Append("  ").Append(names[i].PadRight(width)).AppendLine(m_Options[i].HelpText);
            }
            return sb.ToString();
        }

        public static implicit operator string(HelpText info) => info.ToString();
    }
}
