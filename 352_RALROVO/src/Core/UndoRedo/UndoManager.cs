using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;

namespace RALROVO.Core.UndoRedo
{
  /// <summary>
  /// Keeps a linear queue of undo items with a cursor; items after the cursor are redoable, and a
  /// new add discards them first.
  /// </summary>
  public class UndoManager
  {
    public event Action UndoFinished;

    public event Action RedoFinished;

    /// <summary>
    /// Indicated including the logging of Undo/Redo related issues.
    /// </summary>
    public static readonly TraceSource UndoTrace = new TraceSource("RALROVO.Utilities.UndoRedo.Trace");

    /// <summary>
    /// Event type considered as an event in UndoTrace (TraceSource).
    /// </summary>
    public const int UndoTraceEventType = 0;

    /// <summary>
    /// Max count of undo items in the queue. If final count exceeds this limit, old items must be removed.
    /// </summary>
    public const int UndoQueueSize = 100000;

    /// <summary>
    /// A reentrant flag: only the outermost Begin runs the enter callback and only the matching
    /// outermost Dispose runs the exit callback.
    /// </summary>
    public class CodeContext
    {
      public bool IsActive { get; private set; }

      private bool m_IsActive;

      public static implicit operator bool(CodeContext segment)
      {
        return segment.m_IsActive;
      }

      public State Begin()
      {
        return new State(this);
      }

      /// <summary>
      /// Restores the previous flag value on Dispose, so nested scopes must be disposed in reverse
      /// order of Begin.
      /// </summary>
      public struct State : IDisposable
      {
        private CodeContext m_Segment;
        private bool m_OldState;

        public void Dispose()
        {
          m_Segment.m_IsActive = m_OldState;
          if (!m_OldState && m_Segment.m_OnExit != null)
            m_Segment.m_OnExit();
        }

        internal State(CodeContext segment)
        {
          m_Segment = segment;
          m_OldState = segment.m_IsActive;
          segment.m_IsActive = true;
          if (!m_OldState && m_Segment.m_OnEnter != null)
            m_Segment.m_OnEnter();
        }
      }

      private Action m_OnEnter;
      private Action m_OnExit;

      public CodeContext()
      {
      }

      public CodeContext(Action onEnter, Action onExit)
      {
        m_OnEnter = onEnter;
        m_OnExit = onExit;
      }
    }

    /// <summary>
    /// Ties one undo item from each of several managers so that undoing or redoing any of them
    /// performs all of them.
    /// </summary>
    public sealed class Linkage
    {
      internal CodeContext LockedSection;
      internal CodeContext IsPerforming;

      internal void Remove(UndoManager man)
      {
        int idx = m_LinkedItems.FindIndex(p => p.Item1 == man);
        if (idx >= 0)
          m_LinkedItems.RemoveAt(idx);
      }

      private List<Tuple<UndoManager, UndoItem>> m_LinkedItems = new List<Tuple<UndoManager, UndoItem>>();

      private Tuple<UndoManager, UndoItem>[] m_PerformingItems;

      public IEnumerable<Tuple<UndoManager, UndoItem>> LinkedItems
      {
        get { return m_LinkedItems.AsEnumerable(); }
      }

      public sealed class Builder : IDisposable
      {
        public Linkage Result { get; private set; }


        private List<UndoManager> m_PendingItems = new List<UndoManager>();
        private Linkage m_PendingLinkage = new Linkage();

        internal Builder() { }

        public void AddManager(UndoManager um)
        {
          // A manager can belong to only one pending builder at a time; adding it twice to the
          // same builder is ignored.
          if (um.m_PendingLinkage != null && um.m_PendingLinkage != m_PendingLinkage)
            throw new ArgumentException("Manager has already been added to some pending linkage. Starting another one before ending the pending one is not supported");

          if (um.m_PendingLinkage == null)
          {
            m_PendingItems.Add(um);
            um.m_PendingLinkage = m_PendingLinkage;
          }
        }

