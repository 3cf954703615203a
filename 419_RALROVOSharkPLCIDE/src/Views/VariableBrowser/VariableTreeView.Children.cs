using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Views.VariableBrowser
{
    public partial class VariableTreeView
    {
        private ChildrenPreprocessors m_ChildrenPreprocessors;

        /// <summary>
        /// (written from the constructor, its only caller): the conditions a root view must meet
        /// to stay among Children; one added removes the roots that fail it (the order is the caller's
        /// key; nothing reads it).
        /// </summary>
        protected ChildrenPreprocessors ChildrenPreprocessorList
        {
            get { return m_ChildrenPreprocessors ?? (m_ChildrenPreprocessors = new ChildrenPreprocessors(this)); }
        }

        /// <summary>
        /// The grid's columns with what each holds (released when the column leaves the
        /// list, as the constructor asks). The part that made the columns (GetColumns, the rules
        /// subscription, the data grid session) never came, so it stays empty.
        /// </summary>
        private readonly ObservableCollectionEx<Tuple<DataGridColumn, IDisposable>> ColumnsList = new ObservableCollectionEx<Tuple<DataGridColumn, IDisposable>>();

        protected sealed class ChildrenPreprocessors
        {
            private readonly VariableTreeView m_Owner;

            internal ChildrenPreprocessors(VariableTreeView owner)
            {
                m_Owner = owner;
            }

            public void Add(int order, Func<object, bool> keep)
            {
                for (int i = m_Owner.Children.Count - 1; i >= 0; i--)
                    if (!keep(m_Owner.Children[i]))
                        m_Owner.Children.RemoveAt(i);
            }
        }
    }

    internal static class VariableTreeViewChildren
    {
        /// <summary>
        /// (written from VariableTreeView's constructor): the variables' tree views added
        /// to the list, its notifications held back until all are in when it can hold them.
        /// </summary>
        internal static void AddRangeDeferNotifications(this IObservableList<VariableView> children, IEnumerable<VariableModel> models)
        {
            var deferrable = children as ObservableCollectionEx<VariableView>;
            using (deferrable != null ? deferrable.DeferNotifications() : null)
            {
                foreach (var model in models)
                    children.Add(ViewsManager.GetView<VariableView>(VariableTreeView.DefaultViewKey, model));
            }
        }
    }
}
