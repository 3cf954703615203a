/*
 * Headered items group with an Id dependency property and two flags that only the constructors can
 * set. The short constructors default isLast to false and isRemovable to true.
 */
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf {

    public class RibbonMenuGroup : HeaderedItemsControl {

        #region Constructors

        static RibbonMenuGroup() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonMenuGroup), new FrameworkPropertyMetadata(typeof(RibbonMenuGroup)));
        }

        /// <summary>
        /// Leaves IsRemovable at false, unlike the other constructors, which default it to true.
        /// </summary>
        public RibbonMenuGroup() {}

        public RibbonMenuGroup(string id, object header) : this(id, header, false, true) { }

        public RibbonMenuGroup(string id, object header, bool isLast) : this(id, header, isLast, true) { }

        public RibbonMenuGroup(string id, object header, bool isLast, bool isRemovable) {
            Id = id;
            Header = header;
            IsLast = isLast;
            IsRemovable = isRemovable;
        }

        #endregion

        #region Variables

        public static readonly DependencyProperty IdProperty = DependencyProperty.Register("Id", typeof(string), typeof(RibbonMenuGroup), new UIPropertyMetadata(null));

        #endregion

        #region Properties

        /// <summary>
        /// Plain CLR property, so it cannot be bound or styled, unlike Id.
        /// </summary>
        public bool IsLast { get; private set; }

        public bool IsRemovable { get; private set; }

        public string Id {
            get { return (string) GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        #endregion
    }
}
