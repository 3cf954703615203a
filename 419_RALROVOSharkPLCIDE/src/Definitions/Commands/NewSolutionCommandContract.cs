/*
 * Passes data between the stages of creating a new solution through a dictionary kept in the
 * current command context's workspace. Stages store values with SetResult under the KEY_ constants
 * or a private default key, and read them back with GetResult or GetContinuation. Each key can be
 * written only once per context, and the rendezvous fields name each stage and its finishing
 * point.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;

using RALROVO.Core.Extensions; // for Dictionary (GetCreate)

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class NewSolutionCommandContract
    {
        private const string WorkspaceKey = "NewSolutionCommandContract.Deploy";

        /// <summary>
        /// Keys for values exchanged through SetResult and GetResult; the writer and the reader
        /// must use the same constant.
        /// </summary>
        public const string KEY_SolutionName = "SolutionName";
        public const string KEY_SolutionPath = "SolutionPath";
        public const string KEY_SolutionCreationInfo = "SolutionCreationInfo";
        public const string KEY_SolutionDocument = "SolutionDocument";

        #region Auxiliaries

        private static Dictionary<object, object> GetDictionary(CommandContext commandContext)
        {
            return (Dictionary<object, object>)commandContext.Workspace.GetCreate(
                WorkspaceKey, () => new Dictionary<object, object>());
        }

        private static void SetResult<T>(CommandContext commandContext, object key, T result)
        {
            // Null results, a null context or key, and an already present key all throw, so each
            // key holds one non-null value per context.
            if (result == null || commandContext == null || key == null)
                throw new System.ArgumentNullException();

            var dictionary = GetDictionary(commandContext);
            if (dictionary.ContainsKey(key))
                throw new NotSupportedException();
            dictionary[key] = result;
        }

        private static T TryGetResult<T>(CommandContext commandContext, object key, T defaultResult = default)
        {
            if (commandContext == null)
                throw new System.ArgumentNullException();
            var dictionary = GetDictionary(commandContext);
            // A missing key yields defaultResult; an entry of another type fails the cast with
            // InvalidCastException.
            if (dictionary.ContainsKey(key))
                return (T)dictionary[key];
            else
                return defaultResult;
        }

        #endregion Auxiliaries

        public static void SetResult<T>(object key, T result) => SetResult(CommandContext.Current, key, result);
        public static T GetResult<T>(object key, T defaultResult = default) => TryGetResult(CommandContext.Current, key, defaultResult);

        /// <summary>
        /// Private key shared by the single-argument SetResult and the continuation methods, so
        /// they use one slot.
        /// </summary>
        static readonly object DefaultKey = new object();
        public static void SetResult<T>(T result) => SetResult(CommandContext.Current, DefaultKey, result);

        /// <summary>
        /// Stores the continuation under DefaultKey; a second call in the same context, or an
        /// earlier single-argument SetResult, throws NotSupportedException.
        /// </summary>
        public static void SetContinuation(ActivityContextBase activityContext)
        {
            SetResult(activityContext);
        }

        /// <summary>
        /// Returns null when no continuation was stored; a non-ActivityContextBase value under
        /// DefaultKey makes the cast throw.
        /// </summary>
        public static ActivityContextBase GetContinuation()
        {
            return TryGetResult<ActivityContextBase>(CommandContext.Current, DefaultKey);
        }

        #region CommandContracts

        public static readonly RC.Rendezvous NewSolutionDialog = RC.Get(nameof(NewSolutionDialog));
        public static readonly RC.Rendezvous NewSolutionDialogFinished = RC.Get(nameof(NewSolutionDialogFinished));
        public static readonly RC.Rendezvous CreateSolution = RC.Get(nameof(CreateSolution));
        public static readonly RC.Rendezvous CreateSolutionFinished = RC.Get(nameof(CreateSolutionFinished));
        public static readonly RC.Rendezvous CleanUp = RC.Get(nameof(CleanUp));
        public static readonly RC.Rendezvous CleanUpFinished = RC.Get(nameof(CleanUpFinished));
        public static readonly RC.Rendezvous Save = RC.Get(nameof(Save));
        public static readonly RC.Rendezvous SaveFinished = RC.Get(nameof(SaveFinished));

        #endregion CommandContracts
    }
}
