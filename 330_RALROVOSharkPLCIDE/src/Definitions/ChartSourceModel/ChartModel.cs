/*
 * Holds the state of one chart: a unique identifier, an observable collection of series, and the
 * visible date range with the viewport manager that can drive it. The range, its update flag and
 * the viewport manager report changes through DoPropertyChange of the base class, while the
 * identifier and series collection are set once in the constructor.
 */
using System;
using Abt.Controls.SciChart;
using RALROVO.Core.Collections;
using RALROVO.Core.Utility;
using System.Collections.ObjectModel;

namespace RALROVO.SharkPLC.IDE.Definitions.ChartSourceModel
{
    public class ChartModel : PropertyChangedNotifierBase
    {
        #region Members

        private string m_Id;
        private ObservableCollection<SeriesModel> m_SeriesCollection;

        private DateRange m_VisibleRange;
        private bool m_UpdateVisibleRange;
        private ViewportManagerBase m_ViewportManager;

        #endregion

        #region Properties

        public string Id
        {
            get { return m_Id; }
            private set { m_Id = value; }
        }

        public ObservableCollection<SeriesModel> SeriesCollection
        {
            get { return m_SeriesCollection; }
            private set { m_SeriesCollection = value; }
        }

        public DateRange VisibleRange
        {
            get { return m_VisibleRange; }
            set { DoPropertyChange(ref m_VisibleRange, nameof(VisibleRange), value); }
        }

        public bool UpdateVisibleRange
        {
            get { return m_UpdateVisibleRange; }
            set { DoPropertyChange(ref m_UpdateVisibleRange, nameof(UpdateVisibleRange), value); }
        }

        public ViewportManagerBase ViewportManager
        {
            get { return m_ViewportManager; }
            set { DoPropertyChange(ref m_ViewportManager, nameof(ViewportManager), value); }
        }

        /// <summary>
        /// Plain auto-property with no change notification, so bound views are not told when it
        /// changes; only code in the same assembly can set it.
        /// </summary>
        public bool InitVisibleRange
        {
            get; internal set;
        }

        #endregion

        #region Constructors

        public ChartModel()
        {
            // A new GUID string per instance, so each chart gets a distinct identifier.
            Id = Guid.NewGuid().ToString();
            SeriesCollection = new ObservableCollectionImpl<SeriesModel>();
            ViewportManager = new DefaultViewportManager();
        }

        #endregion
    }
}
