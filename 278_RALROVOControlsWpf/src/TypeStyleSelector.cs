using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace RALROVO.Controls.Wpf {
	/// <summary>
	/// As with TypeDataTemplateSelector, pairs written inside the element in XAML are added to the
	/// list the getter returns.
	/// </summary>
	[ContentProperty("TypeStyleList")]
	public class TypeStyleSelector : StyleSelector
	{
		#region Members

		private List<TypeStylePair> m_TypeStyleList = new List<TypeStylePair>();

		#endregion //Members

		#region Properties

		#region TypeStyleList

		/// <summary>
		/// Returns the list of Type-Style pairs.
		/// </summary>
		public List<TypeStylePair> TypeStyleList
		{
			get { return this.m_TypeStyleList; }
		}

		#endregion //TypeStyleList

		#endregion //Properties

		#region Methods

		#region SelectStyle
		/// <summary>
		/// Uses the same exact-type, first-match-wins search as TypeDataTemplateSelector. There is
		/// no Default property here, so when no pair matches the result comes from the base
		/// StyleSelector, which returns null.
		/// </summary>
		public override Style SelectStyle(object item, DependencyObject container)
		{
			if (item != null)
			{
				Type typeToLook = item.GetType();

				foreach (TypeStylePair pair in this.TypeStyleList)
				{
					if (pair.Type == typeToLook)
					{
						// A matching pair returns its Style even if that Style is null; the search
						// stops and the base fallback is not used.
						return pair.Style;
					}
				}
			}

			// if no matches were found then just return
			// the base style if there is one
			return base.SelectStyle(item, container);
		}
		#endregion

		#endregion //Methods
	}
}
