#region Using directives

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Logging;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.Events
{
    /// <summary>
    /// Definitions of solution events
    /// </summary>
    public static class SolutionEvents
    {
        /// <summary>
        /// Event to notify about solution document loaded
        /// </summary>
        public static readonly EventDefinition<SolutionDocument> SolutionLoadedEvent = new EventDefinition<SolutionDocument>();

        /// <summary>
        /// Event to notify about solution document closed
        /// </summary>
        public static readonly EventDefinition<SolutionDocument> SolutionClosedEvent = new EventDefinition<SolutionDocument>();

        /// <summary>
        /// Event to notify about project loaded
        /// </summary>
        public static readonly EventDefinition<Item> ProjectLoadedEvent = new EventDefinition<Item>();

        /// <summary>
        /// Event to notify about project closed
        /// </summary>
        public static readonly EventDefinition<Item> ProjectClosedEvent = new EventDefinition<Item>();

        /// <summary>
        /// Event to notify about new items in solution
        /// </summary>
        public static readonly EventDefinition<Item> ItemAddedEvent = new EventDefinition<Item>();

        /// <summary>
        /// Event to notify that item was removed from solution
        /// </summary>
        public static readonly EventDefinition<Item> ItemRemovedEvent = new EventDefinition<Item>();

        /// <summary>
        /// Event to notify that item was loaded - for example after refresh in project tree
        /// </summary>
        public static readonly EventDefinition<Item> ItemPartsLoadedEvent = new EventDefinition<Item>();

        /// <summary>
        /// Event to notify that theme was changed
        /// </summary>
        public static readonly EventDefinition<string> ThemeChangedEvent = new EventDefinition<string>();

        /// <summary>
        /// Event to notify that reslut items should be cleared - example after Build command
        /// </summary>
        public static readonly EventDefinition<TraceTags> ClearResultItemsEvent = new EventDefinition<TraceTags>();

    }
}
