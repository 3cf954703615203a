/*
 * Button whose default style is looked up by its own type rather than the base Button style.
 */
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf {

    public class RibbonMenuButton : Button {

        #region Constructors

        static RibbonMenuButton() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonMenuButton), new FrameworkPropertyMetadata(typeof(RibbonMenuButton)));
        }

        public RibbonMenuButton() {}

        #endregion
    }
}
