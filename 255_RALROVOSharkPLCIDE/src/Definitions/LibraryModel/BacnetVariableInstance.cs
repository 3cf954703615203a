/*
 * Records one BACnet assignment of a variable: the controller, the assigned device and a
 * notification class number. It is persisted through explicit IRalrovoSerializable members under a
 * fixed serialization guid.
 */
using System;
using System.Xml.Serialization;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Bacnet;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    [SerializationGuid("02B88DA7-64BE-4AAD-AA65-C41A0907EAA3")]
    public struct BacnetVariableInstance : IRalrovoSerializable
    {
        public ItemReference ControllerReference;

        public ItemReference AssignedDevice;

        public byte NotificationClass;

        #region IRalrovoSerializable Implementations

        /// <summary>
        /// Both identity members come from the runtime type: its name, and the guid of its
        /// SerializationGuid attribute.
        /// </summary>
        string IRalrovoSerializable.DefaultName => GetType().Name;

        Guid IRalrovoSerializable.TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        /// <summary>
        /// The notification class falls back to 0 when its attribute is missing, matching WriteTo,
        /// which omits it at 0.
        /// </summary>
        void IRalrovoSerializable.ReadFrom(IReader reader)
        {
            ControllerReference = reader.ReadObject<ItemReference>("http://dev.vendor.example/shark-ide-2", "controller");
            AssignedDevice = reader.ReadObject<ItemReference>("http://dev.vendor.example/shark-ide-2", "device");
            NotificationClass = reader.ReadValueAsAttribute("http://dev.vendor.example/shark-ide-2", "notificationClass", (byte)0);
        }

        /// <summary>
        /// Null references and a zero notification class are skipped, so a default instance writes
        /// nothing.
        /// </summary>
        void IRalrovoSerializable.WriteTo(IWriter writer)
        {
            if (ControllerReference != null)
            {
                writer.WriteObject("http://dev.vendor.example/shark-ide-2", "controller", ControllerReference);
            }
            if (AssignedDevice != null)
            {
                writer.WriteObject("http://dev.vendor.example/shark-ide-2", "device", AssignedDevice);
            }
            if (NotificationClass != 0)
            {
                writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "notificationClass", NotificationClass);
            }
        }

        #endregion IRalrovoSerializable Implementations
    }
}
