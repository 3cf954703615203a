/*
 * A schema control that keeps its child XML elements as a list of XElement values without
 * interpreting them, reading them after the base control's data and writing them back after the
 * base control's output. It is named "rdfTable" by default, and its type identifier comes from its
 * serialization GUID attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.NetCore.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("93b2db21-628d-42b0-b0bc-93a69c983830")]
    class RdfTable : Control
    {
        #region Fields
        List<XElement> m_Elements;
        #endregion

        #region Methods

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // ToList captures the child elements as a list at read time, so WriteTo can write the
            // same list later.
            m_Elements = reader.ReadChildElements().ToList();
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteChildElements(m_Elements);
        }

        #endregion

        #region Properties

        public override string DefaultName
        {
            get
            {
                return "rdfTable";
            }
        }

        public Guid TypeId
        {
            // The GUID is looked up from the runtime type, so a subclass would report its own
            // attribute's value.
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        #endregion
    }
}
