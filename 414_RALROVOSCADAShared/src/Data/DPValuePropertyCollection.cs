/*
 * Holds an ordered list of value properties and serializes it as an abstract-object list "pl" of
 * "p" items. Unlike DPPropertyCollection, it keeps no parent and allows duplicate names.
 */
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.Data
{
    [SerializationGuidAttribute("1C4C1DDC-463F-443D-883A-19489CD2E53A")]
    public class DPValuePropertyCollection : IRalrovoSerializable
    {
        //P103 List which provides add, index access, but not dictionaries (Key type)
        public List<DPValueProperty> PropertyList;

        public DPValuePropertyCollection()
        {
            this.PropertyList = new List<DPValueProperty>();
        }
        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "dpValPropCollection"; }
        }

        public System.Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // A single null is passed to the reader, where DPPropertyCollection passes its parent
            // data point.
            IList<IRalrovoSerializable> readed = reader.ReadListOfAbstractObjects(Ns.SCADAStructureNs, "pl", "p", new object[] { null });
            if (readed != null)
            {
                this.PropertyList = new List<DPValueProperty>(); //This is not necessary, this method is called once during init phase on server
                // Items that are not DPValueProperty are added as null because of the 'as' cast.
                foreach (var p in readed) this.PropertyList.Add(p as DPValueProperty);
            }
            else
            {
                // When the reader returns no list, PropertyList becomes null, so callers must
                // check for null.
                this.PropertyList = null;
            }
        }


        public void WriteTo(IWriter writer)
        {
            // A null or empty list writes nothing at all.
            if (this.PropertyList != null && this.PropertyList.Count > 0)
            {
                writer.WriteListOfAbstractObjects<DPValueProperty>(Ns.SCADAStructureNs, "pl", "p", this.PropertyList);
            }
        }

        #endregion
    }
}
