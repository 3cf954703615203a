/*
 * A grid row presenter with its own default style key. It raises an internal TemplateAppliedEvent
 * after its template is applied, after its visual parent or visual children change, and when
 * Columns is set to a non-null value. These are the moments when the row's cells, and any expander
 * among them, may have been created or replaced.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RALROVO.Controls.Wpf
{
	public class TreeListViewRowPresenter : GridViewRowPresenter
	{
		static TreeListViewRowPresenter()
		{
			// Points the default style lookup at this type, so a theme style keyed by this type
			// applies instead of the base presenter's style.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
				typeof(TreeListViewRowPresenter), new FrameworkPropertyMetadata(typeof(TreeListViewRowPresenter)));
		}

    internal event EventHandler TemplateAppliedEvent;

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      if (TemplateAppliedEvent != null)
      {
        // The event is raised with null event arguments, so handlers must not read them.
        TemplateAppliedEvent(this, null);
      }
    }
    protected override void OnVisualParentChanged(DependencyObject oldParent)
    {
      base.OnVisualParentChanged(oldParent);
      if (TemplateAppliedEvent != null)
      {
        TemplateAppliedEvent(this, null);
      }
    }
	public override void BeginInit()
	{
		base.BeginInit();
	}
    protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
    {
      base.OnVisualChildrenChanged(visualAdded, visualRemoved);
      if (TemplateAppliedEvent != null)
      {
        TemplateAppliedEvent(this, null);
      }
    }

	protected override void OnPreviewKeyDown(KeyEventArgs e)
	{
		base.OnPreviewKeyDown(e);
	}

  protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
  {
    base.OnPropertyChanged(e);
    // Only a non-null Columns value raises the event; clearing Columns does not.
    if (e.Property == GridViewRowPresenterBase.ColumnsProperty)
    {
      if (e.NewValue != null)
      {
        if (TemplateAppliedEvent != null)
        {
          TemplateAppliedEvent(this, null);
        }
      }
    }
  }
}

}
