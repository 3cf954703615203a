using System;
using System.Globalization;
using System.Text;
using System.Windows.Controls;
using System.Windows.Data;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using System.Windows;

namespace RALROVO.ApplicationModel.View
{
    /// <summary>
    /// Simple DataGridColumn rules holder. XAML-behind allows to separate Columns and Rules making Columns dynamic and configurable
    /// </summary>
    public abstract class SimpleDataGridColumnRules : IEquatable<SimpleDataGridColumnRules>, IValueConverter
    {
        protected SimpleDataGridColumnRules()
        {
        }
        /// <summary>
        /// Filter data
        /// </summary>
        public FilterBase Filter;
        /// <summary>
        /// Sort data
        /// </summary>
        public SortBase Sort;
        /// <summary>
        /// Order rules by that number DESC
        /// </summary>
        public int Priority = 1;
        /// <summary>
        /// Use for comparison columns. Override GetHashCode if Null
        /// </summary>
        public object ComparisonKey;
        /// <summary>
        /// When changes condition this event fire for updating header and visibility conditions
        /// </summary>
        public Func<Action, IDisposable> Sensitivity;
        public Func<bool> WriteabilityPredicate;
        public Func<bool> VisibilityPredicate;
        public Func<string> NameGenerator;
        /// <summary>The header as any content (the modules' hardware and mapping grids); used when NameGenerator is not set.</summary>
        public Func<object> HeaderGenerator;
        public Func<object, IViewModel, IViewModel> CellViewGenerator;
        /// <summary>
        /// (371's watch and variable-browser columns, 312's editors): the cell view is made once per row
        /// and column and kept by a row view that caches its cells (ICellViewCache), under the column's key.
        /// </summary>
        public bool UseCellViewCache;
        protected abstract DataGridColumn CreateColumnInternal(FrameworkElement targetView, Func<object, Tuple<object, IViewModel>> rowdataitem2RowModels);
        public Tuple<DataGridColumn, IDisposable> CreateColumn(FrameworkElement targetView, Func<object, Tuple<object, IViewModel>> rowdataitem2RowModels)
        {
            var col = CreateColumnInternal(targetView, rowdataitem2RowModels);

            // A missing visibility predicate means always visible; a missing Sensitivity gives a
            // null subscription in the returned tuple.
            var visibility = VisibilityPredicate ?? (() => true);
            var sens = Sensitivity ?? (act => null);

            Action eventAct = () =>
            {
                col.Visibility = (visibility() ? Visibility.Visible : Visibility.Collapsed);
                if (WriteabilityPredicate != null)
                    col.IsReadOnly = !(WriteabilityPredicate());
                if (NameGenerator != null)
                    col.Header = NameGenerator();
                else if (HeaderGenerator != null)
                    col.Header = HeaderGenerator();
            };

            // Applied once now so the column starts with the right visibility, editability and
            // header before any sensitivity event.
            eventAct();

            // Callers must dispose the returned subscription to stop updates; it may be null.
            return Tuple.Create<DataGridColumn, IDisposable>(col, sens(eventAct));
        }
        public Tuple<DataGridColumn, IDisposable> CreateColumn(FrameworkElement targetView, Func<object, Tuple<object, IViewModel>> rowdataitem2RowModels, Action<DataGridColumn> onSensitivity, Action<DataGridColumn> afterSensitivity)
        {
            var col = CreateColumnInternal(targetView, rowdataitem2RowModels);

            var visibility = VisibilityPredicate ?? (() => true);
            var sens = Sensitivity ?? (act => null);

            Action eventAct = () =>
            {
                // onSensitivity runs before and afterSensitivity after the rules are applied, on
                // every update including the first.
                if (onSensitivity != null)
                    onSensitivity(col);

                col.Visibility = (visibility() ? Visibility.Visible : Visibility.Collapsed);
                if (WriteabilityPredicate != null)
                    col.IsReadOnly = !(WriteabilityPredicate());
                if (NameGenerator != null)
                    col.Header = NameGenerator();
                else if (HeaderGenerator != null)
                    col.Header = HeaderGenerator();

                if (afterSensitivity != null)
                    afterSensitivity(col);
            };

            eventAct();

            return Tuple.Create<DataGridColumn, IDisposable>(col, sens(eventAct));
        }
        public override bool Equals(object obj)
        {
            // Calls the typed Equals, so two rules with equal ComparisonKey are equal; two with
            // null keys are equal too.
            return Equals(obj as SimpleDataGridColumnRules);
        }
        public override int GetHashCode()
        {
            // All rules with a null ComparisonKey share hash 1.
            return (ComparisonKey == null) ? 1 : ComparisonKey.GetHashCode();
        }
        public bool Equals(SimpleDataGridColumnRules other)
        {
            return other != null && Equals(other.ComparisonKey, ComparisonKey);
        }
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter parameter must be the row-mapping function; any other parameter throws
            // InvalidCastException.
            var converter = (Func<object, Tuple<object, IViewModel>>)parameter;
            // Without CellViewGenerator the row view model is returned unchanged.
            var mutator = CellViewGenerator ?? ((x, y) => y);
            var tuple = converter(value);
            if (UseCellViewCache && CellViewGenerator != null && tuple.Item2 is ICellViewCache cache)
                return cache.GetCellView(ComparisonKey, () => mutator(tuple.Item1, tuple.Item2));
            return mutator(tuple.Item1, tuple.Item2);
        }
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
