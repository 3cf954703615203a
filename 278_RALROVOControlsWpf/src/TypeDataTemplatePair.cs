/*
 * Pairs a type with a DataTemplate; the template selector returns the template of the first listed
 * pair whose Type exactly equals the item's runtime type.
 */
using System;
using System.Windows;

namespace RALROVO.Controls.Wpf {
	#region Classes

	public class TypeDataTemplatePair {
		#region Properties

		#region PROPERTY: Type
		private Type m_Type;
		public Type Type {
			get { return this.m_Type; }
			set { this.m_Type = value; }
		}
		#endregion //Type

		#region PROPERTY: DataTemplate
		/// <summary>
		/// On a match this template is returned even when null, so Default is not used.
		/// </summary>
		private DataTemplate m_DataTemplate;
		public DataTemplate DataTemplate {
			get { return this.m_DataTemplate; }
			set { this.m_DataTemplate = value; }
		}
		#endregion //DataTemplate

		#endregion

	}

	#endregion //Classes
}
