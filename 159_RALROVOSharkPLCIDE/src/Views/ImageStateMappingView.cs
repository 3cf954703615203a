/*
 * View model for one row that pairs a state value with an image reference. InitializeView fills it
 * from an ImageStateMapping, and GetStateMapping builds a fresh mapping from the current values.
 * Setting ImageSource also notifies ImageName, Image and DisplayValue, so bound controls refresh.
 */
using System.Diagnostics;
using System.Windows.Media;

using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Views
{
    [DebuggerDisplay("Value:{Value}, Image:{Image}")]
    public class ImageStateMappingView : StateMappingViewBase<ImageStateMapping>
    {
        private ItemReference m_ImageSource;

        public ItemReference ImageSource
        {
            get { return m_ImageSource; }
            set
            {
                DoPropertyChange(ref m_ImageSource, value);
                // ImageName and Image are computed from ImageSource, so they need explicit
                // notifications after it changes.
                RaisePropertyChanged(nameof(ImageName));
                RaisePropertyChanged(nameof(Image));
            }
        }

        public string ImageName => ImageSource.GetName();
        /// <summary>
        /// Resolves the reference through the shared HmiResourcesManager. It yields null when there
        /// is no reference or when the resource's Image is not an ImageSource.
        /// </summary>
        public ImageSource Image => ImageSource == null ? null : HmiResourcesManager.Current.GetImageResource(ImageSource)?.Image as ImageSource;

        public override void InitializeView(ImageStateMapping stateMapping, StateMappingType mappingType, int orderIndex = 0, bool isUnknownValueVisible = true)
        {
            base.InitializeView(stateMapping, mappingType, orderIndex, isUnknownValueVisible);

            // With no mapping, only the base initialization runs and the image stays unset.
            if (stateMapping == null)
                return;

            // Subscribing before the assignment below makes the initial image also raise
            // DisplayValue.
            m_Subscriptions.Add(this.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(DisplayValue)), nameof(ImageSource)));

            ImageSource = stateMapping.ImageSource;
        }

        public override ImageStateMapping GetStateMapping() =>
            new()
            {
                Value = Value,
                ImageSource = ImageSource,
                IsDefaultState = IsDefaultState,
            };

        /// <summary>
        /// Shows the image name when an image is set, otherwise the row's Text.
        /// </summary>
        public override string ToString() => SH.Format("{0} → '{1}'", GetStateId(), ImageSource != null ? ImageSource.GetName() : Text);
    }
}
