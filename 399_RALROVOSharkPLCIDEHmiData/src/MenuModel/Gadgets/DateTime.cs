/*
 * An LCD menu gadget with an editable flag and a connection reference, serialized to esglcd
 * elements after the base part is read and before it is written. Because the class is named
 * DateTime, unqualified DateTime inside this namespace means this class rather than
 * System.DateTime, despite the using directive.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets
{
    public class DateTime : LcdMenuGadget
    {
        /// <summary>
        /// Returned by DefaultName.
        /// </summary>
        private const string XML_ELEMENT_dateTime = "dateTime";

        private const string XML_ELEMENT_editable = "editable";

        private const string XML_ELEMENT_connectionReference = "connectionReference";


        public bool Editable
        {
            get;
            set;
        }


        public Uri ConnectionReference
        {
            get;
            set;
        }


        public override string DefaultName
        {
            get
            {
                return XML_ELEMENT_dateTime;
            }
        }


        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // A missing editable element gives false; a missing connection reference gives null.
            Editable = reader.ReadValueAsElement<bool>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_editable, false);
            ConnectionReference = reader.ReadValueAsElement<Uri>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_connectionReference, null);
        }

        /// <summary>
        /// Editable is a bool and always written; ConnectionReference is written only when
        /// non-null. Both come before the base elements.
        /// </summary>
        public override void WriteTo(IWriter writer)
        {
            writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_editable, Editable);

            if (ConnectionReference != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_connectionReference, ConnectionReference);
            }

            base.WriteTo(writer);
        }
    }
}
