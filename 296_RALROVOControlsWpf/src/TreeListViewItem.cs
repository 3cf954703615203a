/*
 * A tree-view item that can lay out its row as grid columns and keeps a multi-selection flag
 * alongside the built-in highlight. Each child container it creates or accepts is bound to this
 * item's Columns and is given the same ParentView, so the column layout and the owning list pass
 * down the tree. The View property binds expansion and selection two-way to an outside object.
 * When a template is applied, the item looks for an expander, either directly in the template or
 * inside a row presenter, and binds it to Level, IsExpanded and HasItems. Drag events set flags
 * that a template can style.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace RALROVO.Controls.Wpf
{
  /// <summary>
  /// Interaction logic for TreeListViewItem
  /// </summary>
  public class TreeListViewItem : TreeViewItem
  {
        /// <summary>
        /// View Dependency Property
        /// </summary>
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register("View",
			typeof(object), typeof(TreeListViewItem),
				new FrameworkPropertyMetadata((object)null,
					new PropertyChangedCallback(
                        delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
                        {
                            // Each time View changes, IsExpanded and IsSelected are rebound
                            // two-way to the IsExpanded and IsSelected properties of the new
                            // object. This replaces earlier bindings on those properties.
                            TreeListViewItem me = d as TreeListViewItem;
                            Binding bExp = new Binding();
                            bExp.Source = e.NewValue;
                            bExp.Path = new PropertyPath("IsExpanded");
                            bExp.Mode = BindingMode.TwoWay;
                            BindingOperations.SetBinding(me, TreeListViewItem.IsExpandedProperty, bExp);
                            Binding bSel = new Binding();
                            bSel.Source = e.NewValue;
                            bSel.Path = new PropertyPath("IsSelected");
                            bSel.Mode = BindingMode.TwoWay;
                            BindingOperations.SetBinding(me, TreeListViewItem.IsSelectedProperty, bSel);
                        })
            ));
        /// <summary>
        /// View Property
        /// </summary>
        public object View
        {
  		get { return GetValue(ViewProperty); }
  		set {  SetValue(ViewProperty, value); }
        }

        /// <summary>
		/// IsDragged dependency property
		/// </summary>
		public static readonly DependencyProperty IsDraggedProperty =
			DependencyProperty.Register("IsDragged", typeof(bool), typeof(TreeListViewItem),	new PropertyMetadata(false));
		/// <summary>
		/// Gets/Sets property value associated with IsDragged dependecy property
		/// </summary>
		public bool IsDragged
		{
			get { return (bool)GetValue(IsDraggedProperty); }
			set { SetValue(IsDraggedProperty, value); }
		}

		/// <summary>
		/// IsDropTarget dependency property
		/// </summary>
		public static readonly DependencyProperty IsDropTargetProperty =
			DependencyProperty.Register("IsDropTarget", typeof(bool), typeof(TreeListViewItem), new PropertyMetadata(false));
		/// <summary>
		/// Gets/Sets property value associated with IsDropTarget dependency property
		/// </summary>
		public bool IsDropTarget
		{
			get { return (bool)GetValue(IsDropTargetProperty); }
			set { SetValue(IsDropTargetProperty, value); }
		}

		/// <summary>
		/// Set on drag enter only when the pointer is over the header part, whereas IsDropTarget is
		/// set for any drag over the item.
		/// </summary>
		public static readonly DependencyProperty IsDirectDropTargetProperty =
			DependencyProperty.Register("IsDirectDropTarget", typeof(bool), typeof(TreeListViewItem), new PropertyMetadata(false));
		/// <summary>
		/// Gets/Sets property value associated with IsDirectDropTarget dependency property
		/// </summary>
		public bool IsDirectDropTarget
		{
			get { return (bool)GetValue(IsDirectDropTargetProperty); }
			set { SetValue(IsDirectDropTargetProperty, value); }
		}

        /// <summary>
        /// Binds two-way by default, so a bound source receives the flag whenever a click or the
        /// IsSelected setter changes it.
        /// </summary>
        public static readonly DependencyProperty IsSelectedMultiProperty = DependencyProperty.Register(
			"IsSelectedMulti",
			typeof(bool),
			typeof(TreeListViewItem),
			new FrameworkPropertyMetadata(
				false,
				FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				new PropertyChangedCallback(OnIsSelectedMultiChanged)
				));

		/// <summary>
		/// Indicates that this item is also selected (as opposed to simple highlighting)
		/// </summary>
		public bool IsSelectedMulti
		{
			get { return (bool)GetValue(IsSelectedMultiProperty); }
			set { SetValue(IsSelectedMultiProperty, value); }
		}

		private static void OnIsSelectedMultiChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			TreeListViewItem owner = (TreeListViewItem)o;
			bool newValue = (bool)e.NewValue;
		}

		/// <summary>
		/// The owning list is not found through the visual tree. It is copied from each parent
		/// container to its children in GetContainerForItemOverride and
		/// IsItemItsOwnContainerOverride.
		/// </summary>
		private TreeListView mParentView;
		
		internal TreeListView ParentView
		{
			get { return mParentView; }
			set { mParentView = value; }
		}

        /// <summary>
        /// Hides the base property. Reading it returns true when either the built-in highlight or
        /// the multi-selection flag is set, and writing it sets both to the same value. Code that
        /// holds the item as a TreeViewItem reaches only the base property.
        /// </summary>
        public new bool IsSelected
        {
            get 
            {
                return base.IsSelected || IsSelectedMulti;
            }
            set
            {
                base.IsSelected = IsSelectedMulti = value;
            }
        }

  	static TreeListViewItem()
  	{
      // Shares the list's Columns property instead of registering a new one. A change affects
      // measure, so the row is laid out again when the columns change.
      ColumnsProperty = TreeListView.ColumnsProperty.AddOwner(typeof(TreeListViewItem), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure));	
    }
    public static readonly DependencyProperty ColumnsProperty;

    public System.Windows.Controls.GridViewColumnCollection Columns
    {
      get { return (System.Windows.Controls.GridViewColumnCollection) GetValue(ColumnsProperty); }
      set { SetValue(ColumnsProperty, value); }
    }
	/// <summary>
	/// -1 marks the depth as not yet computed.
	/// </summary>
	private int _level = -1;

    	public int Level
	{
	get
	{
		// The depth is computed on the first read and then cached. A top-level item gets 0, and
		// each child gets its parent's depth plus one, so an item two steps below a top-level item
		// gets 2.
		if(_level == -1) 
		{
			TreeListViewItem parent = System.Windows.Controls.ItemsControl.ItemsControlFromItemContainer(this) as TreeListViewItem;
			_level = (parent != null) ? parent.Level + 1 : 0;			
		}
		return _level;			
	}
	}
    /// <summary>
    /// A new child container reuses this item's Columns binding object and inherits ParentView.
    /// Together these keep the whole tree on one column set.
    /// </summary>
    protected override DependencyObject GetContainerForItemOverride()
    {			
		Binding columnsBinding = BindingOperations.GetBinding(this, TreeListViewItem.ColumnsProperty);			
		TreeListViewItem item = new TreeListViewItem();
		BindingOperations.SetBinding(item, TreeListViewItem.ColumnsProperty, columnsBinding);			
		item.ParentView = this.ParentView;
		return item;
    }

	protected override bool IsItemItsOwnContainerOverride(object item)
    {			
      //ParentView hack, since OnVisualParentChanged(DependencyObject oldParent) is NOT Fired on Visualfor MyTreeViewItem
      // Furthermore Since we have No Style to work with, mParentView is NOT fired, 
      // So Use parentView papulated thru this funcation.
		if(item is TreeListViewItem)
		{
			// A data item that is already a TreeListViewItem skips GetContainerForItemOverride. It
			// is wired here instead: its Columns is bound to this item's Columns, and it receives
			// this item's ParentView.
			Binding columnsBinding = new Binding("Columns");
            columnsBinding.Source = this;
			BindingOperations.SetBinding(item as TreeListViewItem, TreeListViewItem.ColumnsProperty, columnsBinding);				
			(item as TreeListViewItem).ParentView = this.ParentView;
		}
		// Returns true only for TreeListViewItem. Any other data item gets a container from
		// GetContainerForItemOverride.
		return (item is TreeListViewItem);
    }
    protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      base.OnItemsChanged(e);
		// The list is told about added and removed children only while this item is expanded and a
		// ParentView is known.
		if (ParentView != null && IsExpanded)
		{
			ParentView.OnItemsChanged(this, e.OldItems, e.NewItems);
		}
    }
    protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
    {
      base.OnItemsSourceChanged(oldValue, newValue);
    }

	protected override void OnMouseDown(MouseButtonEventArgs e)
	{
		base.OnMouseDown(e);

		// A right-click leaves the selection as it is.
		if (e.RightButton == MouseButtonState.Pressed)
			return;

		// Because of the IsSelected setter, a Ctrl-click on an item already in the selection
		// clears both its highlight and its multi-selection flag, while a Ctrl-click on any other
		// item sets both.
		if ((Keyboard.Modifiers & ModifierKeys.Control) > 0)
		{
			//It is the IsSelected/IsSelectedMulti that allows the control to be both Highlighted & Selcted.
			//IsSelectedMulti means that it belongs to the Current Selection list
			//IsSelected means Highlighted
			
			//handle this opposite of the default TreeView behavior for MultipleSelection.
			//Toggle the selection state of the clicked node if ctrl is Pressed;
			IsSelected = !IsSelectedMulti;
		}
		else
		{
          // Without Ctrl, the clicked item becomes highlighted and part of the selection. Other
          // items are not changed here.
          IsSelected = true;
		}
	}

    // Bug fix for TreeView --> need to get it to handle "Single Click Selection like a List"
    protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
    {
      // Handled is read before the base handler runs, so the code after it can tell whether an
      // earlier handler took the click. If none did and the item reads as selected, IsSelected is
      // rewritten from IsSelectedMulti, so the highlight ends up matching the multi-selection
      // flag. For example, if the flag is false, the highlight set by the base handler is cleared.
      bool previousHandleState = e.Handled;

          base.OnMouseLeftButtonDown(e);

          // restore handle state --> seems e.Handled is always true for TreeView (its default true)
          if (previousHandleState == false && IsSelected)
              IsSelected = IsSelectedMulti;



	}
	protected override void OnPreviewKeyUp(KeyEventArgs e)
	{
		base.OnPreviewKeyUp(e);
	}

	protected override void OnDragEnter(DragEventArgs e)
	{
		// If the applied template has no PART_Header, only the general drop-target flag is set.
		FrameworkElement headerElement = GetTemplateChild("PART_Header") as FrameworkElement;

		if (headerElement != null)
		{
			// The header's drawn bounds and the pointer position are both taken in the header's
			// own coordinates. A drag over the header therefore marks the item as the direct
			// target, and a drag over its child area does not.
			Rect rcHeader = VisualTreeHelper.GetDescendantBounds(headerElement);
			bool headerContainsDragEvent = rcHeader.Contains(e.GetPosition(headerElement));

			this.IsDirectDropTarget = headerContainsDragEvent;
		}

		this.IsDropTarget = true;
	}
	protected override void OnDragLeave(DragEventArgs e)
    {
		// Both flags are cleared on leave and on drop, so no item stays marked after a drag ends.
		this.IsDirectDropTarget = false;
        this.IsDropTarget = false;
    }
    protected override void OnDrop(DragEventArgs e)
    {
		this.IsDirectDropTarget = false;
        this.IsDropTarget = false;
    }
    public TreeListViewItem()
    {
      // Drops are enabled so the drag handlers in this class receive their events.
      this.AllowDrop = true;
    }
    // This is needed since we are not loading the default style when we are using the View property
    //If Style is set, this is not needed.
    protected override void OnVisualParentChanged(DependencyObject oldParent)
    {
      // The template is chosen from resources each time the parent changes: tlvi_tpl1 when Columns
      // is set and tlvi_null otherwise. If the resource is not found, Template is set to null.
      base.OnVisualParentChanged(oldParent);

        if (this.Columns != null)
            Template = TryFindResource("tlvi_tpl1") as ControlTemplate;
        else
            Template = TryFindResource("tlvi_null") as ControlTemplate;
    }

	public override void OnApplyTemplate()
	{
		base.OnApplyTemplate();

		// The expander is used directly when the template names it PART_expander. Otherwise, it is
		// searched for inside the row presenter once that presenter has loaded, after its cells
		// are built.
		var tlvExpander = Template.FindName("PART_expander", this);
        if (tlvExpander != null)
        {
            BindExpander((TreeListViewExpander)tlvExpander);
        }
		else
		{
			TreeListViewRowPresenter tlvp = FindRowPresenter(this);
			if (tlvp != null)
			{
				tlvp.Loaded		+= new RoutedEventHandler(tlvp_Loaded);
				tlvp.TemplateAppliedEvent += new EventHandler(tlvp_TemplateAppliedEvent);
			}
		}
	}

	void tlvp_Loaded(object sender, RoutedEventArgs e)
	{
		TreeListViewRowPresenter tlvp = (TreeListViewRowPresenter)sender;
		// Binds the first expander found under the loaded presenter. If there is none, nothing is
		// bound.
		TreeListViewExpander exp = FindExpander(tlvp);
		if (exp != null)
		{
			BindExpander(exp);
		}
	}
		
	private void BindExpander(TreeListViewExpander exp)
	{
		// Level and HasItems flow one way into the expander. IsExpanded is two-way, so clicking
		// the expander changes this item's expansion.
		Binding b = new Binding("Level");
		b.Source = this;
		BindingOperations.SetBinding(exp, TreeListViewExpander.LevelProperty, b);

		b = new Binding("IsExpanded");
		b.Source = this;
		b.Mode = BindingMode.TwoWay;
		BindingOperations.SetBinding(exp, TreeListViewExpander.IsParentExpandedProperty, b);

		b = new Binding("HasItems");
		b.Source = this;
		BindingOperations.SetBinding(exp, TreeListViewExpander.IsParentNonEmptyProperty, b);
	}	

	void tlvp_TemplateAppliedEvent(object sender, EventArgs e)
	{
	}

    #region Helper methods

    // Find Expander
    TreeListViewExpander FindExpander(UIElement element)
	{
		// A depth-first search that visits children in order and searches each child's subtree
		// before the next sibling. It stops at the first expander and returns null if there is
		// none. Only UIElement children are searched into.
		TreeListViewExpander tlve = null;

    	for (int i=0; i<VisualTreeHelper.GetChildrenCount(element); i++)
		{
			DependencyObject ele =VisualTreeHelper.GetChild(element, i);
		
			if (ele is TreeListViewExpander)
			{
				tlve = (TreeListViewExpander)ele;
				break;
			}
			else if (ele is System.Windows.UIElement)
			{
				tlve = FindExpander((UIElement)ele);
				if (tlve != null)
					break;
			}
		}

		return tlve;
	}


    // Find global rowpresenter
    TreeListViewRowPresenter FindRowPresenter(UIElement element)
	{
		// The same depth-first search as FindExpander, returning the first row presenter in that
		// order, or null.
		TreeListViewRowPresenter tlve = null;

    	for (int i=0; i<VisualTreeHelper.GetChildrenCount(element); i++)
		{
			DependencyObject ele =VisualTreeHelper.GetChild(element, i);
		
			if (ele is TreeListViewRowPresenter)
			{
				tlve = (TreeListViewRowPresenter)ele;
				break;
			}
			else if (ele is System.Windows.UIElement)
			{
				tlve = FindRowPresenter((UIElement)ele);
				if (tlve != null)
					break;
			}
		}

		return tlve;
	}
    #endregion

  }
};
