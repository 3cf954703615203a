using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using static RALROVO.ApplicationModel.Infrastructure.RC;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    /// The copy and paste commands' steps (rendezvous the modules chain their parts on) and their
    /// data, kept in the current command context's workspace: the targets as selected, the model
    /// objects they stand for (unwrapped), targets taken out of the operation (eliminated), the
    /// copied/pasted data and whether a step denied the operation. Written from the modules'
    /// copy/paste implementations; the steps that determine the targets and prepare the data never came.
    /// </summary>
    public static class CopyPasteCommandContract
    {
        public static readonly Rendezvous TargetsDetermined = Rendezvous.Get(nameof(TargetsDetermined));
        public static readonly Rendezvous OperationChecked = Rendezvous.Get(nameof(OperationChecked));
        public static readonly Rendezvous CopyPasteDataPrepared = Rendezvous.Get(nameof(CopyPasteDataPrepared));
        public static readonly Rendezvous DataChecked = Rendezvous.Get(nameof(DataChecked));

        private const string WorkspaceKey = "CopyPasteCommandContract.Workspace";

        private sealed class Data
        {
            public object[] Targets = new object[0];
            public object[] UnwrappedTargets = new object[0];
            public readonly HashSet<object> EliminatedTargets = new HashSet<object>();
            public object[] CopyPasteData = new object[0];
            public bool Denied;
        }

        private static Data Current
            => (Data)CommandContext.Current.Workspace.GetCreate(WorkspaceKey, () => new Data());

        /// <summary>The targets without the eliminated ones.</summary>
        public static IEnumerable<object> GetTargets()
        {
            var data = Current;
            return data.Targets.Where(x => !data.EliminatedTargets.Contains(x)).ToArray();
        }

        /// <summary>The unwrapped targets without the eliminated ones.</summary>
        public static IEnumerable<object> GetUnwrappedTargets()
        {
            var data = Current;
            return data.UnwrappedTargets.Where(x => !data.EliminatedTargets.Contains(x)).ToArray();
        }

        public static void SetEliminatedTargets(IEnumerable<object> targets) => Current.EliminatedTargets.UnionWith(targets);

        public static IEnumerable<object> GetCopyPasteData() => Current.CopyPasteData;

        public static void UpdateCopyPasteData(IEnumerable<object> data) => Current.CopyPasteData = data.ToArray();

        public static void DenyOperation() => Current.Denied = true;

        public static bool IsOperationAllowed() => !Current.Denied;
    }
}