        /// <summary>
        /// Runs once; a builder with zero or one manager produces no linkage and just releases its
        /// managers.
        /// </summary>
        public void Dispose()
        {
          if (Result != null)
            return;
          else if (m_PendingItems.Count <= 1)
          {
            // Delisting managers
            // The linkage with a count of items <= 1 will simply be ignored. No hard linkage in performing
            // necessary for only one UndoItem
            foreach (var um in m_PendingItems)
              um.m_PendingLinkage = null;
          }
          else
          {
            // Detects, if in the same context some stacks exceed their states
            foreach (var um in m_PendingItems)
              if (um.m_TransactionStack.Count != 0)
                return;

            Result = m_PendingLinkage;
            foreach (var um in m_PendingItems)
            {
              // Each manager must already hold the item to link, so items are added before the
              // builder is disposed.
              if (um.CurrentItem == null)
                ThrowNoPendingUndoItemForTransaction();

              um.m_PendingLinkage = null;
              um.m_LinkageMap.Add(um.CurrentItem, m_PendingLinkage);
              m_PendingLinkage.m_LinkedItems.Add(Tuple.Create(um, um.CurrentItem));
            }
          }
        }

        private void ThrowNoPendingUndoItemForTransaction()
        {
          throw new InvalidOperationException("No pending UndoItem in manager");
        }
      }

      public static Builder NewBuilder
      {
        get { return new Builder(); }
      }

      private Linkage()
      {
        // Locks every linked manager in list order and releases them in the same order; it relies
        // on m_PerformingItems being set by IsPerforming first.
        LockedSection = new CodeContext(
          () =>
          {
            foreach (var man in m_PerformingItems)
              Monitor.Enter(man.Item1.m_Lock);
          },
          () =>
          {
            foreach (var man in m_PerformingItems)
              Monitor.Exit(man.Item1.m_Lock);
          });

        // Marking each manager as performing stops its Undo and Redo from calling back into this
        // linkage and recursing.
        IsPerforming = new CodeContext(
          () =>
          {
            m_PerformingItems = m_LinkedItems.ToArray();
            foreach (var man in m_PerformingItems)
              man.Item1.m_PerformingLinkage = this;
          },
          () =>
          {
            foreach (var man in m_PerformingItems)
              man.Item1.m_PerformingLinkage = null;
            m_PerformingItems = null;
          });
      }

      internal bool CanUndo()
      {
        // IsPerforming must be entered first so that m_PerformingItems is filled and each manager
        // checks only its own queue.
        using (var unused = IsPerforming.Begin())
        {
          bool r = true;
          foreach (var man in m_PerformingItems)
            r &= man.Item1.CanUndo();

          return r;
        }
      }

      internal void Undo()
      {
        // Each manager undoes back to and including its linked item, so any later items in that
        // manager are undone too.
        using (var isPerf = IsPerforming.Begin())
        using (var locked = LockedSection.Begin())
          foreach (var man in m_PerformingItems)
            // Just the version is needed, but all items linkage will ensure that the reverence is not broken
            man.Item1.Undo(man.Item2.Id);
      }

      internal bool CanRedo()
      {
        using (var unused = IsPerforming.Begin())
        {
          bool r = true;
          foreach (var man in m_PerformingItems)
            r &= man.Item1.CanRedo();

          return r;
        }
      }

      internal void Redo()
      {
        using (var isPerf = IsPerforming.Begin())
        using (var locked = LockedSection.Begin())
          foreach (var man in m_PerformingItems)
            man.Item1.Redo(man.Item2.Id);
      }
    }

    /// <summary>
    /// Null when there is no current item or the current item is not linked.
    /// </summary>
    public Linkage CurrentLinkage 
    {
      get
      {
        Linkage r;
        var u = CurrentItem;
        if (u == null)
          return null;
        m_LinkageMap.TryGetValue(u, out r);
        return r;
      }
    }

    public Linkage NextLinkage
    {
      get
      {
        Linkage r;
        var u = NextItem;
        if (u == null)
          return null;
        m_LinkageMap.TryGetValue(u, out r);
        return r;
      }
    }


    private Linkage m_PendingLinkage;
    private Linkage m_PerformingLinkage;

