/*
 * Adds an ordered list of child elements to the shared element data, so container subclasses can
 * nest elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public abstract class Panel : HmiElement
    {
        public List<HmiElement> Children { get; private set; }

        public Panel()
        {
            Children = new List<HmiElement>();
        }

        public const string XML_PROPERTY_children = "children";

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // Children is replaced by the read list, and read objects that are not HmiElement are
            // dropped.
            Children = reader.ReadListOfAbstractObjects(Index.XML_NAMESPACE, XML_PROPERTY_children).OfType<HmiElement>().ToList();
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            // Unlike the actions and evaluators lists in the base, Children is written even when
            // empty.
            writer.WriteListOfAbstractObjects(Index.XML_NAMESPACE, XML_PROPERTY_children, Children);
        }
    }
}
