using System;

namespace CommandLine
{
    /// <summary>
    /// An option is written as "--longName" or "-shortName"; a bool option is a switch, any other
    /// type takes the next argument (or the text after '=') as its value.
    /// </summary>
    public abstract class BaseOptionAttribute : Attribute
    {
        public string ShortName { get; protected set; }
        public string LongName { get; protected set; }
        public string HelpText { get; set; }
        public bool Required { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class OptionAttribute : BaseOptionAttribute
    {
        public OptionAttribute(string shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }
    }

    /// <summary>
    /// Marks the method (returning the help text) called for "--help" or after a failed parse.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class HelpOptionAttribute : BaseOptionAttribute
    {
        public HelpOptionAttribute() : this("h", "help")
        {
        }

        public HelpOptionAttribute(string shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }
    }
}
