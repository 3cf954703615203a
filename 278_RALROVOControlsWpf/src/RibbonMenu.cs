/*
 * Items container whose default style is looked up by its own type rather than the ItemsControl
 * style.
 */
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf {

    public class RibbonMenu : ItemsControl {

        #region Constructors

        static RibbonMenu() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonMenu), new FrameworkPropertyMetadata(typeof(RibbonMenu)));
        }

        public RibbonMenu() {}

        #endregion
    }
}
