/*
 * Attaches decoration view models to a target from SimpleDecorationRules found in its definition
 * metadata. GetDecorations builds the views on first call, gives each view its rule and caches the
 * result on the target. A rule may supply a visibility predicate and a sensitivity hook. The hook
 * receives the view's Refresh method, so outside changes can trigger re-evaluation of Visibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views
{
	public static class SimpleDecoration
	{
		/// <summary>
		/// An attached property used as a per-target cache of built decoration views.
		/// </summary>
		static PropertyDefinitionBase<IEnumerable<SimpleDecorationView>> DecorationsProperty = 
			new SimplePropertyDefinition<IEnumerable<SimpleDecorationView>>("SimpleDecoration.Decorations", null, null, false, false);

		static DefinitionManager m_Definition = DefinitionManager.Current;

		public static IEnumerable<SimpleDecorationView> GetDecorations(object target)
		{
			IEnumerable<SimpleDecorationView> decorations = DecorationsProperty.Get(target);
			// Only a null cache triggers a build. An empty array is cached too and is not rebuilt.
			if (decorations == null)
			{
				decorations = m_Definition.GetDefinition(target).Metadata[typeof(SimpleDecorationRules).ToString()]
					.OfType<SimpleDecorationRules>()
					.Select(rule =>
					        	{
					        		SimpleDecorationView view = rule.DecorationGenerator(target);
					        		view.SetRules(rule);
					        		return view;
					        	}).ToArray();
				DecorationsProperty.Set(target, decorations);
			}
			return decorations;
		}
	}


	public sealed class SimpleDecorationRules : IDefinitionChunk
	{
		/// <summary>
		/// Called with a refresh callback; the returned IDisposable is kept as the view's
		/// registration.
		/// </summary>
		public Func<Action, IDisposable> Sensitivity;
		public Func<bool> VisibilityPredicate;
		public Func<object, SimpleDecorationView> DecorationGenerator;
	}

	public abstract class SimpleDecorationView : ModelViewModel<object>
	{
		Func<bool> m_VisibilityPredicate;
		Func<Action, IDisposable> m_Sensitivity;
		IDisposable m_SensorRegistration;

		public System.Windows.Visibility Visibility
		{
			get
			{
				// Requires SetRules to have run first, since the predicate field is set only
				// there. A false result gives Hidden, which still reserves layout space.
				if (m_VisibilityPredicate())
					return System.Windows.Visibility.Visible;
				else
					return System.Windows.Visibility.Hidden;
			}
		}

		public SimpleDecorationView(object target)
			:base("decoration", target)
		{}

		protected internal virtual void Refresh()
		{
			RaisePropertyChanged("Visibility");
		}

		/// <summary>
		/// A missing predicate defaults to always visible. The sensitivity hook, when present, is
		/// called once here with Refresh.
		/// </summary>
		internal void SetRules(SimpleDecorationRules rules)
		{
			m_Sensitivity = rules.Sensitivity;
			m_VisibilityPredicate = rules.VisibilityPredicate ?? (() => true);
			if (m_Sensitivity != null)
			{
				m_SensorRegistration = m_Sensitivity(Refresh);
			}
		}
	}
}