    private readonly object m_Lock = new object();
    private readonly List<Func<UndoItem, UndoItem, UndoItem>> m_ItemProcessors =
      new List<Func<UndoItem, UndoItem, UndoItem>>();
    private readonly List<UndoItem> m_UndoQueue = new List<UndoItem>();
    private readonly List<int> m_TransactionStack = new List<int>();
    private readonly Dictionary<object, UndoItemMapItem> m_Key2UndoItemMap = new Dictionary<object, UndoItemMapItem>();
    private readonly Dictionary<UndoItem, Linkage> m_LinkageMap = new Dictionary<UndoItem, Linkage>();
    /// <summary>
    /// -1 means nothing can be undone; otherwise it is the index of the last applied item.
    /// </summary>
    private int m_CurrentItemIndex = -1;

    /// <summary>
    /// Indicates, whether an undo or redo operation is currently being performed.
    /// </summary>
    public bool PerformingUndoRedo { get; private set; }

    /// <summary>
    /// Indicates, if it is allowed to change the queue. This property is true, until the process of undo or redo
    /// caused by whether Undo() or Redo() calls. In time of this process it shall have a false value.
    /// </summary>
    protected bool AllowChangeUndoQueue { get; set; }

    /// <summary>
    /// Indicates the latest item from the queue, undo of which is not performed yet.
    /// </summary>
    public UndoItem CurrentItem 
    { 
      get 
      {
        if (m_CurrentItemIndex > -1)
          return m_UndoQueue[m_CurrentItemIndex];
        return null;
      } 
    }

    /// <summary>
    /// Indicates the nearest item from the queue, redo of which is not performed yet.
    /// </summary>
    public UndoItem NextItem 
    {
      get 
      {
        if (m_CurrentItemIndex < m_UndoQueue.Count - 1)
          return m_UndoQueue[m_CurrentItemIndex + 1];
        
        return null;
      } 
    }

    /// <summary>
    /// Get collection of undo items stored in the queue.
    /// </summary>
    public IEnumerable<UndoItem> UndoItems { get; private set; }

    /// <summary>
    /// Indicated, whether UndoItems in time of exceeding of queue size limit shall be deleted or not.
    /// </summary>
    protected bool SweepExceedingItems { get; set; }

    /// <summary>
    /// Initializes a new instance of UndoManager class.
    /// </summary>
    public UndoManager()
    {
      UndoItems = m_UndoQueue.AsReadOnly();
      AllowChangeUndoQueue = true;
    }

    public void AddUndoItemsProcessor<TUndoItem>(UndoItemProcessor<TUndoItem> proc)
      where TUndoItem : UndoItem
    {
      lock (m_Lock)
        m_ItemProcessors.Add((f, n) => proc((TUndoItem)f, (TUndoItem)n));
    }

    /// <summary>
    /// Undoes every item whose Id is at least id, stopping early when undo is no longer possible.
    /// </summary>
    public void Undo(long id)
    {
      while (CanUndo() && CurrentItem.Id >= id)
        Undo();
    }

    /// <summary>
    /// Performs undo operation.
    /// </summary>
    public void Undo()
    {
      // A linked item is undone through the linkage, which calls back here with
      // m_PerformingLinkage set.
      if (ShallInvokeCurrentLinkage())
      {
        CurrentLinkage.Undo();
        return;
      }

      lock (m_Lock)
      {
        if (CanUndo() == false)
          throw new ApplicationException("Can't do undo operation");

        if (PerformingUndoRedo == true)
          throw new ApplicationException("Recursive undo is not supported");
      
        // The flags are not reset if DoUndo throws, which leaves the manager refusing further
        // changes.
        AllowChangeUndoQueue = false;
        PerformingUndoRedo = true;
        CurrentItem.DoUndo();
        // The cursor moves only after DoUndo returns, so a failed undo leaves the item current.
        m_CurrentItemIndex--;
        AllowChangeUndoQueue = true;
        PerformingUndoRedo = false;
      }
      if (UndoFinished != null)
        UndoFinished();
    }

    /// <summary>
    /// Indicates, whether the undo operation currently can be performed.
    /// </summary>
    /// <returns>True, if undo can be performed. Otherwise false.</returns>
    public bool CanUndo()
    {
      var can = false;
      if (ShallInvokeCurrentLinkage())
        can = CurrentLinkage.CanUndo();
      else if (m_CurrentItemIndex >= 0 && m_TransactionStack.Count == 0)
        can = true;

      return can;
    }

