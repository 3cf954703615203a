using System.Collections.Generic;

namespace CommandLine
{
    public abstract class CommandLineOptionsBase
    {
        protected CommandLineOptionsBase()
        {
            LastPostParsingState = new PostParsingState();
        }

        /// <summary>
        /// Filled by the last ParseArguments call with these options.
        /// </summary>
        public PostParsingState LastPostParsingState { get; internal set; }
    }

    public sealed class PostParsingState
    {
        public List<ParsingError> Errors { get; } = new List<ParsingError>();
    }

    public sealed class BadOptionInfo
    {
        public string ShortName { get; internal set; }
        public string LongName { get; internal set; }
    }

    public sealed class ParsingError
    {
        public BadOptionInfo BadOption { get; } = new BadOptionInfo();
        public bool UnknownOption { get; internal set; }
        public bool ViolatesRequired { get; internal set; }
        public bool ViolatesFormat { get; internal set; }
    }
}
