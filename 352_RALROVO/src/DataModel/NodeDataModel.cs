using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;
using RALROVO.DataModel.UndoRedo;

namespace RALROVO.DataModel
{
    /// <summary>
    /// Base of data model objects: a property set through DoPropertyChange raises PropertyChanged,
    /// records an undo step when the class is [Undoable] and the property [UndoableProperty], and
    /// tells the Context of the change.
    /// </summary>
    public abstract class DataModelBase : PropertyChangedNotifierBase, IDataModel
    {
        private static long s_LastChangeId;
        private IDataModelContext m_Context;

        public virtual IDataModelContext Context
        {
            get { return m_Context; }
            set
            {
                if (m_Context == value) return;
                m_Context = value;
                OnContextChanged();
                RaisePropertyChanged("Context");
            }
        }

        protected virtual void OnContextChanged() { }

        /// <summary>The undo manager of the context (its UndoManager), or none.</summary>
        public UndoManager UndoManager { get { return UndoHelper.GetUndoManager(Context); } }

        protected new bool DoPropertyChange<T>(ref T field, string propertyName, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            T oldValue = field;
            field = value;
            RecordUndo(propertyName, oldValue, value);
            RaisePropertyChanged(propertyName);
            NotifyContext();
            return true;
        }

        /// <summary>
        /// For a property whose setter changed its field itself: records the undo step from the old
        /// value to the current one, raises PropertyChanged and tells the context, as DoPropertyChange does.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName, object oldValue)
        {
            PropertyInfo pi = GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            RecordUndo(propertyName, oldValue, pi != null && pi.CanRead ? pi.GetValue(this, null) : null);
            RaisePropertyChanged(propertyName);
            NotifyContext();
        }

        /// <summary>Tells the context that this object changed (also for changes of its structure).</summary>
        protected void NotifyContext()
        {
            var ctx = Context;
            if (ctx != null)
                ctx.OnDataModelChange(this, Interlocked.Increment(ref s_LastChangeId));
        }

        private void RecordUndo(string propertyName, object oldValue, object newValue)
        {
            if (!UndoableAttribute.IsUndoable(GetType()))
                return;
            PropertyInfo pi = GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (pi == null || !pi.CanWrite || !UndoablePropertyAttribute.IsUndoable(pi))
                return;
            UndoHelper.AddUndoItem(Context, new PropertyChangeUndoItem(this, pi, oldValue, newValue));
        }
    }

    /// <summary>
    /// A node of the model graph: its Successors (children) and Predecessors (parents); a successor
    /// gets the node's Context.
    /// </summary>
    public class NodeDataModel : DataModelBase
    {
        private readonly ObservableCollection<NodeDataModel> m_Successors = new ObservableCollection<NodeDataModel>();
        private readonly ObservableCollection<NodeDataModel> m_Predecessors = new ObservableCollection<NodeDataModel>();

        public ReadOnlyObservableCollection<NodeDataModel> Successors { get; private set; }

        public ReadOnlyObservableCollection<NodeDataModel> Predecessors { get; private set; }

        public int SuccessorsCount { get { return m_Successors.Count; } }

        public int PredecessorsCount { get { return m_Predecessors.Count; } }

        public NodeDataModel()
        {
            Successors = new ReadOnlyObservableCollection<NodeDataModel>(m_Successors);
            Predecessors = new ReadOnlyObservableCollection<NodeDataModel>(m_Predecessors);
        }

        /// <summary>The context goes down to every successor.</summary>
        protected override void OnContextChanged()
        {
            foreach (var s in m_Successors.ToList())
                s.Context = Context;
        }

        public void AddSuccessor(NodeDataModel node)
        {
            InsertSuccessor(m_Successors.Count, node);
        }

        public void InsertSuccessor(int index, NodeDataModel node)
        {
            if (node == null) throw new ArgumentNullException("node");
            m_Successors.Insert(index, node);
            node.m_Predecessors.Add(this);
            node.Context = Context;
            UndoHelper.AddUndoItem(Context, new DelegatedUndoItem(() => RemoveSuccessorCore(node), () => InsertSuccessorCore(index, node)));
            RaisePropertyChanged("Successors");
            NotifyContext();
        }

        public void RemoveSuccessor(NodeDataModel node)
        {
            int index = m_Successors.IndexOf(node);
            if (index < 0) return;
            RemoveSuccessorCore(node);
            UndoHelper.AddUndoItem(Context, new DelegatedUndoItem(() => InsertSuccessorCore(index, node), () => RemoveSuccessorCore(node)));
            NotifyContext();
        }

        /// <summary>Unlinks this node from each of the given predecessors.</summary>
        public void RemovePredecesors(IEnumerable<NodeDataModel> predecessors)
        {
            foreach (var p in predecessors.ToList())
                p.RemoveSuccessor(this);
        }

        public void RemoveAllSuccessors()
        {
            foreach (var s in m_Successors.ToList())
                RemoveSuccessor(s);
        }

        private void InsertSuccessorCore(int index, NodeDataModel node)
        {
            m_Successors.Insert(Math.Min(index, m_Successors.Count), node);
            node.m_Predecessors.Add(this);
            node.Context = Context;
            RaisePropertyChanged("Successors");
        }

        private void RemoveSuccessorCore(NodeDataModel node)
        {
            m_Successors.Remove(node);
            node.m_Predecessors.Remove(this);
            if (node.m_Predecessors.Count == 0)
                node.Context = null;
            RaisePropertyChanged("Successors");
        }
    }

    /// <summary>A node of a tree: its one predecessor is its ParentNode.</summary>
    public class TreeDataModel : NodeDataModel
    {
        public TreeDataModel ParentNode { get { return Predecessors.FirstOrDefault() as TreeDataModel; } }
    }
}
