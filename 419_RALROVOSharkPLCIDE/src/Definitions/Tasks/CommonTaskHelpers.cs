using System.Linq;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Writes task messages (errors, warnings, information, traces) to the IDE's results and event-log
    /// consoles, written from its callers: each message is a <see cref="CommonTraceEntryContent"/>
    /// published on the tagged trace under the severity tags the consoles filter by
    /// (<see cref="SharkIdeInfTraceTags.Errors"/>, <see cref="SharkIdeInfTraceTags.Warnings"/>,
    /// <see cref="SharkIdeInfTraceTags.Information"/>) and any engine tags the caller adds.
    /// </summary>
    public static class CommonTaskHelpers
    {
        public static void EmitError(CommonTraceEntryContent content, params TraceTags[] tags) => Emit(content, SharkIdeInfTraceTags.Errors, tags);

        public static void EmitError(string source, string format, params object[] args) => EmitError(Create(source, format, args));

        public static void EmitWarning(CommonTraceEntryContent content, params TraceTags[] tags) => Emit(content, SharkIdeInfTraceTags.Warnings, tags);

        public static void EmitWarning(string source, string format, params object[] args) => EmitWarning(Create(source, format, args));

        public static void EmitInfo(CommonTraceEntryContent content, params TraceTags[] tags) => Emit(content, SharkIdeInfTraceTags.Information, tags);

        public static void EmitInfo(string source, string format, params object[] args) => EmitInfo(Create(source, format, args));

        /// <summary>A trace message under the given engine tags (not shown as an error, warning or information).</summary>
        public static void EmitTrace(TraceTags tags, string source, string format, params object[] args) =>
            TaggedTrace.Publish(source, Create(source, format, args), tags, CommonTraceTags.Debug);

        public static void EmitTrace(string source, string format, params object[] args) =>
            TaggedTrace.Publish(source, Create(source, format, args), (TraceTags)CommonTraceTags.Debug);

        private static CommonTraceEntryContent Create(string source, string format, object[] args) => new CommonTraceEntryContent
        {
            Item = source,
            Category = string.IsNullOrEmpty(source) ? null : source,
            Message = args == null || args.Length == 0 ? format : SH.Format(format, args),
        };

        private static void Emit(CommonTraceEntryContent content, TraceTags severity, TraceTags[] tags) =>
            TaggedTrace.Publish(content.Item, content, new[] { severity }.Concat(tags ?? new TraceTags[0]).ToArray());
    }
}
