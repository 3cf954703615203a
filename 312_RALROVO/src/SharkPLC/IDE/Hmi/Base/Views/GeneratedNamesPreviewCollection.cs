using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
    /// <summary>
    /// Wraps an ObservableCollection and forwards its change events, with this object as the
    /// sender, so bindings see this object.
    /// </summary>
    public class GeneratedNamesPreviewCollection : IEnumerable<NameGeneratorPreviewItem>, INotifyCollectionChanged
    {
        ObservableCollection<NameGeneratorPreviewItem> m_PreviewItems;

        Func<String, String> m_Generator;
        /// <summary>
        /// Setting the generator recomputes every name at once, even when the same delegate is
        /// assigned again.
        /// </summary>
        public Func<String, String> Generator
        {
            get
            {
                return m_Generator;
            }
            set
            {
                m_Generator = value;
                UpdateGeneratedNames();
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public GeneratedNamesPreviewCollection(IEnumerable<String> previewFullPaths, Func<String, String> generator)
        {
            m_Generator = generator;
            m_PreviewItems = new ObservableCollection<NameGeneratorPreviewItem>();
            m_PreviewItems.CollectionChanged += M_PreviewItems_CollectionChanged;

            // Items are added one by one. No one can have subscribed yet during construction, so
            // these adds reach no listener.
            previewFullPaths.Select(item => new NameGeneratorPreviewItem() { FullPath = item })
                            .ToList().ForEach(i => m_PreviewItems.Add(i)); //No AddRange() available on ObservableCollection

            // A null generator is allowed and leaves every GeneratedName null.
            UpdateGeneratedNames();
        }

        private void M_PreviewItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null) CollectionChanged(this, e);
        }

        /// <summary>
        /// Each item is replaced instead of changed in place, so the collection raises one Replace
        /// event per index; 5 items give 5 Replace notifications.
        /// </summary>
        void UpdateGeneratedNames()
        {
            for (int i = 0; i < m_PreviewItems.Count; i++)
            {
                var newFullPath = m_PreviewItems[i].FullPath;
                m_PreviewItems[i] = new NameGeneratorPreviewItem() { FullPath = newFullPath, GeneratedName = m_Generator == null ? null : m_Generator(newFullPath) };
            }
        }

        #region Implementation of IEnumerable<out NameGeneratorPreviewItem>

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.
        /// </returns>

        public IEnumerator<NameGeneratorPreviewItem> GetEnumerator()
        {
            return m_PreviewItems.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_PreviewItems.GetEnumerator();
        }

        #endregion Implementation of IEnumerable<out NameGeneratorPreviewItem>

    }
}
