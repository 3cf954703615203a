using System;
using System.Collections.Generic;
using RALROVO.Core.Collections;
using RALROVO.Core.Utility;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    // The store's transactions, written from their callers (419's configuration commands,
    // the hardware modules' detection commands): "the backing store chain is swapped inside a
    // transaction, together with the flags, so they change as one unit"; "property hints are batched
    // in transactions, so all ... are committed together when the block ends".
    public partial class PropertyBackingStore
    {
        private int m_TransactionDepth;
        private bool m_DictionariesChangedHeld;
        private readonly List<NotifyDictionaryChangedEventArgs<PropertyKey, object>> m_HeldChanges =
            new List<NotifyDictionaryChangedEventArgs<PropertyKey, object>>();

        /// <summary>
        /// Holds the store's notifications back (its ItemChanged with the targets' refresh, and
        /// DictionariesChanged) until the returned transaction is disposed; they are told then, in
        /// order. Nested transactions tell them when the outermost one ends.
        /// </summary>
        public IDisposable CreateTransaction()
        {
            m_TransactionDepth++;
            return new ActionDisposable(EndTransaction);
        }

        private bool IsInTransaction
            => m_TransactionDepth > 0;

        private void EndTransaction()
        {
            if (--m_TransactionDepth > 0)
                return;

            if (m_DictionariesChangedHeld)
            {
                m_DictionariesChangedHeld = false;
                DictionariesChanged?.Invoke();
                m_PrevDictionaries.Clear();
            }

            var held = m_HeldChanges.ToArray();
            m_HeldChanges.Clear();
            foreach (var args in held)
                OnItemChanged(this, args);
        }
    }
}
