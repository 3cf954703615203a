/*
 * Shows a solution server device in the tree as a visible leaf with no children. Its icon comes
 * from the Icon0 metadata of the wrapped item, or of the item's type.
 */
namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.View;
    using RALROVO.Controls.Wpf;
    using RALROVO.SharkPLC.IDE.Definitions;

	// View for solution server device
	public class SolutionServerDeviceView : SolutionItemView
	{
        #region SolutionItemView Overrides

        public override string AutomationId { get { return "SolutionServerDeviceView"; } }

        /// <summary>
        /// The getter wraps base.Name in an interpolated string. This yields the same text, except
        /// that a null name becomes an empty string.
        /// </summary>
        public override string Name
        {
            get
            {
                string result = $"{base.Name}"; 

                return result;
            }
            protected set
            {
                base.Name = value;
            }
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);
        }

        #endregion
        #region Constructors
        public SolutionServerDeviceView(Item item) : base(item, x => new object[] {})
        {
            InitIcon();
            IsVisible = true;
        }

        #endregion

        private void InitIcon()
        {
            // An Icon0 value set on the item wins over one registered for its runtime type. Any
            // value that is not a string becomes null before TryGetBitmapImage receives it.
            string iconString = (MetadataProperties.Icon0.Get(WrappedItem) ?? MetadataProperties.Icon0.Get(WrappedItem.GetType())) as string;
            Icon = BitmapHelpers.TryGetBitmapImage(iconString);
        }
    }
}
