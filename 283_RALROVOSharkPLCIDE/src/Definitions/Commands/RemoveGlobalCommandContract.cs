using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using static RALROVO.ApplicationModel.Infrastructure.RC;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    ///     Defines the contract of the remove global command.
    /// </summary>
    public static class RemoveGlobalCommandContract
    {
        /// <summary>
        ///  The rendezvous for determining the targets of the refactoring operation. 
        /// </summary>
        public static readonly Rendezvous TargetsDetermined = RC.Get("TargetsDetermined");

        /// <summary>
        ///   The rendezvous for operation model checks. 
        /// </summary>
        public static readonly Rendezvous OperationChecked = RC.Get("OperationChecked");

        /// <summary>
        /// The rendezvous for data (search) checks.
        /// </summary>
        public static readonly Rendezvous DataChecked = RC.Get("DataChecked");

        /// <summary>
        /// The rendezvous for the operation.
        /// </summary>
        public static readonly Rendezvous OperationPerformed = RC.Get("OperationPerformed");

        /// <summary>
        /// This uses its own workspace key, separate from RefactorCommandContract, so the two
        /// contracts never share or collide on stored results within a context.
        /// </summary>
        private const string WorkspaceKey = "RemoveGlobalCommandContract.Targets";
        private static readonly object DefaultKey = new object();
        private static readonly IEnumerable<DeferredReference> DefaultTargets = new DeferredReference[0];

        /// <summary>
        ///   Signals that the operation is denied. 
        /// </summary>
        public static void DenyOperation()
        {
            // SetResult rejects a key that is already set, so this guard makes a repeated denial a
            // no-op and not a NotSupportedException.
            if (RemoveGlobalCommandContract.IsOperationAllowed())
            {
                RemoveGlobalCommandContract.SetResult(CommandContext.Current, "allow", false);
            }
        }

        /// <summary>
        ///   Determines whether the operation is allowed. 
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is operation allowed; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsOperationAllowed()
        {
            // The operation is allowed until some handler records a denial. The absence of the key
            // means true.
            return RemoveGlobalCommandContract.TryGetResult(CommandContext.Current, "allow", true);
        }

        /// <summary>
        ///   Search results of the current command. 
        /// </summary>
        /// <value>
        /// The list of search results, created on first access. 
        /// </value>
        public static List<GlobalSearchResult> SearchResults
        {
            get
            {
                // The stored list is returned by reference, so callers add results directly to it
                // and every handler sees the same list for the current command.
                var variable = RemoveGlobalCommandContract.TryGetResult(CommandContext.Current, "searchResults", default(List<GlobalSearchResult>));
                if (variable == null)
                {
                    variable = new List<GlobalSearchResult>();
                    // Because SetResult is write-once, the list is created only on the first read.
                    // Later reads find it and never reach this line.
                    RemoveGlobalCommandContract.SetResult(CommandContext.Current, "searchResults", variable);
                }
                return variable;
            }
        }

        /// <summary>
        ///   Gets the targets for refactor.
        /// </summary>
        /// <returns>
        ///   Subject to refactoring.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        public static IEnumerable<DeferredReference> GetTargets()
        {
            var cmp = DeferredReferenceComparer.Instance;
            // Targets come from the single SetTargets call. If none was made, this is an empty
            // array.
            var result = RemoveGlobalCommandContract.TryGetResult(CommandContext.Current, "ci", DefaultTargets);
            var eliminated = GetEliminatedTargets();

            // The comparer decides which targets count as eliminated, and Except also removes
            // duplicate targets. For example, {A, A, B} with {B} eliminated gives {A}.
            return result.Except(eliminated, cmp).ToArray();
        }

        /// <summary>
        ///   Gets the targets eliminated from refactor.
        /// </summary>
        /// <returns>
        ///   Signaling which should be removed from consideration.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        public static IEnumerable<DeferredReference> GetEliminatedTargets()
        {
            // Merged values are stored as an object sequence, which the cast restores to
            // DeferredReference. Distinct uses default equality, not the comparer.
            return RemoveGlobalCommandContract.TryGetResult<IEnumerable<object>>(CommandContext.Current, "eliminated_targets", DefaultTargets).Cast<DeferredReference>().Distinct().ToArray();
        }

        /// <summary>
        /// Sets the targets of the refactoring operation.
        /// </summary>
        /// <param name="ci">The targets.</param>
        public static void SetTargets(IEnumerable<DeferredReference> ci)
        {
            // This may be called only once per command. A repeat call throws
            // NotSupportedException, and null throws ArgumentNullException.
            RemoveGlobalCommandContract.SetResult(CommandContext.Current, "ci", ci);
        }

        /// <summary>
        ///   Adds targets to be eliminated from the refactoring operation.
        ///   Targets added by earlier calls are retained.
        /// </summary>
        /// <param name="ci">The targets.</param>
        public static void SetEliminatedTargets(IEnumerable<DeferredReference> ci)
        {
            // The ToArray snapshot means later changes to the caller's sequence are ignored. A
            // null argument fails in ToArray before the null check.
            SetOrMergeResult(CommandContext.Current, "eliminated_targets", ci.ToArray());
        }

        /// <summary>
        /// Sets the or merge result. For a given <see cref="CommandContext"/>
        /// and key, this call will append the list of objects with the results
        /// specified.
        /// </summary>
        /// <param name="cc">The <see cref="CommandContext"/> is the dictionary;
        /// the key is the results container, and the result is the actual data. </param>
        /// <param name="key">The key.</param>
        /// <param name="result">The results.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        private static void SetOrMergeResult(CommandContext cc, object key, object[] result)
        {
            if (result == null || cc == null || key == null) throw new System.ArgumentNullException();
            var dict = GetDictionary(cc);
            object previous = null;

            if (dict.TryGetValue(key, out previous))
            {
                // Each call wraps the previous sequence in another lazy Concat. Calls with {A},
                // then {B}, then {C} read back as {A, B, C}.
                previous = ((IEnumerable<object>) previous).Concat(result);
            }
            else previous = result;

            dict[key] = previous;
        }

        /// <summary>
        ///   Sets the result. For a given <see cref="CommandContext" />
        ///   and key, this call will store the new <typeparamref name="T" /> at the key
        ///   in the <see cref="CommandContext" />. A key that is already set cannot be set again.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cc">The <see cref="CommandContext" /> is the dictionary;
        /// the key is the results container, and the result is the actual data. </param>
        /// <param name="key">The key.</param>
        /// <param name="result">The result.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.NotSupportedException"></exception>
        private static void SetResult<T>(CommandContext cc, object key, T result)
        {
            if (result == null || cc == null || key == null) throw new System.ArgumentNullException();
            var dict = GetDictionary(cc);
            // Keys are write-once, so handlers cannot overwrite each other's recorded decisions.
            if (dict.ContainsKey(key)) throw new System.NotSupportedException();
            dict[key] = result;
        }

        /// <summary>
        ///   Gets the result. For a given <see cref="CommandContext" />
        ///   and key, this call will attempt to retrieve the result.
        ///   If not found, then the default value will be returned.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cc">The <see cref="CommandContext" /> is the dictionary;
        /// the key is the results container, and the result is the actual data. </param>
        /// <param name="key">The key.</param>
        /// <param name="defaultResult">The default result.</param>
        /// <returns>T.</returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        private static T TryGetResult<T>(CommandContext cc, object key, T defaultResult = default(T))
        {
            if (cc == null) throw new System.ArgumentNullException();
            object result;
            var dict = GetDictionary(cc);

            // A mismatched stored type makes the cast throw, so each key must be read with the
            // type it was written with.
            return dict.TryGetValue(key, out result) ? (T)result : defaultResult;
        }

        /// <summary>
        ///   Gets the dictionary containing the results. 
        /// </summary>
        /// <param name="cc">The <see cref="CommandContext" />.</param>
        /// <returns>A dictionary.</returns>
        private static Dictionary<object, object> GetDictionary(CommandContext cc)
        {
            // The workspace creates the dictionary lazily on first access for each command
            // context.
            return (Dictionary<object, object>)cc.Workspace.GetCreate(WorkspaceKey, () => new Dictionary<object, object>());
        }
    }
}
