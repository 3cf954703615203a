using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RALROVO.Core.UndoRedo
{
    /// <summary>
    /// One step of the undo queue. Id grows with each item created, so UndoManager.Undo(id) can undo
    /// back to an item; Key (when set) lets a processor merge the item with an earlier one.
    /// </summary>
    public abstract class UndoItem
    {
        private static long s_LastId;

        protected UndoItem() : this(null) { }

        protected UndoItem(object key)
        {
            Key = key;
            Id = Interlocked.Increment(ref s_LastId);
        }

        public object Key { get; private set; }

        public long Id { get; private set; }

        public void DoUndo() { DoUndoCore(); }

        public void DoRedo() { DoRedoCore(); }

        protected abstract void DoUndoCore();

        protected abstract void DoRedoCore();
    }

    /// <summary>Items of one transaction, undone in reverse order and redone in order.</summary>
    public class CompoundUndoItem : UndoItem
    {
        private readonly List<UndoItem> m_Items;

        public CompoundUndoItem(IEnumerable<UndoItem> items)
        {
            m_Items = items.ToList();
        }

        public IEnumerable<UndoItem> Items { get { return m_Items; } }

        protected override void DoUndoCore()
        {
            for (int i = m_Items.Count - 1; i >= 0; i--)
                m_Items[i].DoUndo();
        }

        protected override void DoRedoCore()
        {
            foreach (var item in m_Items)
                item.DoRedo();
        }
    }

    /// <summary>An undo step given as two actions.</summary>
    public class DelegatedUndoItem : UndoItem
    {
        private readonly Action m_Undo;
        private readonly Action m_Redo;

        public DelegatedUndoItem(Action undo, Action redo) : this(null, undo, redo) { }

        public DelegatedUndoItem(object key, Action undo, Action redo) : base(key)
        {
            m_Undo = undo;
            m_Redo = redo;
        }

        protected override void DoUndoCore() { if (m_Undo != null) m_Undo(); }

        protected override void DoRedoCore() { if (m_Redo != null) m_Redo(); }
    }

    /// <summary>
    /// Written from its callers (332's device import, 424's table import): an undo step that changes nothing,
    /// marking where a document's history took a transaction.
    /// </summary>
    public class EmptyUndoItem : UndoItem
    {
        protected override void DoUndoCore() { }

        protected override void DoRedoCore() { }
    }
}
