using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace RALROVO.Controls.Wpf {
	/// <summary>
	/// The ContentProperty attribute lets XAML list pairs directly inside the selector element.
	/// Each pair is added to the list that the getter returns, which is why the property has no
	/// setter.
	/// </summary>
	[ContentProperty("TypeDataTemplateList")]
	public class TypeDataTemplateSelector : DataTemplateSelector
	{
		#region Members

		private List<TypeDataTemplatePair> m_TypeDataTemplateList = new List<TypeDataTemplatePair>();

		#endregion //Members

		#region Properties

		#region TypeDataTemplateList

		/// <summary>
		/// Returns the list of Type-DataTemplate pairs.
		/// </summary>
		public List<TypeDataTemplatePair> TypeDataTemplateList
		{
			get { return this.m_TypeDataTemplateList; }
		}

		#endregion //TypeDataTemplateList
		#region DefaultTemplate

		public DataTemplate Default { get; set; }

		#endregion //DefaultTemplate

		#endregion //Properties

		#region Methods

		#region SelectTemplate
		/// <summary>
		/// The search needs an exact type match, so a pair for a base class or an interface never
		/// applies to a derived item. Pairs are checked in list order and the first match wins, so
		/// a second pair for the same type is never reached.
		/// </summary>
		public override DataTemplate SelectTemplate(object item, DependencyObject container) {
			
			// if the item passed in is not null then get it's type
			// and find the record with the associated type in the
			// Type/DataTemplate pair list.
			if (item != null) {
				Type typeToLook = item.GetType();
				
				foreach (TypeDataTemplatePair pair in this.TypeDataTemplateList) {
					// A pair whose Type is null never equals GetType(), which is never null, so it
					// can never match.
					if (pair.Type == typeToLook) {
						// A matching pair returns its DataTemplate even when that template is
						// null; Default is not tried after a match.
						return pair.DataTemplate;
					}
				}
			}

			// if no matches were found then just return
			// the default template if there is one
			if (this.Default!=null) {
				return this.Default;
			} else {
				// Used only when no pair matched and Default is null. The base
				// DataTemplateSelector returns null here, and WPF then applies its own template
				// lookup.
				return base.SelectTemplate(item, container);
			}
		}
		#endregion

		#endregion //Methods
	}
}
