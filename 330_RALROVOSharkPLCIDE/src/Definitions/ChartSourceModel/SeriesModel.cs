/*
 * Bindable base for one chart series, holding an id, display settings, the data series and the
 * owning chart. Title, Color and the three flags raise change notifications through
 * DoPropertyChange. Id, DataSeries and Chart change without notifying. Index is the series'
 * position in the chart's SeriesCollection, or -1.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Views;
using System.Linq;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.ChartSourceModel
{
    public class SeriesModel : PropertyChangedNotifierBase
    {
        private string m_Id;
        private string m_Title;
        private Color m_Color;
        private bool m_IsDigital;
        private bool m_IsFilled;
        private bool m_IsSelected;

        private IDataSeries m_DataSeries;

        private ChartModel m_Chart;

        #region Properties

        /// <summary>
        /// A fresh GUID string per instance, fixed after construction.
        /// </summary>
        public string Id { get => m_Id; private set => m_Id = value; }

        public string Title { get => m_Title; set => DoPropertyChange(ref m_Title, nameof(Title), value); }
        public Color Color { get => m_Color; set => DoPropertyChange(ref m_Color, nameof(Color), value); }
        public bool IsDigital { get => m_IsDigital; set => DoPropertyChange(ref m_IsDigital, nameof(IsDigital), value); }
        public bool IsFilled { get => m_IsFilled; set => DoPropertyChange(ref m_IsFilled, nameof(IsFilled), value); }
        public bool IsSelected { get => m_IsSelected; set => DoPropertyChange(ref m_IsSelected, nameof(IsSelected), value); }
        public IDataSeries DataSeries { get => m_DataSeries; protected set => m_DataSeries = value; }
        public ChartModel Chart { get => m_Chart; protected set => m_Chart = value; }

        /// <summary>
        /// -1 when there is no chart or the chart's collection does not hold this series; otherwise
        /// its position in that collection.
        /// </summary>
        public int Index
        {
            get
            {
                if (this.m_Chart == null || !this.m_Chart.SeriesCollection.Contains(this))
                {
                    return -1;
                }
                return this.m_Chart.SeriesCollection.IndexOf(this);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Chart is assigned before Title, so the title uses the real index. A series not yet in
        /// the chart's collection gets "Series -1".
        /// </summary>
        public SeriesModel(IDataSeries dataSeries, ChartModel chart)
        {
            this.Id = Guid.NewGuid().ToString();
            this.DataSeries = dataSeries;
            this.Chart = chart;

            this.Title = "Series " + this.Index;
            this.Color = Colors.Red;
        }


        /// <summary>
        /// Chart is still null here, so the title is always "Series -1". Derived classes set
        /// DataSeries and Chart themselves, as HistoryLogSeries does.
        /// </summary>
        protected SeriesModel()
        {
            this.Id = Guid.NewGuid().ToString();

            this.Title = "Series " + this.Index;
            this.Color = Colors.Red;
        }

        #endregion
    }
}
