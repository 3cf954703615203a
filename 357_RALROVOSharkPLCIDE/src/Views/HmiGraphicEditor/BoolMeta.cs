/*
 * Wraps a single bool in a struct that the serialization framework can persist, storing it as one
 * attribute named by ValueAttribute under the HMI XML namespace, with the type identified by its
 * SerializationGuid.
 */
namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor {
    using System;

    using RALROVO.Core.Persistence.Serialization;

    /// <summary>
    /// Wrapper for bool value, used mainly to work as a obj parameter for bool value conversions instead of passing direct boolean values.
    /// </summary>
    [SerializationGuid("7CD6C1E8-D524-447D-811D-F16BC7C46F18")]
    public struct BoolMeta : IRalrovoSerializable {
        /// <summary>
        /// ReadFrom and WriteTo share this name, so changing it leaves files written earlier
        /// unreadable as this value.
        /// </summary>
        private const string ValueAttribute = "v";

        public bool Value { get; set; }

        #region IRalrovoSerializable Members
        string IRalrovoSerializable.DefaultName {
            get { return this.GetType().Name; }
        }

        Guid IRalrovoSerializable.TypeId {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }
        #endregion

        public BoolMeta(bool value) {
            this.Value = value;
        }

        #region IRalrovoSerializable Members

        /// <summary>
        /// Being a struct, this only updates the instance it is invoked on, such as a boxed copy
        /// held as the interface.
        /// </summary>
        void IRalrovoSerializable.ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) {
            this.Value = reader.ReadValueAsAttribute<bool>(RALROVO.SharkPLC.IDE.HmiData.Definitions.XML_NAMESPACE, ValueAttribute, false);
        }

        void IRalrovoSerializable.WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) {
            writer.WriteValueAsAttribute<bool>(RALROVO.SharkPLC.IDE.HmiData.Definitions.XML_NAMESPACE, ValueAttribute, this.Value);
        }
        #endregion
    }
}
