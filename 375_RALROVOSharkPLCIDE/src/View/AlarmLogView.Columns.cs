using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Bindable.Linq;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Controls;

namespace RALROVO.SharkPLC.IDE.View
    {
    public partial class AlarmLogView
        {
        /// <summary>
        /// (the class's column half never came; written from its fields and as 369's library element
        /// selector builds its grid): one column a row property, the grid settings kept under DataGridSessionKey,
        /// the user's sorts in UserSort (also the current sort) and no filter set. Each call drops what the
        /// previous one made.
        /// </summary>
        public IObservableEnumerable<DataGridColumn> GetColumns( FrameworkElement view )
            {
            this.CleanupColumnData();

            this.m_Rules = new ObservableCollectionImpl<SimpleDataGridColumnRules>(
                new[] { nameof( AlarmLogItemView.TimeStamp ), nameof( AlarmLogItemView.Identification ), nameof( AlarmLogItemView.State ),
                        nameof( AlarmLogItemView.ClientIdentification ), nameof( AlarmLogItemView.Note ) }
                    .Select( name => (SimpleDataGridColumnRules)new ResourceColumnDataGridRules( "AlarmLog_" + name ) { ComparisonKey = Tuple.Create( name ) } ) );

            this.UserSort = new SortUnion( new ObservableCollectionImpl<SortBase>() );
            this.CurrentSort = this.UserSort;
            this.CurrentSort.PropertyChanged += OnCurrentSortPropertyChanged;
            this.CurrentFilter = new AndFilter();
            this.CurrentFilter.PropertyChanged += OnCurrentFilterPropertyChanged;

            this.m_DataGridSession = new DataGridSession( DataGridSettingsManager.Current.GetSettings( DataGridSessionKey ), view, true );

            NotifyCollectionChangedEventHandler hnd = ( sender, args ) =>
                {
                if( args.OldItems != null )
                    foreach( Tuple<DataGridColumn, IDisposable> column in args.OldItems )
                        column.Item2?.Dispose();
                };
            var columns = this.m_Rules.AsBindable().Select( rule => this.m_DataGridSession.CreateColumn( rule, TranslateIdataItem ) );
            columns.CollectionChanged += hnd;
            this.m_ColumnDisposeCallback = new ActionDisposable( () =>
                {
                columns.CollectionChanged -= hnd;
                columns.Dispose();
                } );

            return columns.Select( column => column.Item1 ).AsObservable( false );
            }
        }
    }
