/*
 * Declares an abstract producer of column rules for a target and an enumerated variant configured
 * by two public delegates. Rules maps a target to its column rules. Sensitivity takes a target and
 * a callback and returns a disposable subscription. MyWrapper pairs a rules collection with such a
 * subscription.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using Setters = System.Tuple<System.Action<RALROVO.ApplicationModel.View.Filtering.FilterBase>, System.Func<RALROVO.ApplicationModel.View.Filtering.FilterBase>, System.Action<RALROVO.ApplicationModel.View.Sorting.SortMode>, System.Func<RALROVO.ApplicationModel.View.Sorting.SortMode>>;

namespace RALROVO.ApplicationModel.View
{
	public abstract partial class SimpleDataGridRulesGenerator
		: IDefinitionChunk
	{
		public abstract IObservableEnumerable<SimpleDataGridColumnRules> GenerateRulesFor( object target );
	}

	public partial class EnumeratedSimpleDataGridRulesGenerator
		: SimpleDataGridRulesGenerator
	{
		/// <summary>
		/// Returns the IDisposable that ends the subscription taken for the target.
		/// </summary>
		public Func<object, System.Action, IDisposable> Sensitivity;
		public Func<object, System.Collections.Generic.IEnumerable<SimpleDataGridColumnRules>> Rules;

		#region IEnumerableWrapper + IDisposable

		private class MyWrapper
			: ObservableCollectionWrapper<SimpleDataGridColumnRules>
		{
			public IDisposable SensitivitySubscriprion;
		}

		#endregion IEnumerableWrapper + IDisposable
	}
}
