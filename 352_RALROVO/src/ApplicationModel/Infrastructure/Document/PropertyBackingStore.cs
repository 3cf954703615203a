/*
 * A process-wide stack of PropertyDictionary layers: the first is the base and the last is the
 * writable one. A change in any listed dictionary is forwarded through ItemChanged, and the key's
 * property is refreshed on its target. While a transaction is open, changes are held back instead.
 * When the stack changes, the handler traces the new order and refreshes every key found in the
 * current or previous layers. ReplaceChain keeps the prefix shared with the new chain and passes
 * only the differing tail on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Collections;
using static RALROVO.Core.Extensions.Collections;
using RALROVO.Core.Logging;
using System.Runtime.CompilerServices;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public partial class PropertyBackingStore
        : INotifyDictionaryChanged<PropertyKey, object>
    {
        #region Traits

        /// <summary>
        /// Lazy with its default thread-safe mode builds a single instance on first access to
        /// Current.
        /// </summary>
        private static Lazy<PropertyBackingStore>
            m_Current = new Lazy<PropertyBackingStore>();

        #endregion
        #region Properties

        public event EventHandler<NotifyDictionaryChangedEventArgs<PropertyKey, object>>
            ItemChanged;

        public event Action
            DictionariesChanged;

        public static PropertyBackingStore Current
            => m_Current.Value;

        public IEnumerable<PropertyDictionary> Dictionaries
            => m_Dictionaries;

        /// <summary>
        /// Count is read on each access. For an empty stack, Take(-1) yields nothing.
        /// </summary>
        public IEnumerable<PropertyDictionary> AllButWritable
            => m_Dictionaries.Take(m_Dictionaries.Count - 1);

        /// <summary>
        /// First and Last throw InvalidOperationException while the stack is empty.
        /// </summary>
        public PropertyDictionary BaseDictionary
            => Dictionaries.First();

        public PropertyDictionary WritableDictionary
            => Dictionaries.Last();

        #endregion
        #region Fields

        private readonly IList<PropertyDictionary>
            m_Dictionaries;

        /// <summary>
        /// Used to preserve previous index-drops for the purpose of DictionaryChanged event
        /// </summary>
        private readonly IList<PropertyDictionary>
            m_PrevDictionaries;

        #endregion
        #region Constructors

        public PropertyBackingStore()
        {
            m_PrevDictionaries
                = new List<PropertyDictionary>();

            // The two lambdas subscribe OnItemChanged and unsubscribe it, so only dictionaries in
            // the list feed ItemChanged.
            m_Dictionaries
                = new List<PropertyDictionary>()
                    .AddActions(
                        x => x.ItemChanged += OnItemChanged,
                        x => x.ItemChanged -= OnItemChanged);

            DictionariesChanged
                += () =>
                {
                    TraceManager.Get(typeof(PropertyBackingStore), new[] { "debug", "command", "handler" })
                        .TraceInformation("DICTIONARY STACK:\n{0}",
                            String.Join(", ",
                                Dictionaries.Select(x => x.Id)));

                    // The union includes dropped layers, so their keys also refresh. Grouping by
                    // key refreshes a key once even when several layers hold it.
                    foreach (var key in Dictionaries
                        .Union(m_PrevDictionaries)
                        .SelectMany(dict => dict,
                            (dict, entry) => new { dict, entry })
                        .GroupBy(a => a.entry.Key, a => a.entry))
                    {
                        var target = key.Key.Target;

                        if (target != null)
                            key.Key.Property.Refresh(target);
                    }
                };
        }

        #endregion
        #region Functions

        public void ReplaceChain(IEnumerable<PropertyDictionary> chain)
        {
            // Counts the leading layers that are reference-equal in both sequences. For example,
            // with current [A,B,C] and chain [A,B,D,E], the offset is 2 and [D,E] is passed on.
            // Zip stops at the shorter sequence.
            var offset = chain.Zip(m_Dictionaries,
                (x, y) => new
                {
                    x, y
                })
                .TakeWhile(x => x.x == x.y)
                .Select(x => x.x)
                .Count();

            _ReplaceChain(offset, chain.Skip(offset));
        }

        private void OnItemChanged(object sender, NotifyDictionaryChangedEventArgs<PropertyKey, object> args)
        {
            // Held back while a transaction is open (see CreateTransaction)
            if (IsInTransaction)
            {
                m_HeldChanges.Add(args);
                return;
            }

            if (this.ItemChanged != null)
                this.ItemChanged(this, args);

            var target = args.Key.Target;

            // Keys without a live target raise only the event and are not refreshed.
            if (target != null)
                args.Key.Property.Refresh(target);
        }

        #endregion
    }
}
