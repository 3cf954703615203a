/*
 * A user control that holds the state an expander in a tree row needs: its depth, an indent value,
 * whether its owning item is expanded and whether that item has children. TreeListViewItem binds
 * Level, IsParentExpanded and IsParentNonEmpty to its own Level, IsExpanded and HasItems.
 * IsParentExpanded is bound two-way, so toggling the expander expands or collapses the item.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RALROVO.Controls.Wpf
{
    public partial class TreeListViewExpander : UserControl
    {
        #region Dependency properties

		/// <summary>
		/// Registered to bind two-way by default, so a binding from markup also writes the toggled
		/// state back to its source.
		/// </summary>
		public static readonly DependencyProperty IsParentExpandedProperty =
			DependencyProperty.Register("IsParentExpanded", typeof(bool), typeof(TreeListViewExpander),
                                    new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public static readonly DependencyProperty LevelProperty =
			DependencyProperty.Register("Level", typeof(int), typeof(TreeListViewExpander),
                                    new FrameworkPropertyMetadata(0));

		public static readonly DependencyProperty LevelIndentProperty =
			DependencyProperty.Register("LevelIndent", typeof(double), typeof(TreeListViewExpander),
                                    new FrameworkPropertyMetadata((double)0));

		public static readonly DependencyProperty IsParentNonEmptyProperty =
			DependencyProperty.Register("IsParentNonEmpty", typeof(bool), typeof(TreeListViewExpander),
                                    new FrameworkPropertyMetadata(false));
        #endregion

        #region Dependency property properties
		public bool IsParentExpanded
		{
			get { return (bool)GetValue(IsParentExpandedProperty); }
			set { SetValue(IsParentExpandedProperty, value); }
		}
		public int Level
		{
			get { return (int)GetValue(LevelProperty); }
			set { SetValue(LevelProperty, value); }
		}
		public double LevelIndent
		{
			get { return (double)GetValue(LevelIndentProperty); }
			set { SetValue(LevelIndentProperty, value); }
		}
		public bool IsParentNonEmpty
		{
			get { return (bool)GetValue(IsParentNonEmptyProperty); }
			set { SetValue(IsParentNonEmptyProperty, value); }
		}
        #endregion

        public TreeListViewExpander()
        {
            // Loads the control's markup. The visual parts are defined there, not in this class.
            InitializeComponent();
        }
	}
}
