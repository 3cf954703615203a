using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using static RALROVO.ApplicationModel.Infrastructure.RC;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    /// The delete command's steps (rendezvous the modules chain their parts on) and its data, kept
    /// in the current command context's workspace: the targets as selected (originals), the
    /// model objects they stand for (unwrapped), targets taken out of the operation (eliminated),
    /// whether a step denied the operation, and data the steps hand each other by key. Written
    /// from the modules' delete implementations; the step that determines the targets never came.
    /// </summary>
    public static class DeleteCommandContract
    {
        public static readonly Rendezvous TargetsDetermined = Rendezvous.Get(nameof(TargetsDetermined));
        public static readonly Rendezvous OperationChecked = Rendezvous.Get(nameof(OperationChecked));
        public static readonly Rendezvous DataChecked = Rendezvous.Get(nameof(DataChecked));
        public static readonly Rendezvous OperationPerformed = Rendezvous.Get(nameof(OperationPerformed));

        private const string WorkspaceKey = "DeleteCommandContract.Workspace";

        private sealed class Data
        {
            public object[] OriginalTargets = new object[0];
            public object[] UnwrappedTargets = new object[0];
            public readonly HashSet<object> EliminatedTargets = new HashSet<object>();
            public bool Denied;
            public readonly Dictionary<object, List<object>> DeleteData = new Dictionary<object, List<object>>();
        }

        private static Data Current
            => (Data)CommandContext.Current.Workspace.GetCreate(WorkspaceKey, () => new Data());

        public static IEnumerable<object> GetOriginalTargets() => Current.OriginalTargets;

        /// <summary>The unwrapped targets without the eliminated ones.</summary>
        public static IEnumerable<object> GetUnwrappedTargets()
        {
            var data = Current;
            return data.UnwrappedTargets.Where(x => !data.EliminatedTargets.Contains(x)).ToArray();
        }

        public static void ForceSetUnwrappedTargets(IEnumerable<object> targets) => Current.UnwrappedTargets = targets.ToArray();

        public static void SetEliminatedTargets(IEnumerable<object> targets) => Current.EliminatedTargets.UnionWith(targets);

        public static void DenyOperation() => Current.Denied = true;

        public static bool IsOperationAllowed() => !Current.Denied;

        public static void SetDeleteData<T>(object key, T value)
            => Current.DeleteData.GetCreate(key, () => new List<object>()).Add(value);

        /// <summary>An array's elements are added one by one.</summary>
        public static void SetDeleteData<T>(object key, T[] values)
            => Current.DeleteData.GetCreate(key, () => new List<object>()).AddRange(values.Cast<object>());

        public static IEnumerable<T> GetDeleteData<T>(object key)
            => Current.DeleteData.TryGetValue(key, out var values) ? values.OfType<T>().ToArray() : new T[0];
    }
}
