/*
 * Walks an object tree depth-first for a visitor, using a list as a stack instead of recursion so
 * a walk can pause and resume. Each node enters as an opening entry, which calls OnVisiting and
 * pushes its children, then stays as a closing entry that calls OnVisited and is popped. In
 * interruptible mode RunOn stops once its time span is used up, and the next call continues from
 * the saved stack.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace RALROVO.Core.VisitorPattern
{
  public class InterruptibleTraverser : TraverserBase
  {
    private IList<QueueItem> m_NodeQueue = new List<QueueItem>();
    private bool m_Interruptible;
    private volatile bool m_Interrupted;
    private DateTime m_LastRunStart;
    private TimeSpan m_ContinuousRunSpan;
    private volatile bool m_Running;

    public InterruptibleTraverser(IVisitor visitor, Func<object, IEnumerable<object>> selector)
      : base(visitor, selector)
    {
      this.m_Interruptible = false;
    }
    public InterruptibleTraverser(IVisitor visitor, Func<object, IEnumerable<object>> selector, bool interruptible, TimeSpan continuousRunSpan)
      : this(visitor, selector)
    {
      this.m_Interruptible = interruptible;
      this.m_ContinuousRunSpan = continuousRunSpan;
    }

    public override void RunOn(object model)
    {
      if (m_Interruptible)
      {
        // A call made while a walk is already running returns at once without doing any work.
        if (m_Running) return;
        m_Running = true;
        m_LastRunStart = DateTime.UtcNow;
        // After an interruption the saved stack is kept and the model argument is ignored; Reset
        // forces a fresh start.
        if (!m_Interrupted)
        {
          m_NodeQueue.Clear();
          m_NodeQueue.Insert(0, new QueueItem(true, model));
        }
        m_Interrupted = false;
        while (m_NodeQueue.Count > 0)
        {
          CastAndRecurse();
          DateTime now = DateTime.UtcNow;
          // The span is checked only after a whole step, so a slow OnVisiting or child selector
          // can overrun it.
          if (now - this.m_LastRunStart > this.m_ContinuousRunSpan)
          {
            m_Interrupted = true;
            break;
          }
        }
        m_Running = false;
      }
      else
      {
        m_NodeQueue.Clear();
        m_NodeQueue.Insert(0, new QueueItem(true, model));
        while (m_NodeQueue.Count > 0)
        {
          CastAndRecurse();
        }
      }
    }
    public void Reset()
    {
      m_NodeQueue.Clear();
      m_Interrupted = false;
    }
    private void CastAndRecurse()
    {
      QueueItem item = m_NodeQueue[0];
      if (item.OpenningItem)
      {
        item.OpenningItem = false;
        // QueueItem is a struct, so the changed copy must be written back or the node would be
        // opened again.
        m_NodeQueue[0] = item;
        if (this.Visitor.OnVisiting(item.Node))
        {
          // Children are inserted at the front one by one, so they are handled in reverse: for
          // children A and B the stack becomes [B, A, node], and B is visited first.
          foreach (object child in this.ChildSelector(item.Node))
          {
            this.m_NodeQueue.Insert(0, new QueueItem(true, child));
          }
        }
      }
      else
      {
        m_NodeQueue.RemoveAt(0);
        this.Visitor.OnVisited(item.Node);
      }
    }
    private struct QueueItem
    {
      public bool OpenningItem;
      public object Node;
      public QueueItem(bool openning, object node)
      {
        this.OpenningItem = openning;
        this.Node = node;
      }
    }
  }
}
