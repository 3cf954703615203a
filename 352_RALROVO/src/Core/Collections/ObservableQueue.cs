using System.Collections.Generic;
using System.Collections.Specialized;

namespace RALROVO.Core.Collections
{
    /// <summary>
    /// A first-in first-out queue that announces what is put in and taken out, written from its
    /// callers (the debug engine's channel state keeps the port monitor's entries in one: the
    /// communication side enqueues, the port monitor views dequeue while Count > 0).
    /// </summary>
    public class ObservableQueue<T> : INotifyCollectionChanged
    {
        private readonly Queue<T> m_Queue = new Queue<T>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count
        {
            get { return m_Queue.Count; }
        }

        public void Enqueue(T item)
        {
            m_Queue.Enqueue(item);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, m_Queue.Count - 1));
        }

        public T Dequeue()
        {
            var item = m_Queue.Dequeue();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, 0));
            return item;
        }
    }
}
