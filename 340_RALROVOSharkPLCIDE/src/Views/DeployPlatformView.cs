using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// Provides specific view service for implementers of <see cref="IDeployPlatformModel" />.
    /// </summary>
    public class DeployPlatformView : ViewModelBase<DeployPlatformRegistration>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeployPlatformView" /> class.
        /// </summary>
        /// <param name="wrappedItem">The platform model to wrapp.</param>
        public DeployPlatformView(DeployPlatformRegistration wrappedItem) : base(wrappedItem)
        {
        }

        /// <summary>
        /// Gets the name of the model.
        /// </summary>
        public string Name => WrappedItem.Platform.Name;

        /// <summary>
        /// Gets the <see cref="DeployPlatform" /> of the model.
        /// </summary>
        public DeployPlatform Platform => WrappedItem.Platform;
    }
}
