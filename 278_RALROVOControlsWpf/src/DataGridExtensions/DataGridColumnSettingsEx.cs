/*
 * Holds one DataGrid column's saved layout: key, position, width, visibility, sort order and
 * direction, and a typed filter value. The constructor captures these from a live column, WriteTo
 * and ReadFrom store them as attributes, and Update applies them back, limited by a feature mask.
 * Filter values go through reflection: the filter's base-type chain is searched for a closed
 * ValueFilterBase<T>, and the generic static helper of the same name is invoked with that T. Sort
 * and filter data are only read and applied for visible columns.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Controls.Wpf.DataGridExtensions
{
	public class DataGridColumnSettingsEx : IRalrovoSerializable
	{
		/// <summary>
		/// All eight names are used as attributes under XML_NAMESPACE by both ReadFrom and WriteTo,
		/// including those prefixed ELEMENT.
		/// </summary>
		public const string XML_ATTRIBUTE_Key = "key";
		public const string XML_ATTRIBUTE_position = "position";
		public const string XML_ATTRIBUTE_width = "width";
		public const string XML_ELEMENT_visibility = "visibility";
		public const string XML_ATTRIBUTE_sortOrder = "sortOrder";
		public const string XML_ELEMENT_sortDirection = "sortDirection";
		public const string XML_ELEMENT_type = "valueType";
		public const string XML_ELEMENT_filterValue = "filterValue";

		private const string XML_NAMESPACE = "http://schemas.vendor.example/shark-ide-2";

		#region Private Members
		private string m_Key;

		/// <summary>
		/// A value of 0 means unsorted. ReadFrom keeps SortOrder and SortDirection paired, so one
		/// is never set without the other.
		/// </summary>
		private int m_SortOrder;
		private ListSortDirection? m_SortDirection;
		/// <summary>
		/// Null means no width is stored. ReadFrom also turns Auto into null, so Update leaves such
		/// a column's width alone.
		/// </summary>
		private DataGridLength? m_Width;
		private Visibility m_Visibility;
		/// <summary>
		/// Set together with FilterValue. This is the T of the filter's ValueFilterBase&lt;T&gt;,
		/// and ReadFrom clears it when no value could be parsed.
		/// </summary>
		private Type m_Type;
		private object m_FilterValue;
		private int? m_Position;

		/// <summary>
		/// A single converter is shared by all instances and built on first use.
		/// </summary>
		private static readonly Lazy<DataGridLengthConverter> m_DataGridLengthConverter =
			new Lazy<DataGridLengthConverter>(() => new DataGridLengthConverter());
		#endregion // Private Members

		#region Public Properties
		public string Key
		{
			get { return m_Key; }
			set { m_Key = value; }
		}

		public int SortOrder
		{
			get { return m_SortOrder; }
			set { m_SortOrder = value; }
		}

		public ListSortDirection? SortDirection
		{
			get { return m_SortDirection; }
			set { m_SortDirection = value; }
		}

		public DataGridLength? Width
		{
			get { return m_Width; }
			set { m_Width = value; }
		}

		public Visibility Visibility
		{
			get { return m_Visibility; }
			set { m_Visibility = value; }
		}

		public Type Type
		{
			get { return m_Type; }
			set { m_Type = value; }
		}

		public object FilterValue
		{
			get { return m_FilterValue; }
			set { m_FilterValue = value; }
		}

		public int? Position
		{
			get { return m_Position; }
			set { m_Position = value; }
		}
		#endregion // Public Properties

		#region Constructor & Destructor 
		public DataGridColumnSettingsEx() { }

		/// <summary>
		/// Initializes a new instance from the native <see cref="DataGridColumn"/>.
		/// </summary>
		/// <param name="dataGridColumn">The <see cref="DataGridColumn"/> with the values to read.</param>
		/// <param name="key">If supplied, this is the key to the column.</param>
		public DataGridColumnSettingsEx(DataGridColumn dataGridColumn, string key = null)
		{
			// Sort data is captured only when the column has a Sort object. The direction comes
			// from the column itself and the order from the Sort.
			if (dataGridColumn is ISortDataGridColumn) {
				SortBase sort = ((ISortDataGridColumn)dataGridColumn).Sort;
				if (sort != null) {
					SortOrder = sort.SortOrder;
					SortDirection = dataGridColumn.SortDirection;
				}
			}

			Width = dataGridColumn.Width;
			Visibility = dataGridColumn.Visibility;

			if (dataGridColumn is IFilterDataGridColumn) {
				WriteFilterData(((IFilterDataGridColumn)dataGridColumn).Filter);
			}

			m_Key = key;
		}
		#endregion // Constructor & Destructor 

		#region Private Methods
		/// <summary>
		/// Stops at the first closed ValueFilterBase&lt;T&gt; in the chain. If
		/// WriteFilterValue&lt;T&gt; returns true the captured values are kept; otherwise, and for
		/// a null filter or no match, Type and FilterValue are cleared.
		/// </summary>
		private void WriteFilterData(FilterBase filter)
		{
			if (filter != null) {
				Type type;
				for (type = filter.GetType(); type != null; type = type.BaseType) {
					if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(ValueFilterBase<>))
						continue;

					var typeArgs = type.GetGenericArguments();
					// The helper is found by its name and by being generic, so renaming
					// WriteFilterValue makes First() throw InvalidOperationException.
					if (!(bool)typeof(DataGridColumnSettingsEx).GetMethods(System.Reflection.BindingFlags.Static |
						System.Reflection.BindingFlags.NonPublic).Where(
							x => x.Name == "WriteFilterValue" && x.IsGenericMethod).First().MakeGenericMethod(typeArgs).Invoke(
							null, new object[] { filter as IValueFilterBase, this })
					)
						break;

					return;
				}
			}

			Type = null;
			FilterValue = null;
		}

		/// <summary>
		/// Returns false when the filter is not a ValueFilterBase&lt;T&gt;, has no FilterValue, or
		/// holds an invalid UIValue. Only a valid value is copied, together with typeof(T).
		/// </summary>
		private static bool WriteFilterValue<T>(IValueFilterBase input, DataGridColumnSettingsEx settings)
		{
			ValueFilterBase<T> filter = input as ValueFilterBase<T>;
			if (filter == null)
				return false;

			var value = filter.FilterValue;
			if (value == null)
				return false;

			UIValue<T> val = value.Value;
			if (!val.IsValid)
				return false;

			settings.FilterValue = val.Value;
			settings.Type = typeof(T);
			return true;
		}

		/// <summary>
		/// Unlike WriteFilterData, this does nothing when no ValueFilterBase&lt;T&gt; is found in
		/// the chain.
		/// </summary>
		private void UpdateFilterData(FilterBase filter)
		{
			if (filter != null) {
				Type type;
				for (type = filter.GetType(); type != null; type = type.BaseType) {
					if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(ValueFilterBase<>))
						continue;

					var typeArgs = type.GetGenericArguments();
					// BindingFlags.Static together with IsGenericMethod selects the static generic
					// overload, not this instance method.
					typeof(DataGridColumnSettingsEx).GetMethods(System.Reflection.BindingFlags.Static |
						System.Reflection.BindingFlags.NonPublic).Where(
							x => x.Name == "UpdateFilterData" && x.IsGenericMethod).First().MakeGenericMethod(typeArgs).Invoke(
							null, new object[] { filter as IValueFilterBase, this });
					return;
				}
			}
		}

		private static void UpdateFilterData<T>(IValueFilterBase input, DataGridColumnSettingsEx settings)
		{
			ValueFilterBase<T> filter = input as ValueFilterBase<T>;
			if (filter == null)
				return;

			object filterValue = settings.FilterValue;
			Type settingsType = settings.Type;

			// With no stored type, a valid filter value is reset to an empty UIValue, which clears
			// a filter the user had set.
			if (settingsType == null) {
				if (filter.FilterValue.Value.IsValid) {
					filter.FilterValue.Value = new UIValue<T>();
				}
			} else {
				// When the stored type differs from T, the filter is left untouched.
				if (typeof(T) == settingsType) {
					if (filterValue == null || !typeof(T).IsAssignableFrom(filterValue.GetType())) {
						if (filter.FilterValue.Value.IsValid) {
							filter.FilterValue.Value = new UIValue<T>();
							return;
						}
					} else {
						// The stored value is cast to T and becomes a valid UIValue, which
						// restores the saved filter.
						filter.FilterValue.Value = new UIValue<T>((T)filterValue, filterValue, true);
					}
				}
			}
		}
		#endregion // Private Methods

		#region Public Methods
		/// <summary>
		/// Applies every feature and returns true only when a sort order and direction were
		/// applied.
		/// </summary>
		public bool Update(DataGridColumn dataGridColumn)
		{
			return Update(dataGridColumn, DataGridSettingsFeatures.All).HasFlag(DataGridSettingsFeatures.ColumnSort);
		}

		/// <summary>
		/// Applies the stored layout to the column, limited to the given features. Reports
		/// ColumnSort when a visible column was given a positive sort order and a direction, and
		/// ColumnFilter when a filter was updated from the stored value.
		/// </summary>
		public DataGridSettingsFeatures Update(DataGridColumn dataGridColumn, DataGridSettingsFeatures features)
		{
			var applied = DataGridSettingsFeatures.None;
			ISortDataGridColumn dataGridSortColumn = dataGridColumn as ISortDataGridColumn;
			IFilterDataGridColumn dataGridFilterColumn = dataGridColumn as IFilterDataGridColumn;

			// A hidden column skips sort and filter, but width and visibility below still apply.
			if (Visibility == Visibility.Visible) {
				if (dataGridSortColumn != null && features.HasFlag(DataGridSettingsFeatures.ColumnSort)) {
					var sort = dataGridSortColumn.Sort;
					if (sort != null) {
						sort.SortDirection = SortDirection;
						sort.SortOrder = SortOrder;
						// Stored values are always written to the Sort. The flag is set only when
						// the order is positive and a direction is present, e.g. order 2 with
						// Ascending, but not order 0.
						if (sort.SortOrder > 0 &&
							sort.SortDirection != null) {
							applied |= DataGridSettingsFeatures.ColumnSort;
						}
					}
				}

				if (dataGridFilterColumn != null && features.HasFlag(DataGridSettingsFeatures.ColumnFilter)) {
					UpdateFilterData(dataGridFilterColumn.Filter);
					// The flag is set whenever a visible filter column has the feature enabled,
					// even if UpdateFilterData changed nothing.
					applied |= DataGridSettingsFeatures.ColumnFilter;
				}
			}

			if (Width != null && features.HasFlag(DataGridSettingsFeatures.ColumnWidth)) {
				dataGridColumn.Width = Width.Value;
			}

			if (features.HasFlag(DataGridSettingsFeatures.ColumnVisibility))
				dataGridColumn.Visibility = Visibility;
			return applied;
		}
		#endregion // Public Methods

		#region IRalrovoSerializable implementation
		public string DefaultName { get { return GetType().Name; } }

		public void ReadFrom(IReader reader)
		{
			Key = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_Key, (string)null);
			Position = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_position, (int?)null);

			string widthStr = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_width, (string)null);
			if (widthStr != null) {
				// Parsed in the invariant format that WriteTo produces with
				// ConvertToInvariantString.
				Width = m_DataGridLengthConverter.Value.ConvertFromInvariantString(widthStr) as DataGridLength?;
			}

			if (Width == null || Width == DataGridLength.Auto) {
				Width = null;
			}

			Visibility visibility;
			string visibilityStr = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ELEMENT_visibility, (string)null);
			// A missing or unparsable value leaves Visibility unchanged, which on a new instance
			// is Visible, the enum default.
			if (visibilityStr != null && Enum.TryParse(visibilityStr, out visibility)) {
				Visibility = visibility;
			}

			// WriteTo writes sort and filter data whatever the visibility, but this block drops
			// that data when reading a hidden column.
			if (Visibility == Visibility.Visible) {
				SortOrder = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_sortOrder, 0);
				string sortDirectionStr = reader.ReadValueAsAttribute(
					XML_NAMESPACE, XML_ELEMENT_sortDirection, (string)null);
				ListSortDirection sortDirection;
				if (sortDirectionStr != null && Enum.TryParse(sortDirectionStr, out sortDirection)) {
					SortDirection = sortDirection;
				}

				// An order of 3 without a direction becomes 0, and a direction with order 0
				// becomes null.
				if (SortOrder != 0 && SortDirection == null)
					SortOrder = 0;
				if (SortDirection != null && SortOrder == 0)
					SortDirection = null;

				string typenameValue = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ELEMENT_type, string.Empty);
				if (!string.IsNullOrEmpty(typenameValue)) {
					// When the type name does not resolve, Type.GetType returns null and the
					// filter value is skipped.
					Type = Type.GetType(typenameValue.GetNameWithAssemblyName());
					if (Type != null) {
						string filterValueStr = reader.ReadValueAsAttribute(
							XML_NAMESPACE, XML_ELEMENT_filterValue, (string)null);

						if (filterValueStr != null) {
							// At most one branch matches the type. bool.Parse and Enum.Parse throw
							// on bad text, while the numeric and date branches use TryParse and
							// leave FilterValue null.
							if (Type == typeof(bool)) {
								FilterValue = bool.Parse(filterValueStr);
							}
							if (Type.BaseType == typeof(Enum)) {
								FilterValue = Enum.Parse(Type, filterValueStr);
							}
							if (Type == typeof(string)) {
								FilterValue = filterValueStr;
							}

							if (Type == typeof(int) || Type == typeof(short)) {
								int parsedValue;
								if (int.TryParse(filterValueStr, out parsedValue)) {
									// A short is parsed as an int and then cast, so FilterValue
									// matches the exact stored Type.
									FilterValue = Type == typeof(short) ? (object)(short)parsedValue : parsedValue;
								}
							}

							if (Type == typeof(double)) {
								double parsedValue;
								if (double.TryParse(filterValueStr, out parsedValue)) {
									FilterValue = parsedValue;
								}
							}

							// The parse uses the current culture, matching the culture-dependent
							// ToString in WriteTo.
							if (Type == typeof(DateTime)) {
								DateTime parsedValue;
								if (DateTime.TryParse(filterValueStr, out parsedValue)) {
									FilterValue = parsedValue;
								}
							}
						}

						// A type given without a parseable value is dropped, so Type and
						// FilterValue stay paired.
						if (FilterValue == null) {
							Type = null;
						}
					}
				}
			}
		}

		public System.Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

		public void WriteTo(IWriter writer)
		{
			// The key is written unconditionally, unlike the optional attributes below.
			writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_Key, Key);

			if (Position != null) {
				writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_position, Position);
			}

			// Default values are left out, and ReadFrom restores them as 0, null or Visible when
			// the attribute is absent.
			if (SortOrder > 0) {
				writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_sortOrder, SortOrder);
			}

			if (SortDirection != null) {
				writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ELEMENT_sortDirection, SortDirection.ToString());
			}

			if (Width != null && Width != DataGridLength.Auto) {
				writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_width, m_DataGridLengthConverter.Value.ConvertToInvariantString(Width));
			}
			if (Visibility != Visibility.Visible) {
				writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ELEMENT_visibility, Visibility.ToString());
			}

			if (Type != null) {
				writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ELEMENT_type, Type.NameWithAssemblyName());
			}

			// Written with ToString and read back by the type-specific parsing in ReadFrom.
			if (FilterValue != null) {
				writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ELEMENT_filterValue, FilterValue.ToString());
			}
		}
		#endregion IRalrovoSerializable implementation
	}
}
