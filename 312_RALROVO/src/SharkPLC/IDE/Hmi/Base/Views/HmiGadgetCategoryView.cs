/*
 * Wraps a gadget category for display in the explorer, registered under the same
 * "HMIGADGETEXPLORER" key the tool uses. It shows the category's own icon when it has one and a
 * shared folder image otherwise. Its children come from the wrapped category's child list, kept as
 * a live bindable view so that later additions appear.
 */
using RALROVO.ApplicationModel.View;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;
using Bindable.Linq;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
    public class HmiGadgetCategoryView : HmiGadgetViewBase
    {
        private static readonly BitmapSource m_FolderImage = RALROVO.Controls.Wpf.BitmapCache.GetCreate(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.Hmi.Base;component/Resources/Images/hmiGraphicTemplate_16_enabled.png"));

        public HmiGadgetCategoryView(HmiGadgetCategory wrappedItem)
            : base("HMIGADGETEXPLORER", wrappedItem)
        {
            // The bitmap is resolved once here, so a change to the category's icon afterwards is
            // not picked up.
            m_Image = wrappedItem.Icon != null ? RALROVO.Controls.Wpf.BitmapCache.GetCreate(wrappedItem.Icon) : null;
        }
        /// <summary>
        /// OfType drops any child of the tree model that is not an explorer item, so only gadgets
        /// and categories become child views.
        /// </summary>
        protected override IObservableList<IHmiGadgetExplorerItem> GetChildrenSource() => WrappedItem.Children.AsBindable().OfType<IHmiGadgetExplorerItem>().AsObservableList();

        public HmiGadgetCategory WrappedItem => base.WrappedItem as HmiGadgetCategory;
        public override string Name => WrappedItem.Name;
        public override SolidColorBrush ColorOverlay => null;
        /// <summary>
        /// Categories without their own icon, including every name-only category, fall back to the
        /// static folder image.
        /// </summary>
        public override BitmapSource Image => m_Image ?? m_FolderImage;
        private BitmapSource m_Image;
    }
}
