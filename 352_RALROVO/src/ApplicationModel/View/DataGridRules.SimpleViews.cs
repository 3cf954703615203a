/*
 * Builds DataGrid columns from a column stored as a resource under ResourceName and found from the
 * target view. It creates a private template, text or check-box column subclass and copies the
 * resource column's cell templates, or its binding and styles, onto it. It then copies those
 * listed dependency properties that the resource set to a non-default value. Each subclass exposes
 * the rules' Filter and Sort through the filter and sort column interfaces. Each one also binds
 * its generated cell and editing elements through this object as a value converter, with the
 * row-mapping function as the parameter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Collections;
using Bindable.Linq.Dependencies.Definitions;
using RALROVO.Core.Extensions;

namespace RALROVO.ApplicationModel.View
{
	public partial class ResourceColumnDataGridRules
		: SimpleDataGridColumnRules
	{

		public string ResourceName { get; private set; }

		public ResourceColumnDataGridRules( string resourceName )
		{
			ResourceName = resourceName;
		}

		#region bind DataContext

		/// <summary>
		/// A binding with no Path or Source takes the inherited data context, the row item in a
		/// cell, and passes it through this object's Convert with rowdataitem2RowModels as
		/// ConverterParameter. The element's DataContext then becomes the converted value.
		/// </summary>
		private FrameworkElement SetDataContext( FrameworkElement view, object dataItem, Func<object, Tuple<object, IViewModel>> rowdataitem2RowModels )
		{
			var binding = new Binding()
			{
				Converter = this,
				ConverterParameter = rowdataitem2RowModels,
			};

			BindingOperations.SetBinding( view, FrameworkElement.DataContextProperty, binding );

			return view;
		}

		/// <summary>
		/// Template column cells pass a ContentPresenter, and that cast picks this overload, which
		/// binds Content instead of DataContext.
		/// </summary>
		private FrameworkElement SetDataContext( ContentPresenter view, object dataItem, Func<object, Tuple<object, IViewModel>> rowdataitem2RowModels )
		{
			var binding = new Binding()
			{
				Converter = this,
				ConverterParameter = rowdataitem2RowModels,
			};

			// The cell template is applied to the presenter's Content, so its bindings see the
			// converted value.
			BindingOperations.SetBinding( view, ContentPresenter.ContentProperty, binding );

			return view;
		}

		#endregion bind DataContext

		#region createElement

		private FrameworkElement GetCreateElement( Func<FrameworkElement> elementFactory )
		{
			// The element is created only here, when GenerateElement runs.
			return elementFactory.Invoke();
		}

		#endregion createElement

		protected override DataGridColumn CreateColumnInternal(FrameworkElement targetView, Func<object, Tuple<object, IViewModel>> rowdataitem2RowModels)
		{
			// The resource column is only a source of settings, and a new column is built on each
			// call. A missing key or a resource that is not a DataGridColumn makes this line
			// throw.
			var templateColumn = (DataGridColumn)targetView.FindResource( ResourceName );

			DataGridColumn newColumn = null;

			// Any other column type, such as a combo-box column, ends in NotImplementedException.
			if( templateColumn is DataGridTemplateColumn )
			{
				newColumn = new MyDataGridTemplateColumn(this, rowdataitem2RowModels)
				{
               CellEditingTemplate = ((DataGridTemplateColumn)templateColumn).CellEditingTemplate,
               CellEditingTemplateSelector = ((DataGridTemplateColumn)templateColumn).CellEditingTemplateSelector,
               CellTemplate = ((DataGridTemplateColumn)templateColumn).CellTemplate,
               CellTemplateSelector = ((DataGridTemplateColumn)templateColumn).CellTemplateSelector
				};
			}
			else if( templateColumn is DataGridTextColumn )
			{
				newColumn = new MyDataGridTextColumn(this, rowdataitem2RowModels)
				{
               Binding = ((DataGridTextColumn)templateColumn).Binding,
               ElementStyle = ((DataGridTextColumn)templateColumn).ElementStyle,
               EditingElementStyle = ((DataGridTextColumn)templateColumn).EditingElementStyle
				};
			}
			else if( templateColumn is DataGridCheckBoxColumn )
			{
				newColumn = new MyDataGridCheckBoxColumn(this, rowdataitem2RowModels)
				{
					 Binding = ((DataGridCheckBoxColumn)templateColumn).Binding,
					 ElementStyle = ((DataGridCheckBoxColumn)templateColumn).ElementStyle,
					 EditingElementStyle = ((DataGridCheckBoxColumn)templateColumn).EditingElementStyle
				};
			}
			else
				throw new NotImplementedException( );

			// Copies only values the resource column actually set. For example, a resource with
			// Header and Width set but no SortMemberPath copies two values and leaves the rest at
			// their defaults.
			SetIfHasValue( templateColumn, newColumn, DataGridColumn.IsReadOnlyProperty, DataGridColumn.HeaderProperty, DataGridColumn.WidthProperty, DataGridColumn.CellStyleProperty, DataGridColumn.HeaderTemplateProperty, DataGridColumn.SortDirectionProperty, DataGridColumn.SortMemberPathProperty );

			return newColumn;
		}

		private void SetIfHasValue( DependencyObject source, DependencyObject target, params DependencyProperty[] properties )
		{
			// Copies in the order given, reading each property from the source.
			foreach( var p in properties )
				if( HasValue( source, p ) )
					target.SetValue( p, source.GetValue( p ) );
		}

		private bool HasValue( DependencyObject o, DependencyProperty prop )
		{
			// Any base value source other than Default, such as a local, style or inherited value,
			// counts as set.
			return !( DependencyPropertyHelper.GetValueSource( o, prop ).BaseValueSource == BaseValueSource.Default );
		}

		#region implementation of sort&filter interfaces

		/// <summary>
		/// Each column subclass stores the rules and the row mapping it was built with.
		/// </summary>
		private class MyDataGridTemplateColumn
			: DataGridTemplateColumn
			, IFilterDataGridColumn
			, ISortDataGridColumn
		{
			public MyDataGridTemplateColumn(ResourceColumnDataGridRules rules, Func<object, Tuple<object, IViewModel>> rowdataitem2RowModels)
			{
				m_Rules = rules;
				m_Rowdataitem2RowModels = rowdataitem2RowModels;
			}

			private ResourceColumnDataGridRules m_Rules;
			private Func<object, Tuple<object, IViewModel>> m_Rowdataitem2RowModels;

			#region IFilterDataGridColumn members

			public FilterBase Filter
			{
				// The getter reads the rules each time, so every column built from these rules
				// shows their current Filter.
				get { return m_Rules.Filter; }
			}

			#endregion IFilterDataGridColumn members

			#region ISortDataGridColumn members

			public SortBase Sort
			{
				get { return m_Rules.Sort; }
			}

			#endregion ISortDataGridColumn members

			#region localization
			protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
			{
				var element = base.GenerateEditingElement(cell, dataItem);
				// The base template column produces a ContentPresenter, and the cast sends it to
				// the Content-binding overload.
				return m_Rules.SetDataContext((ContentPresenter)element, dataItem, m_Rowdataitem2RowModels);
			}
			#endregion localization

			#region createElement
			protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
			{
				// The factory is called through GetCreateElement, which runs it at once.
				return m_Rules.GetCreateElement(() => m_Rules.SetDataContext((ContentPresenter)base.GenerateElement(cell, dataItem), dataItem, m_Rowdataitem2RowModels));
			}
			#endregion createElement
		}

		private class MyDataGridTextColumn
			: DataGridTextColumn
			, IFilterDataGridColumn
			, ISortDataGridColumn
		{
			public MyDataGridTextColumn(ResourceColumnDataGridRules rules, Func<object, Tuple<object, IViewModel>> rowdataitem2RowModels)
			{
				m_Rules = rules;
				m_Rowdataitem2RowModels = rowdataitem2RowModels;
			}

			private ResourceColumnDataGridRules m_Rules;
			private Func<object, Tuple<object, IViewModel>> m_Rowdataitem2RowModels;

			#region IFilterDataGridColumn members

			public FilterBase Filter
			{
				get { return m_Rules.Filter; }
			}

			#endregion IFilterDataGridColumn members

			#region ISortDataGridColumn members

			public SortBase Sort
			{
				get { return m_Rules.Sort; }
			}

			#endregion ISortDataGridColumn members

			#region localization
			protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
			{
				var element = base.GenerateEditingElement(cell, dataItem);
				// The text column's copied Binding on the editing element now resolves against the
				// converted value instead of the raw row item.
				return m_Rules.SetDataContext(element, dataItem, m_Rowdataitem2RowModels);
			}
			#endregion localization

			#region createElement
			protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
			{
				// The display element is bound the same way as the editing element.
				return m_Rules.GetCreateElement(() => m_Rules.SetDataContext((FrameworkElement)base.GenerateElement(cell, dataItem), dataItem, m_Rowdataitem2RowModels));
			}
			#endregion createElement
		}

		private class MyDataGridCheckBoxColumn
			: DataGridCheckBoxColumn
			, IFilterDataGridColumn
			, ISortDataGridColumn
		{
			public MyDataGridCheckBoxColumn(ResourceColumnDataGridRules rules, Func<object, Tuple<object, IViewModel>> rowdataitem2RowModels)
			{
				m_Rules = rules;
				m_Rowdataitem2RowModels = rowdataitem2RowModels;
			}

			private ResourceColumnDataGridRules m_Rules;
			private Func<object, Tuple<object, IViewModel>> m_Rowdataitem2RowModels;

			#region IFilterDataGridColumn members

			public FilterBase Filter
			{
				get { return m_Rules.Filter; }
			}

			#endregion IFilterDataGridColumn members

			#region ISortDataGridColumn members

			public SortBase Sort
			{
				get { return m_Rules.Sort; }
			}

			#endregion ISortDataGridColumn members

			#region localization
			protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
			{
				var element = base.GenerateEditingElement(cell, dataItem);
				// The check box's copied Binding likewise resolves against the converted value.
				return m_Rules.SetDataContext(element, dataItem, m_Rowdataitem2RowModels);
			}
			#endregion localization

			#region createElement
			protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
			{
				return m_Rules.GetCreateElement(() => m_Rules.SetDataContext((FrameworkElement)base.GenerateElement(cell, dataItem), dataItem, m_Rowdataitem2RowModels));
			}
			#endregion createElement
		}

		#endregion implementation of sort&filter interfaces
	}
}
