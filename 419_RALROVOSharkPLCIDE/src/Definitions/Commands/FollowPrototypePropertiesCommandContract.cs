namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    using System.Collections.Generic;
    using ApplicationModel.Infrastructure;
    using ApplicationModel.Infrastructure.Document;
    using Core.Extensions;

    /// <summary>
    /// (no part declares it; written from its one caller, the update of a device to its prototype's
    /// newest version, after the sibling contracts such as UpdateFromLibraryCommandContract): the devices
    /// whose properties are to follow to the next version of their prototype, kept in the current command
    /// context's workspace for the command's run. No part reads them: what follows the properties never
    /// came (README).
    /// </summary>
    public static class FollowPrototypePropertiesCommandContract
    {
        private const string WorkspaceKey = "FollowPrototypePropertiesCommandContract";

        /// <summary>Records the device (about to be replaced by its newer version) in the current command context.</summary>
        public static void FollowPropertiesUntilNextVersion(Item device)
        {
            ((HashSet<Item>)CommandContext.Current.Workspace.GetCreate(WorkspaceKey, () => new HashSet<Item>())).Add(device);
        }
    }
}
