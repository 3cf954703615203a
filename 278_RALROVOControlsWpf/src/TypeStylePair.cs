/*
 * Pairs a type with a Style; the style selector uses the first listed pair whose Type exactly
 * equals the item's runtime type.
 */
using System;
using System.Windows;

namespace RALROVO.Controls.Wpf {
	#region Classes

	public class TypeStylePair {
		#region Properties

		#region PROPERTY: Type
		/// <summary>
		/// Subclasses of this type do not match.
		/// </summary>
		private Type m_Type;
		public Type Type {
			get { return this.m_Type; }
			set { this.m_Type = value; }
		}
		#endregion //Type

		#region PROPERTY: Style
		private Style m_Style;
		public Style Style {
			get { return this.m_Style; }
			set { this.m_Style = value; }
		}
		#endregion //Style

		#endregion

	}

	#endregion //Classes
}
