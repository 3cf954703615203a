/*
 * Stores and reads typed results on a CommandContext. The context's workspace holds one entry
 * under WorkspaceKey, and inside it each type argument gets its own dictionary mapping a caller
 * key to a result. Overloads without a context use CommandContext.Current, and overloads without a
 * key use a private default key that outside code cannot pass. SetResult refuses a key already
 * present, SetOrOverwriteResult replaces it, and SetOrMergeResult appends to an array result.
 * Readers must therefore ask for the same type argument the writer used.
 */
using RALROVO.ApplicationModel.Infrastructure;
using static RALROVO.ApplicationModel.Infrastructure.RC;
using RALROVO.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class AddCommandContract
    {
        public readonly static Rendezvous ResultsDetermined = Rendezvous.Get(nameof(ResultsDetermined));
        public readonly static Rendezvous OperationChecked = Rendezvous.Get(nameof(OperationChecked));
        public readonly static Rendezvous OperationPerformed = Rendezvous.Get(nameof(OperationPerformed));
        public const string WorkspaceKey = "AddCommandContract.Added";
        private static readonly object DefaultKey = new object();

        /// <summary>
        /// Throws on a null context, then returns the value stored for key in the dictionary for
        /// exactly T, or defaultResult if there is none. A value written as string is not found by
        /// TryGetResult&lt;object&gt;. Reading creates the empty dictionaries when they are absent.
        /// </summary>
        public static T TryGetResult<T>(CommandContext cc, object key, T defaultResult = default)
        {
            if (cc == null)
            {
                throw new ArgumentNullException();
            }
            return GetDictionary<T>(cc, defaultResult)
                .TryGetValue(key, out var result)
                ? result
                : defaultResult;
        }

        public static T TryGetResult<T>(object key, T defaultResult = default)
            => TryGetResult(CommandContext.Current, key, defaultResult);

        public static T TryGetResult<T>(CommandContext cc, T defaultResult = default)
            => TryGetResult(cc, DefaultKey, defaultResult);

        public static T TryGetResult<T>(T defaultResult = default)
            => TryGetResult(CommandContext.Current, DefaultKey, defaultResult);

        /// <summary>
        /// Returns the live per-type dictionary, not a copy, so writing results while enumerating
        /// it breaks the enumeration.
        /// </summary>
        public static IEnumerable<KeyValuePair<object, T>> TryGetResults<T>(CommandContext cc)
        {
            if (cc == null)
            {
                throw new ArgumentNullException();
            }
            return GetDictionary<T>(cc, default);
        }

        public static IEnumerable<KeyValuePair<object, T>> TryGetResults<T>() 
            => TryGetResults<T>(CommandContext.Current);

        /// <summary>
        /// Null checks cover the context, key and result, but for a non-nullable value type T the
        /// result check can never fire. A second write to the same key and type throws
        /// NotSupportedException.
        /// </summary>
        public static void SetResult<T>(CommandContext cc, object key, T result)
        {
            if (result == null ||
                cc == null ||
                key == null)
            {
                throw new ArgumentNullException();
            }
            var rd = GetDictionary(cc, result);
            if (rd.ContainsKey(key))
            {
                throw new NotSupportedException();
            }
            rd[key] = result;
        }

        public static void SetOrMergeResult<T>(object key, T[] result) => SetOrMergeResult(CommandContext.Current, key, result);
        public static void SetOrMergeResult<T>(object key, T result) => SetOrMergeResult(CommandContext.Current, key, result);

        /// <summary>
        /// Results are kept in the dictionary for T[]. An existing array is replaced by a new one
        /// holding the old items followed by the new ones, so [a, b] merged with [c] gives [a, b,
        /// c].
        /// </summary>
        public static void SetOrMergeResult<T>(CommandContext cc, object key, T[] result)
        {
            if (result == null ||
                cc == null ||
                key == null)
            {
                throw new ArgumentNullException();
            }
            var rd = GetDictionary<T[]>(cc, result);
            if (rd.TryGetValue(key, out var existingResult))
            {
                existingResult = existingResult.Concat(result).ToArray();
            }
            else
            {
                existingResult = result;
            }
            rd[key] = existingResult;
        }

        /// <summary>
        /// The single item is wrapped in a one-element array, so it must be read back with T[] as
        /// the type argument.
        /// </summary>
        public static void SetOrMergeResult<T>(CommandContext cc, object key, T result)
            => SetOrMergeResult(cc, key, new[] { result });

        public static void SetResult<T>(object key, T result) => SetResult(CommandContext.Current, key, result);
        public static void SetOrOverwriteResult<T>(CommandContext cc, object key, T result)
        {
            if (result == null ||
                cc == null ||
                key == null)
            {
                throw new ArgumentNullException();
            }
            var rd = GetDictionary<T>(cc, result);
            rd[key] = result;
        }

        public static void SetOrOverwriteResult<T>(object key, T result)
            => SetOrOverwriteResult(CommandContext.Current, key, result);

        public static void SetResult<T>(CommandContext cc, T result) => SetResult(cc, DefaultKey, result);

        public static void SetResult<T>(T result) => SetResult(CommandContext.Current, DefaultKey, result);

        /// <summary>
        /// The one workspace entry holds a dictionary for each type T, so dictionaries for
        /// different types do not collide in the same context.
        /// </summary>
        private static Dictionary<object, T> GetDictionary<T>(CommandContext cc, T result)
            => (Dictionary<object, T>)((Dictionary<Type, object>)cc.Workspace.GetCreate(WorkspaceKey, () => new Dictionary<Type, object>()))
                .GetCreate(typeof(T), () => new Dictionary<object, T>());
    }
}
