/*
 * Registers, at priority 0 with id HwEditor, a device editor factory that builds a HwEditor view
 * for a device, supplies no sensitivity object and returns one key for every device.
 */
#region Using directives

using System;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure.Document;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.DeviceEditorFactory
{
    /// <summary>
    /// Factory for hardware device Hardware editor
    /// </summary>
    [Export(typeof(IDeviceEditorFactory))]
    [DeviceEditorFactory(0, "HwEditor")]
    public sealed class DeviceHwEditorFactory : IDeviceEditorFactory
    {
        /// <inheritdoc/>
        public IDisposable CreateSensitivity(Item device, Action onConditionsChanged)
        {
            // Returns null rather than a watcher, so onConditionsChanged is never called from
            // here.
            return null;
        }

        /// <inheritdoc/>
        public Views.IEditorView CreateView(Item device)
        {
            // Builds a new view on each call.
            return new Views.HwEditor.HwEditor(device);
        }

        /// <inheritdoc/>
        public object GetIdentityKey(Item device)
        {
            // The same key whatever the device.
            return EditorKey.Invariant;
        }
    }
}
