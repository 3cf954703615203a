using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    /// <summary>
    /// Written from its callers (the columns simple mode adds to the hardware and mapping editors): a
    /// column whose cell shows the view the factory makes of its row (a value view), under the given header.
    /// Lazy and CanRead are kept as the callers set them; nothing reads them.
    /// </summary>
    internal sealed class SimpleDataGridColumnRules : ApplicationModel.View.SimpleDataGridColumnRules
    {
        public bool Lazy = true;
        public Func<bool> CanRead;

        public Func<object> Header
        {
            set { HeaderGenerator = value; }
        }

        public Func<object, IViewModel, IViewModel> ViewFactory
        {
            set { CellViewGenerator = value; }
        }

        protected override DataGridColumn CreateColumnInternal(FrameworkElement targetView, Func<object, Tuple<object, IViewModel>> rowdataitem2RowModels)
        {
            var cell = new FrameworkElementFactory(typeof(ContentPresenter));
            cell.SetBinding(ContentPresenter.ContentProperty, new Binding { Converter = this, ConverterParameter = rowdataitem2RowModels });
            return new DataGridTemplateColumn { CellTemplate = new DataTemplate { VisualTree = cell } };
        }
    }
}