    public void Redo(long id)
    {
      // Redoes every following item whose Id is at most id.
      while (CanRedo() && NextItem.Id <= id)
        Redo();
    }

    /// <summary>
    /// Performs redo operation.
    /// </summary>
    public void Redo()
    {
      if (ShallInvokeNextLinkage())
      {
        NextLinkage.Redo();
        return;
      }

      lock (m_Lock)
      {
        if (CanRedo() == false)
          throw new ApplicationException("Can't do redo operation");

        if (PerformingUndoRedo == true)
          throw new ApplicationException("Recursive redo is not supported");

        PerformingUndoRedo = true;
        AllowChangeUndoQueue = false;

        // The cursor advances before DoRedo, so CurrentItem refers to the item being redone.
        m_CurrentItemIndex++;
        CurrentItem.DoRedo();

        AllowChangeUndoQueue = true;
        PerformingUndoRedo = false;
      }
      if (RedoFinished != null)
        RedoFinished();
    }

    /// <summary>
    /// Indicates, whether the redo operation currently can be performed.
    /// </summary>
    /// <returns>True, if redo can be performed. Otherwise false.</returns>
    public bool CanRedo()
    {
      var can = false;
      if (ShallInvokeNextLinkage())
        can = NextLinkage.CanRedo();
      else if (NextItem != null && m_TransactionStack.Count == 0)
        can = true;

      return can;
    }

    /// <summary>
    /// Attempt to add new item to undo queue with merging with the previous one, if UndoItem.Key properties of two UndoItems are equal.
    /// </summary>
    /// <param name="item">Non empty reference of UndoItem, that should be added in collection.</param>
    public void AddUndoItem(UndoItem item)
    {
      lock (m_Lock)
      {
        if (AllowChangeUndoQueue == false)
          throw new ApplicationException("Cannot add undo item, because of performing some undo operation");

        // Adding discards the redo tail, so a new change makes earlier undone items unrecoverable.
        DoBeforeUndoAdd();

        if (item.Key == null || m_ItemProcessors.Count == 0)
        {
          DoUndoAdd(item);
        }
        else 
        {
          UndoItem result = null;
          UndoItemMapItem mapItem;
          // Only the item last recorded under the same key is offered for merging, and the first
          // processor that returns a non-null result wins.
          if (m_Key2UndoItemMap.TryGetValue(item.Key, out mapItem))
          {
            foreach (var processor in m_ItemProcessors)
              if ((result = processor(mapItem.Item, item)) != null)
                break;
          }

          if (result != null)
            DoUndoReplace(mapItem, result);
          else
            DoUndoAdd(item);
        }

        // Drops the oldest items beyond UndoQueueSize; for example, 100005 items lose the first 5.
        if (SweepExceedingItems) 
          for (int exceedingCount = m_UndoQueue.Count - UndoQueueSize, i = 0; i < exceedingCount; i++)
            DoUndoRemoveAt(0);

        // After any add the cursor points at the newest item, even when the add merged into an
        // earlier slot.
        m_CurrentItemIndex = m_UndoQueue.Count - 1;
      }
    }

    /// <summary>
    /// Removes all undo items from the queue.
    /// </summary>
    public void ClearUndoItems()
    {
      lock (m_Lock)
      {
        if (m_TransactionStack.Count > 0)
          throw new ApplicationException("Cannot clear undo items, because of transaction is in progress");

        if (AllowChangeUndoQueue == false)
          throw new ApplicationException("Cannot add undo item, because of performing some undo operation");

        DoUndoClear();
        m_CurrentItemIndex = -1;
      }
    }

    /// <summary>
    /// Starts a new transaction including all undo items added after until the PopTransaction is called. 
    /// After this operation the current transaction scope shall be extended for nested scopes. 
    /// All items, from current scope are hold in new undo queue, when pop operation is performed.
    /// </summary>
    public void PushTransaction()
    {
      lock (m_Lock)
      {
        if (AllowChangeUndoQueue == false)
          throw new ApplicationException("Cannot push transaction, because of performing some undo operation");

        // Trimming is off inside transactions, so the start indexes on the stack stay valid.
        SweepExceedingItems = false;
        
        DoBeforeUndoAdd();

        // Records where this transaction's items start in the queue.
        m_TransactionStack.Add(m_UndoQueue.Count);
        // Clearing the key map keeps items inside the transaction from merging with items outside
        // it.
        ResetMap();
      }
    }

