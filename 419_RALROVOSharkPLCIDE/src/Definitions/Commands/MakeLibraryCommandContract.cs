/*
 * Keeps per-command results in a dictionary stored in the current command context's workspace, and
 * uses it to let any participant deny a make-library operation. DenyOperation records a "denied"
 * entry and IsOperationAllowed reports whether that entry is absent. The three rendezvous fields
 * name the operation's check, data-preparation and perform stages.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using System.Windows.Controls;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class MakeLibraryCommandContract
    {
        public const string WorkspaceKey = nameof(MakeLibraryCommandContract);

        /// <summary>
        /// Deny operation end abort processing.
        /// </summary>
        public static void DenyOperation() => GetCreateResult("denied", () => true);

        /// <summary>
        /// Returns whether the operation has not been denied.
        /// </summary>
        public static bool IsOperationAllowed() => !GetDictionary(CommandContext.Current).TryGetValue("denied", out var denied);

        public static readonly RC.Rendezvous OperationChecked = RC.Get(nameof(OperationChecked));
        public static readonly RC.Rendezvous DataPrepared = RC.Get(nameof(DataPrepared));
        public static readonly RC.Rendezvous OperationPerformed = RC.Get(nameof(OperationPerformed));

        #region Executed Results

        static T GetCreateResult<T>(object key, Func<T> factory) => GetCreateResult(CommandContext.Current, key, factory);
        static void SetResult<T>(object key, T result) => SetResult(CommandContext.Current, key, result);

        static void SetResult<T>(CommandContext cc, object key, T result)
        {
            if (cc == null || key == null)
                throw new ArgumentNullException();
            var dictionary = GetDictionary(cc);
            // Keys are write-once: storing the same key twice in one context throws
            // NotSupportedException instead of overwriting.
            if (dictionary.ContainsKey(key))
                throw new NotSupportedException();
            dictionary[key] = result;
        }

        static T GetCreateResult<T>(CommandContext cc, object key, Func<T> factory)
        {
            if (cc == null)
                throw new ArgumentNullException();
            // An existing entry is returned as is, so calling DenyOperation again reuses the
            // stored value and never reaches the duplicate-key throw.
            if (GetDictionary(cc).TryGetValue(key, out var result))
                return (T)result;
            var _result = factory();
            SetResult(key, _result);
            return _result;
        }

        #endregion Executed Results

        /// <summary>
        /// The dictionary is created on first access and then shared by every caller working with
        /// the same context's workspace.
        /// </summary>
        static Dictionary<object, object> GetDictionary(CommandContext cc)
        {
            return (Dictionary<object, object>)cc.Workspace.GetCreate(WorkspaceKey, () => new Dictionary<object, object>());
        }
    }
}
