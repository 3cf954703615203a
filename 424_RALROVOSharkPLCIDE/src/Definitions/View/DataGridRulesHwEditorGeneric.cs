/*
 * Builds per-column helpers for the hardware editor's data grid: a subscription that fires when
 * the enclosing channel's communication protocol changes, and, in ParametersHelpers, value views,
 * cell formatters, filters and sorts that read one property from a row's data point parameters.
 * The formatter, filters and sorts resolve a row through GetDataPointParameters, which yields the
 * parameters only when the row has a data point whose role matches the requested one, and
 * CreateValueView applies the same role test itself. CreateFilter and CreateSort choose a private
 * generic builder by the property's value type and call it by reflection through cached MethodInfo
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.ValueEditors.Base;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.HwEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
	[SuppressMessage("ReSharper", "UnusedMember.Global")]
	public static partial class DataGridRulesHwEditorGeneric
	{
		/// <summary>
		/// Returns null when the target is not an HwEditor, has no root node, or no "channel" node
		/// is found among the root node and its parents, so callers must accept a null
		/// subscription; otherwise the returned handle comes from the channel's property-changed
		/// registration, filtered to CommunicationProtocol.
		/// </summary>
		public static IDisposable CreateOnProtocolChangedSensitivity(object target, Action sensitivityAction)
		{
			if (target is HwEditor editor && editor.RootNode != null)
			{
				var channel = editor.RootNode.ParentsAndSelfFirstOrDefault("channel");
				if (channel != null)
					return channel.AddPropertyChangedHandler(_ => sensitivityAction(),
						ChannelProperties.CommunicationProtocol.Name);
			}

			return null;
		}

		public static partial class ParametersHelpers
		{
			/// <summary>
			/// The private builders are looked up by name, so renaming one leaves its field null
			/// and MakeGenericMethod on it would then fail.
			/// </summary>
			private static readonly MethodInfo m_CreateNullableEqualFilter =
				typeof(ParametersHelpers).GetMethod("CreateNullableEqualFilter", BindingFlags.Static | BindingFlags.NonPublic);

			private static readonly MethodInfo m_CreateEqualFilter =
			  typeof(ParametersHelpers).GetMethod("CreateEqualFilter", BindingFlags.Static | BindingFlags.NonPublic);
			private static readonly MethodInfo m_CreateRangeFilter =
			  typeof(ParametersHelpers).GetMethod("CreateRangeFilter", BindingFlags.Static | BindingFlags.NonPublic);
			private static readonly MethodInfo m_CreateNullableRangeFilter = typeof(ParametersHelpers)
				.GetMethod("CreateNullableRangeFilter", BindingFlags.Static | BindingFlags.NonPublic);
			private static readonly MethodInfo m_CreateEnumEqualFilter = typeof(ParametersHelpers).
				GetMethod("CreateEnumEqualFilter", BindingFlags.Static | BindingFlags.NonPublic);
			/// <summary>
			/// Filters for the generic overload so the lookup lands on CreateSort&lt;T&gt; and not
			/// the public non-generic CreateSort.
			/// </summary>
			private static readonly MethodInfo m_CreateSort =
				typeof(ParametersHelpers).GetMethods(BindingFlags.Static | BindingFlags.NonPublic).First(m => m.Name.Equals("CreateSort") && m.IsGenericMethod);
			/// <summary>
			/// Types in this set are routed by CreateFilter to equality filters, the nullable forms
			/// to the nullable variant.
			/// </summary>
			private static readonly HashSet<Type> m_NumericalTypes = new HashSet<Type> {
							typeof (byte)               , typeof (byte?)   ,
							typeof (ushort)             , typeof (ushort?) ,
							typeof (uint)               , typeof (uint?)   ,
							typeof (ulong)              , typeof (ulong?)  ,
							typeof (sbyte)              , typeof (sbyte?)  ,
							typeof (short)              , typeof (short?)  ,
							typeof (int)                , typeof (int?)    ,
							typeof (long)               , typeof (long?)   ,
							typeof (float)              , typeof (float?)  ,
							typeof (double)             , typeof (double?)
						};
			/// <summary>
			/// The default argument is default(DataPointRole), the enum's zero value, not null, so
			/// omitting it restricts matches to that role; pass null explicitly to accept any role.
			/// Any failed step (no data point, other role, no parameters, property not defined for
			/// them) yields UndefinedValueView.Instance.
			/// </summary>
			public static ApplicationModel.IViewModel CreateValueView(object rowModel, PropertyDefinitionBase property, DataPointRole? dataOrAttribute = default(DataPointRole))
			{
				if (GetDataPoint(rowModel) is { } dataPoint)
				{
					if (dataOrAttribute == null || dataOrAttribute.Value == DataPointProperties.RoleProperty.Get(dataPoint))
					{
						var dataPointParameters = DataPointProperties.DataPointParameters.Get(dataPoint);
						if (dataPointParameters != null && property.IsDefinedFor(dataPointParameters))
							return ValueView.Create(dataPointParameters, property);
					}
				}
				return UndefinedValueView.Instance;
			}

			/// <summary>
			/// Returns a closure that resolves the row on each call; it gives null when the row has
			/// no matching parameters or the property value is null, otherwise the value's
			/// localized text.
			/// </summary>
			public static Func<object, string> CreateCellStringFormatter(PropertyDefinitionBase property, DataPointRole? dataOrAttribute = default(DataPointRole)) => t =>
			{
				if (GetDataPointParameters(t, dataOrAttribute) is { } dataPointParameters)
				{
					if (property.Get(dataPointParameters) is { } value)
						return value.GetLocalized();
				}

				return null;
			};

			/// <summary>
			/// Checks run in order: numeric, string, bool, bool?, enum, and anything else returns
			/// null. For int? the nullable branch invokes CreateNullableEqualFilter&lt;int&gt;; the
			/// property passed must be a PropertyDefinitionBase of the matching generic type, or
			/// Invoke fails. A nullable enum is not IsEnum, so it falls through to null.
			/// </summary>
			public static FilterBase CreateFilter(PropertyDefinitionBase property, DataPointRole? dataOrAttribute = default(DataPointRole))
			{
				var type = property.PropertyValueType;
				if (m_NumericalTypes.Contains(type))
				{
					if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
						return (FilterBase)m_CreateNullableEqualFilter.MakeGenericMethod(type.GenericTypeArguments[0])
							.Invoke(null, new object[] { property, dataOrAttribute });

					return (FilterBase)m_CreateEqualFilter.MakeGenericMethod(type).Invoke(null, new object[] { property, dataOrAttribute });
				}

				if (type.Equals(typeof(string)))
					return ContainFilter.Create<string>(
						target =>
						{
							// The second tuple item is true only when parameters were found for
							// the row.
							if (GetDataPointParameters(target, dataOrAttribute) is { } dataPointParameters)
								return (property.Get(dataPointParameters) as string, true);
							return default;
						});
				if (type.Equals(typeof(bool)))
					return EqualFilter.Create<bool>(target =>
					{
						if (GetDataPointParameters(target, dataOrAttribute) is { } dataPointParameters)
							return ((bool)property.Get(dataPointParameters), true);

						return (false, false);
					});
				if (type.Equals(typeof(bool?)))
					return EqualFilter.Create<bool>(target =>
					{
						if (GetDataPointParameters(target, dataOrAttribute) is { } dataPointParameters)
							return ((bool?)property.Get(dataPointParameters), true);

						return (default(bool?), false);
					});
				if (type.IsEnum)
				{
					return (FilterBase)m_CreateEnumEqualFilter.MakeGenericMethod(type)
						.Invoke(null, new object[] { property, dataOrAttribute });
				}

				return null;
			}

			/// <summary>
			/// The closure yields the default tuple, with false as its flag, when the row has no
			/// matching parameters.
			/// </summary>
			private static FilterBase CreateEqualFilter<T>(PropertyDefinitionBase<T> property, DataPointRole? role)
				where T : struct, IEquatable<T>
			{
				return EqualFilter.Create<T>(target =>
				{
					if (GetDataPointParameters(target, role) is { } dataPointParameters)
						return (property.Get(dataPointParameters), true);
					return default;
				});
			}

			/// <summary>
			/// Uses the underlying T for the filter while reading a T? value, returning (null,
			/// false) for unresolved rows.
			/// </summary>
			private static FilterBase CreateNullableEqualFilter<T>(PropertyDefinitionBase<T?> property, DataPointRole? role)
				where T : struct, IEquatable<T>
			{
				return EqualFilter.Create<T>(target =>
				{
					if (GetDataPointParameters(target, role) is { } dataPointParameters)
						return (property.Get(dataPointParameters), true);
					return (default(T?), false);
				});
			}

			private static FilterBase CreateRangeFilter<T>(PropertyDefinitionBase<T> property, DataPointRole? role)
				where T : struct, IComparable<T>
			{
				return RangeFilter.Create<T>(target =>
				{
					if (GetDataPointParameters(target, role) is { } dataPointParameters)
						return (property.Get(dataPointParameters), true);
					return default;
				});
			}

			private static FilterBase CreateNullableRangeFilter<T>(PropertyDefinitionBase<T?> property, DataPointRole? role)
				where T : struct, IComparable<T>
			{
				return RangeFilter.Create<T>(target =>
				{
					if (GetDataPointParameters(target, role) is { } dataPointParameters)
						return (property.Get(dataPointParameters), true);
					return (default(T?), false);
				});
			}

			/// <summary>
			/// Pairs the value getter with a fresh EnumeratedFilterValue&lt;T&gt; for the enum's
			/// filter state.
			/// </summary>
			private static FilterBase CreateEnumEqualFilter<T>(PropertyDefinitionBase<T> property, DataPointRole? role)
				where T : struct
			{
				return new EnumEqualFilter<T>(target =>
				{
					if (GetDataPointParameters(target, role) is { } dataPointParameters)
						return (property.Get(dataPointParameters), true);
					return default;
				},
					new EnumeratedFilterValue<T>());
			}

			/// <summary>
			/// A sort is built only if the value type implements IComparable of itself: int
			/// qualifies and gives CreateSort&lt;int&gt;, while int? implements no interfaces, so
			/// nullable columns get null and no sort.
			/// </summary>
			public static SortBase CreateSort(PropertyDefinitionBase property, DataPointRole? dataOrAttribute = default(DataPointRole))
			{
				var valueType = property.PropertyValueType;
				if (valueType.GetInterfaces().FirstOrDefault(t =>
						t.IsGenericType && t.GetGenericTypeDefinition().Equals(typeof(IComparable<>)) &&
						t.GenericTypeArguments[0].Equals(valueType)) != null)
					return (SortBase)m_CreateSort.MakeGenericMethod(property.PropertyValueType)
							.Invoke(null, new object[] { property, dataOrAttribute });

				return null;
			}

			private static SortBase CreateSort<T>(PropertyDefinitionBase<T> property, DataPointRole? role)
				where T : System.IComparable<T>
				=> Sort.Create<T>(target =>
				{
					if (GetDataPointParameters(target, role) is { } dataPointParameters)
						return (property.Get(dataPointParameters), true);
					return default;
				});

			/// <summary>
			/// A null role accepts any data point; otherwise the data point's role must equal it,
			/// else null is returned.
			/// </summary>
			private static DataPointParameters GetDataPointParameters(object target, DataPointRole? role)
			{
				if (GetDataPoint(target) is { } dataPoint)
				{
					if ((role == null || DataPointProperties.RoleProperty.Get(dataPoint) == role))
						return DataPointProperties.DataPointParameters.Get(dataPoint);
				}
				return null;
			}
		}
	}
}