    /// <summary>
    /// Stops adding undo items in the current scope of transaction. After this operation all undo items, from current scope must be hold in new undo queue. 
    /// Transaction queue shall be removed from transaction queue.
    /// </summary>
    public void PopTransaction()
    {
      lock (m_Lock)
      {
        if (m_TransactionStack.Count == 0)
          throw new ApplicationException("Cannot pop transaction, because of there is no unfinished transaction left");

        if (AllowChangeUndoQueue == false)
          throw new ApplicationException("Cannot push transaction, because of performing some undo operation");
        
        var idx = m_TransactionStack[m_TransactionStack.Count - 1];
        m_TransactionStack.RemoveAt(m_TransactionStack.Count - 1);

        // With no items added the pop leaves the queue unchanged; one item is kept as is, and
        // several are wrapped in a CompoundUndoItem.
        var transaction = m_UndoQueue.GetRange(idx, m_UndoQueue.Count - idx);
        if (transaction.Count > 0)
        {
          UndoItem campusItem;
          if (transaction.Count == 1)
            campusItem = transaction[0];
          else
            campusItem = new CompoundUndoItem(transaction);

          m_UndoQueue.RemoveRange(idx, m_UndoQueue.Count - idx);
          ResetMap();
          // Re-adding goes through merging, and for the outermost transaction through trimming,
          // like any other add.
          AddUndoItem(campusItem);
        }

        SweepExceedingItems = m_TransactionStack.Count == 0;
        ResetMap();
      }
    }

    private bool ShallInvokeCurrentLinkage()
    {
      return m_PerformingLinkage == null && CurrentLinkage != null;
    }

    private bool ShallInvokeNextLinkage()
    {
      return m_PerformingLinkage == null && NextLinkage != null;
    }
    
    private void ResetMap()
    {
      if (m_ItemProcessors.Count > 0)
        m_Key2UndoItemMap.Clear();
    }

    private void DoBeforeUndoAdd()
    {
      // For example, with 5 items and the cursor at 2, the last 2 items are removed.
      for (int exceedingCount = m_UndoQueue.Count - (m_CurrentItemIndex + 1) , i = 0; i < exceedingCount; i++)
        DoUndoRemoveAt(m_UndoQueue.Count - 1);
    }

    /// <summary>
    /// Also unlinks the item from any linkage, so the other managers no longer undo together with
    /// it.
    /// </summary>
    private void DoUndoRemoveAt(int index)
    {
      var o = m_UndoQueue[index];
      var key = o.Key;
      if (key != null)
        m_Key2UndoItemMap.Remove(key);
      m_UndoQueue.RemoveAt(index);
      Linkage l = null;
      if (m_LinkageMap.TryGetValue(o, out l))
      {
        m_LinkageMap.Remove(o);
        l.Remove(this);
      }
    }

    private void DoUndoReplace(UndoItemMapItem existing, UndoItem newOne)
    {
      var o = existing.Item;
      // When a merge replaces an item, it is unlinked from its linkage.
      if (o != newOne)
      {
        m_UndoQueue[existing.Index] = newOne;
        m_Key2UndoItemMap[newOne.Key] = new UndoItemMapItem() { Item = newOne, Index = existing.Index };

        Linkage l = null;
        if (m_LinkageMap.TryGetValue(o, out l))
        {
          m_LinkageMap.Remove(o);
          l.Remove(this);
        }
      }
    }

    private void DoUndoAdd(UndoItem item)
    {
      if (item.Key != null)
        m_Key2UndoItemMap[item.Key] = new UndoItemMapItem() { Item = item, Index = m_UndoQueue.Count };
      m_UndoQueue.Add(item);
    }

    private void DoUndoClear()
    {
      foreach (var pair in m_LinkageMap)
        pair.Value.Remove(this);

      m_UndoQueue.Clear();
      m_LinkageMap.Clear();

      ResetMap();
    }

    private struct UndoItemMapItem
    {
      public int Index;
      public UndoItem Item;
    }
  }
}
