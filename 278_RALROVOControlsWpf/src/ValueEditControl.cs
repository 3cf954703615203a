/*
 * Concrete double and single edit controls built on the generic ValueEditControl, each passing its
 * own string converter to the base.
 */
using System;
using System.Windows;

namespace RALROVO.Controls.Wpf
{
	public class DoubleValueEditControl : ValueEditControl<Double>
	{
		#region Static CTOR

		/// <summary>
		/// Overriding DefaultStyleKey makes WPF look up a theme style keyed by this exact type
		/// instead of the base control's.
		/// </summary>
		static DoubleValueEditControl() {
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DoubleValueEditControl), new FrameworkPropertyMetadata(typeof(DoubleValueEditControl)));
		} 
		
		#endregion

		#region CTOR

		public DoubleValueEditControl() : base(new StringDoubleConverter()) { }
		
		#endregion

	}

	public class SingleValueEditControl : ValueEditControl<Single>
	{
		#region Static CTOR

		static SingleValueEditControl() {
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SingleValueEditControl), new FrameworkPropertyMetadata(typeof(SingleValueEditControl)));
		} 
		
		#endregion

		#region CTOR

		/// <summary>
		/// Same pattern as the double control, using a Single converter.
		/// </summary>
		public SingleValueEditControl() : base(new StringSingleConverter()) { }
		
		#endregion
	}
}
