using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

// A helper extension to dynamically keyboard focus to the first focusable child of an element.
// Use for designation of keyboard focus within a document window.
//	FocusManager.FocusedElement="{local:FirstFocusableElement}"

namespace RALROVO.Controls.Wpf
{
	public class FirstFocusableElementExtension : MarkupExtension
	{
		public bool OneTime
		{
			get;
			set;
		}

		public FirstFocusableElementExtension()
		{
			OneTime = true;
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// In the designer no focus is wired up and the property gets null.
			if ((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
			{
				return null;
			}

			IProvideValueTarget pvt = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
			if (pvt != null)
			{
				FrameworkElement fe = pvt.TargetObject as FrameworkElement;
				object targetProperty = pvt.TargetProperty;
				if (fe != null)
				{
					// Before Loaded the visual tree may not exist yet, so the search is put off
					// until the element loads.
					if (!fe.IsLoaded)
					{
						// element is not loaded, loaded event needs to be hooked up
						RoutedEventHandler deferredFocusHookup = null;
						deferredFocusHookup = delegate(object target, RoutedEventArgs args)
						{
							// A hidden element is skipped, and the handler stays attached for a
							// later Loaded.
							if (!fe.IsVisible) return;
							// when the main document window loads
							// find the first focusable child of the window
							// i.e. an element that is both visible and focusable

							IInputElement leafFocusableChild = GetLeafFocusableChild(fe);

							// FocusedElement is not set directly; calling Focus gives the leaf
							// element keyboard focus instead.
							if (targetProperty is DependencyProperty)
							{
								if (targetProperty == FocusManager.FocusedElementProperty)
								{
									if (leafFocusableChild != null)
										leafFocusableChild.Focus();
								}
								else
								{
									fe.SetValue((DependencyProperty)targetProperty, leafFocusableChild);
								}
							}
							else if (targetProperty is System.Reflection.PropertyInfo)
							{
								((System.Reflection.PropertyInfo)targetProperty).SetValue(fe, leafFocusableChild, null);
							}

							// With OneTime false the search runs again on every later Loaded, e.g.
							// each time a tab is re-shown.
							if (OneTime)
							{
								fe.Loaded -= deferredFocusHookup;
							}
						};
						fe.Loaded += deferredFocusHookup;
					}
					else
					{
						return GetLeafFocusableChild(fe);
					}
				}
			}

			// A deferred target first gets null and receives the real value once Loaded fires.
			return null;
		}

		private static IInputElement GetLeafFocusableChild(IInputElement fe)
		{
			IInputElement firstFocusable = VisualTreeHelpers.GetFirstFocusableChild(fe);

			// Descends to the deepest first-focusable element, e.g. window to panel to TextBox,
			// returning the TextBox; returns null when there is none.
			for (IInputElement aFocusable = firstFocusable; aFocusable != null; aFocusable = VisualTreeHelpers.GetFirstFocusableChild(aFocusable))
			{
				firstFocusable = aFocusable;
			}
			return firstFocusable;
		}
	}
}
