/*
 * Device extensions are add-ons attached to device items, and each one supplies a display name and
 * builds a matching section of the executable image from the controller, channel and device items.
 * Subclasses of the abstract base are exported through MEF's InheritedExport, so every concrete
 * extension becomes discoverable without its own attribute. DeviceExtensionsManager collects all
 * of them into one array when its constructor composes the object against the global container.
 * Two metadata properties let a definition state which extensions and protocols are available.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage;
using System.ComponentModel.Composition;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    #region Device Extension
    [InheritedExport]
    public abstract class IDeviceExtension : Parameters
    {
        /// <summary>
        /// Reference to the device item this extension belongs to; its default is null, and the
        /// metadata file hides it from the property grid.
        /// </summary>
        [ItemDefinition, Definition(typeof(IDeviceExtension))]
        public static readonly PropertyDefinitionBase<ItemReference> DeviceReferenceProperty = PropertyDefinitions.DefineSimple<ItemReference>("DeviceExtension.Device", null, null, PropertyFlags.Default | PropertyFlags.Aggregable);

        public abstract string Name { get; }

        public abstract IImageDeviceExtension GetCorrespondingImageSection(RALROVO.ApplicationModel.Infrastructure.Document.Item controller, RALROVO.ApplicationModel.Infrastructure.Document.Item channel, RALROVO.ApplicationModel.Infrastructure.Document.Item device);
    }

    /// <summary>
    /// Placeholder extension named "None" that produces no image section; DeviceProperties uses it
    /// as the default value of a device's extension.
    /// </summary>
    public class DummyDeviceExtension : IDeviceExtension
    {
        public override string Name
        {
            get
            {
                return "None";
            }
        }

        public override IImageDeviceExtension GetCorrespondingImageSection(RALROVO.ApplicationModel.Infrastructure.Document.Item controller, RALROVO.ApplicationModel.Infrastructure.Document.Item channel, RALROVO.ApplicationModel.Infrastructure.Document.Item device)
        {
            // Returning null means this extension contributes nothing to the image, so callers
            // must tolerate a null section.
            return null;
        }
    }

    [Export]
    public class DeviceExtensionsManager
    {
        /// <summary>
        /// Resolved once, when the type is initialized, from the global container's exports of this
        /// class.
        /// </summary>
        private static DeviceExtensionsManager[] m_DeviceExtensionsManager = RALROVO.ApplicationModel.Infrastructure.GlobalContext.Container.GetExportedValues<DeviceExtensionsManager>().ToArray();

        public static DeviceExtensionsManager Current
        {
            // Requires at least one exported manager; with several, the first one the container
            // returned wins.
            get { return m_DeviceExtensionsManager[0]; }
        }

        /// <summary>
        /// All registered device extensions
        /// </summary>
        [ImportMany]
        IDeviceExtension[] m_DeviceExtensions;

        public IDeviceExtension[] DeviceExtensions
        {
            get { return this.m_DeviceExtensions; }
        }

        /// <summary>
        /// ComposeParts fills m_DeviceExtensions through ImportMany, so DeviceExtensions is only
        /// populated once this has run.
        /// </summary>
        protected DeviceExtensionsManager()
        {
            RALROVO.ApplicationModel.Infrastructure.GlobalContext.Container.ComposeParts(this);
        }
    }
    #endregion

    #region Device extension properties

    public static class DeviceExtensionMetaProperties
    {
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        public static readonly PropertyDefinitionBase<IDeviceExtension[]> AvailableExtension = PropertyDefinitions.DefineSimple<IDeviceExtension[]>("Metadata.AvailableExtension", null, x => MetadataDefinition.GetValue<IDeviceExtension[]>(x, AvailableExtension), PropertyFlags.ReadOnly | PropertyFlags.Persistent);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        public static readonly PropertyDefinitionBase<RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Protocol[]> ExtensionAvailableForProtocol = PropertyDefinitions.DefineSimple<RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Protocol[]>("Metadata.ExtensionAvailableForProtocol", null, x => MetadataDefinition.GetValue<RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Protocol[]>(x, ExtensionAvailableForProtocol), PropertyFlags.ReadOnly | PropertyFlags.Persistent);
    }
    #endregion
}
