using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using static RALROVO.ApplicationModel.Infrastructure.RC;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    ///     Defines the contract of the refactor command.
    /// </summary>
    public static class RefactorCommandContract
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
        /// The rendezvous for the operation.
        /// </summary>
        public static readonly Rendezvous OperationPerformed = RC.Get("OperationPerformed");

        /// <summary>
        /// All state for one command lives in a dictionary stored in the command context workspace
        /// under this key, so every handler in the same pipeline run sees the same entries.
        /// </summary>
        private const string WorkspaceKey = "RefactorCommandContract.Targets";
        private static readonly object DefaultKey = new object();
        private static readonly IEnumerable<DeferredReference> DefaultTargets = new DeferredReference[0];

        /// <summary>
        ///   Signals that the operation is denied. 
        /// </summary>
        public static void DenyOperation()
        {
            // SetResult refuses a key that is already present, so this check keeps a second denial
            // from throwing NotSupportedException; once denied, the operation stays denied.
            if (RefactorCommandContract.IsOperationAllowed())
            {
                RefactorCommandContract.SetResult(CommandContext.Current, "allow", false);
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
            // When no handler has denied the operation, the key is absent and the default true is
            // returned, so the operation is allowed by default.
            return RefactorCommandContract.TryGetResult(CommandContext.Current, "allow", true);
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
            // The targets are compared with DeferredReferenceComparer rather than default
            // equality, so an eliminated reference removes a target that the comparer treats as
            // the same item.
            var cmp = DeferredReferenceComparer.Instance;
            var result = RefactorCommandContract.TryGetResult(CommandContext.Current, "ci", DefaultTargets);
            var eliminated = GetEliminatedTargets();

            // Except also drops duplicates from the result. For example, targets {A, B, B, C} with
            // B eliminated give {A, C}. ToArray fixes the result at the time of the call, so later
            // eliminations do not change an array already returned.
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
            // Merged eliminations are stored as IEnumerable<object> because Concat produces
            // objects, so the cast back to DeferredReference is needed. Distinct here uses default
            // equality, not the comparer used in GetTargets.
            return RefactorCommandContract.TryGetResult<IEnumerable<object>>(CommandContext.Current, "eliminated_targets", DefaultTargets).Cast<DeferredReference>().Distinct().ToArray();
        }

        /// <summary>
        /// Sets the targets of the refactoring operation.
        /// </summary>
        /// <param name="ci">The targets.</param>
        public static void SetTargets(IEnumerable<DeferredReference> ci)
        {
            // The targets can be set only once per command. A second call throws
            // NotSupportedException, and a null argument throws ArgumentNullException.
            RefactorCommandContract.SetResult(CommandContext.Current, "ci", ci);
        }

        /// <summary>
        ///   Adds targets to be eliminated from the refactoring operation.
        ///   Targets added by earlier calls are retained.
        /// </summary>
        /// <param name="ci">The targets.</param>
        public static void SetEliminatedTargets(IEnumerable<DeferredReference> ci)
        {
            // The argument is copied with ToArray at the time of the call, so later changes to the
            // caller's sequence are not seen. A null argument throws in ToArray before the null
            // check runs.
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
            // Unlike SetResult, this method never rejects an existing key. Instead, each call
            // appends to what is already stored.
            if (result == null || cc == null || key == null) throw new System.ArgumentNullException();
            var dict = RefactorCommandContract.GetDictionary(cc);
            object previous = null;

            if (dict.TryGetValue(key, out previous))
            {
                // Concat is lazy, so repeated calls build a chain of nested sequences. Each read
                // walks the whole chain. Two calls with {A} and then {B} give {A, B}.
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
            // Each key is write-once, so one handler cannot silently overwrite a value that
            // another handler has already recorded.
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

            // The cast throws InvalidCastException if the stored value is not of type T, so each
            // key must always be read with the same type it was written with.
            return dict.TryGetValue(key, out result) ? (T)result : defaultResult;
        }

        /// <summary>
        ///   Gets the dictionary containing the results. 
        /// </summary>
        /// <param name="cc">The <see cref="CommandContext" />.</param>
        /// <returns>A dictionary.</returns>
        private static Dictionary<object, object> GetDictionary(CommandContext cc)
        {
            // The dictionary is created on first use, so reads on a fresh context return their
            // default values and do not fail.
            return (Dictionary<object, object>)cc.Workspace.GetCreate(WorkspaceKey, () => new Dictionary<object, object>());
        }
    }
}
