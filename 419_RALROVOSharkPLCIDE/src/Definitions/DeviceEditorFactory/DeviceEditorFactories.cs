#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.DeviceEditorFactory
{
    /// <summary>
    /// This class serves as an entry point into editor factories infrastructure.
    /// The AMS <see cref="GlobalContext.Container"/> will be probed by for all factories. Each
    /// will have a chance to create an editor for the device selected for editing.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class DeviceEditorFactories
    {
        #region Singleton implementation

        /// <summary>
        /// Singleton instance of the class
        /// </summary>
        public static DeviceEditorFactories Instance => GlobalContext.Container.GetExportedValue<DeviceEditorFactories>();


        /// <summary>
        /// A list of registered editor factories. The factories will be called in AMS Priority order.
        /// The first factory willing to create an editor will win.
        /// </summary>
        readonly IEnumerable<Lazy<IDeviceEditorFactory, IDeviceEditorFactoryMetadata>> m_Factories;


        /// <summary>
        /// Initialize a new instance of the class
        /// </summary>
        /// <param name="factories">List of editor factories to use when editing a device</param>
        [ImportingConstructor]
        DeviceEditorFactories([ImportMany] IEnumerable<Lazy<IDeviceEditorFactory, IDeviceEditorFactoryMetadata>> factories)
        {
            // Factories are lazy, so none is constructed until a session asks one for an editor.
            m_Factories = factories;
        }

        #endregion


        #region Public API

        /// <summary>
        /// Create a new <see cref="DeviceEditorsSession"/> instance, which collects all
        /// editors for the specified device.
        /// </summary>
        /// <param name="device">Device to open editor(s) for</param>
        /// <returns>Newly constructed <see cref="DeviceEditorsSession"/> instance</returns>
        public DeviceEditorsSession CreateSession(Item device)
        {
            // A new session is made on each call; the factory list itself is shared by the one
            // exported instance.
            return new DeviceEditorsSession(m_Factories, device);
        }

        #endregion
    }
}
