#region Using directives

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.Events
{

    /// <summary>
    /// Definition of debugging events
    /// </summary>
    public static class DebugEvents
    {
        /// <summary>
        /// Event raised when the debugger mode has changed.
        /// <para>
        /// First parameter is an enum indicating the new state of the debugger - <see cref="DebugMode"/>
        /// </para>
        /// <para>
        /// Second parameter is a project or PLC projects for which the mode changed
        /// </para>
        /// </summary>
        public static readonly EventDefinition<(DebugMode, ApplicationModel.Infrastructure.Document.Item[])> DebugModeEvent
            = new EventDefinition<(DebugMode, Item[])>();
    }
}
