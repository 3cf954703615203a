using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using static RALROVO.ApplicationModel.Infrastructure.RC;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    /// The rename command's steps (rendezvous in the order the modules chain them) and its values,
    /// kept in the current command context's workspace (<see cref="RenameCommandContractWorkspace"/>); written
    /// from the modules' rename implementations and the workspace class.
    /// </summary>
    public static class RenameCommandContract
    {
        public static readonly Rendezvous Rename_1_CheckInput = Rendezvous.Get(nameof(Rename_1_CheckInput));
        public static readonly Rendezvous Rename_2_Refactor = Rendezvous.Get(nameof(Rename_2_Refactor));
        public static readonly Rendezvous Rename_3_FBDIncrementVersions = Rendezvous.Get(nameof(Rename_3_FBDIncrementVersions));
        public static readonly Rendezvous Rename_4_Dependencies = Rendezvous.Get(nameof(Rename_4_Dependencies));
        public static readonly Rendezvous Rename_5_Rebuild = Rendezvous.Get(nameof(Rename_5_Rebuild));
        public static readonly Rendezvous Rename_6_AfterRebuild = Rendezvous.Get(nameof(Rename_6_AfterRebuild));

        private const string WorkspaceKey = "RenameCommandContract.Workspace";

        private static RenameCommandContractWorkspace Workspace
            => (RenameCommandContractWorkspace)CommandContext.Current.Workspace.GetCreate(
                WorkspaceKey, () => new RenameCommandContractWorkspace());

        private const string OldNameKey = "RenameCommandContract.OldName";

        /// <summary>
        /// The item's name before the rename, as its callers set and read it (a string: the
        /// item's GetName(), compared through AsIdentifier); the workspace class's OldName is an
        /// IIdentifier, so it is kept beside it under its own key.
        /// </summary>
        public static string OldName
        {
            get { return CommandContext.Current.Workspace.TryGetValue(OldNameKey, out var name) ? (string)name : null; }
            set { CommandContext.Current.Workspace[OldNameKey] = value; }
        }

        public static bool IsRenameValid
        {
            get { return Workspace.IsRenameValid; }
            set { Workspace.IsRenameValid = value; }
        }
    }
}
