/*
 * Passes values between the steps of one block-communication command by storing them in the
 * current CommandContext: a target list, a channel item, a controller item and an allow flag. Each
 * public getter and setter goes through SetResult or TryGetResult, which share one dictionary kept
 * in the context's Workspace under WorkspaceKey. Each key can be written once per context, and
 * getters fall back to a default when nothing was written.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using static RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.CommunicationModel.AddressViewSession;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    /// Attribute Requests Commands
    /// </summary>
    public static class CommunicateBlocksCommandContract
    {
        /// <summary>
        /// Targets determined
        /// </summary>
        public static readonly RC.Rendezvous TargetsDetermined = RC.Get(nameof(TargetsDetermined));

        /// <summary>
        /// Operation performed
        /// </summary>
        public static readonly RC.Rendezvous OperationPerformed = RC.Get(nameof(OperationPerformed));
        
        /// <summary>
        /// Every method here uses this one key, so all values of a context sit in the same
        /// dictionary.
        /// </summary>
        private const string WorkspaceKey = "CommunicateBlockCommandContract";

        /// <summary>
        /// Empty sequence that GetTargets returns when SetTargets has not run in the current
        /// context.
        /// </summary>
        private static readonly IEnumerable<PriorityItem> DefaultTargets = new PriorityItem[] { };

        public static IEnumerable<PriorityItem> GetTargets()
        {
            // The literal "ci" matches the key nameof(ci) that SetTargets writes.
            return TryGetResult(CommandContext.Current, "ci", DefaultTargets);
        }

        public static void SetTargets(IEnumerable<PriorityItem> ci)
        {
            SetResult(CommandContext.Current, nameof(ci), ci);
        }

        public static void SetChannel(Item c)
        {
            SetResult(CommandContext.Current, "channel", c);
        }

        public static Item GetChannel()
        {
            return 
                TryGetResult<Item>(CommandContext.Current, "channel", null);
        }

        public static void SetController(Item controller)
        {
            SetResult(CommandContext.Current, nameof(controller), controller);
        }

        public static Item GetController()
        {
            return
                TryGetResult<Item>(CommandContext.Current, "controller", null);
        }

        public static void DenyOperation()
        {
            // Skipping when already denied keeps a second call from reaching SetResult, which
            // would throw NotSupportedException on the existing "allow" key.
            if (IsOperationAllowed())
                SetResult(CommandContext.Current, "allow", false);
        }

        public static bool IsOperationAllowed()
        {
            return 
                TryGetResult(CommandContext.Current, "allow", true);
        }



        /// <summary>
        /// A null result, context or key throws ArgumentNullException, and a key already present
        /// throws NotSupportedException, so calling SetChannel twice in one context fails on the
        /// second call.
        /// </summary>
        private static void SetResult<T>(CommandContext cc, object key, T result)
        {
            if (result == null || cc == null || key == null)
                throw new System.ArgumentNullException();

            var dictionary = GetDictionary(cc);

            if (dictionary.ContainsKey(key))
                throw new System.NotSupportedException();

            dictionary[key] = result;
        }

        /// <summary>
        /// A missing key yields defaultResult; a stored value is cast to T, so the getter must ask
        /// for the type its setter stored.
        /// </summary>
        private static T TryGetResult<T>(CommandContext cc, object key, T defaultResult = default)
        {
            if (cc == null)
                throw new System.ArgumentNullException();

            var dictionary = GetDictionary(cc);

            return
                dictionary.TryGetValue(key, out var result)
                    ? (T) result
                    : defaultResult;
        }

        /// <summary>
        /// The lambda gives GetCreate a new empty dictionary for the WorkspaceKey entry, and the
        /// result is cast to Dictionary&lt;object, object&gt;.
        /// </summary>
        private static Dictionary<object, object> GetDictionary(CommandContext cc)
        {
            return (Dictionary<object, object>)((IDictionary<string, object>)cc
                .Workspace)
                .GetCreate<string, object>(WorkspaceKey, () => new Dictionary<object, object>());
        }

    }
}
