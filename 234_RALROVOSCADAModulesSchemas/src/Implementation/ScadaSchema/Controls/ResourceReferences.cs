/*
 * Defines four serializable holders: ResourceReferences, a lazily created list of
 * ResourceReference; ScriptStateToStateMapping, pairing a string state id with an int;
 * ScriptResourceReferenceState, holding an id, a display text and a property name; and
 * ScriptResourceReference, which bundles a ResourceReference with an id, a splitter and a list of
 * those states. Each implements IRalrovoSerializable, and its ReadFrom and WriteTo use the same
 * namespace and element or attribute names, so renaming one side breaks reading of saved data.
 * TypeId comes from the SerializationGuid attribute on the runtime type, and strings read back go
 * through StringHelper.InternSafe.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    [Obsolete("zatim se nijak nepouziva a kazdy control ma vlastni reference")]
    [SerializationGuid("D9950502-9511-4E40-9285-DEAF717C44EE")]
    public class ResourceReferences : IRalrovoSerializable
    {
        /// <summary>
        /// Stays null until the first AddReference or a ReadFrom, so every member that uses it
        /// checks for null first.
        /// </summary>
        List<ResourceReference> m_References;

        public ResourceReferences()
        {
            m_References = null;
        }

        public void AddReference(ResourceReference reference)
        {
            // The list is created on first add with capacity 1, so a holder that never received a
            // reference keeps no list at all.
            if (m_References == null)
                m_References = new List<ResourceReference>(1);

            m_References.Add(reference);            
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "resRefs"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // ReadFrom replaces any current list with the one the reader returns; the cast expects
            // the reader to hand back a List of ResourceReference.
            m_References = (List<ResourceReference>)reader.ReadListOfObjects<ResourceReference>("http://dev.example/scada/schemas", "refs", "r");
        }

        public void WriteTo(IWriter writer)
        {
            // While no reference was ever added, nothing is written, so an empty holder leaves no
            // "refs" element in the output.
            if (m_References != null)
            {
                writer.WriteListOfObjects<ResourceReference>("http://dev.example/scada/schemas", "refs", "r", m_References);
            }
        }

        #endregion


        public int Count
        {
            get
            {
                // A null list counts as empty; for example, a new instance reports 0 until
                // AddReference is called once, then 1.
                if (m_References != null)
                {
                    return m_References.Count;
                }
                else
                {
                    return 0;
                }
            }
        }
    }

    /// <summary>
    /// Reference state -  napojeni stavu na javascriot resourceReference
    /// </summary>
    [SerializationGuid("F148BA66-2676-4213-9F21-7E3F22F83A13")]
    public struct ScriptStateToStateMapping : IRalrovoSerializable
    {
        /// <summary>
        /// Id stavu
        /// </summary>
        public String StateId;

        /// <summary>
        /// int prevodu stav
        /// </summary>
        public int State;

        /// <summary>
        /// Assigns both fields; a default-constructed instance has a null StateId and a State of 0.
        /// </summary>
        public ScriptStateToStateMapping(string stateId, int state)
        {
            StateId = stateId;
            State = state;
        }

        #region IRalrovoSerializable Members

        public String DefaultName
        {
            get { return "m"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // A missing "sid" attribute reads back as an empty string and a missing "s" as 0.
            StateId = Core.Utility.StringHelper.InternSafe(reader.ReadValueAsAttribute<string>("http://dev.example/scada/schemas", "sid", string.Empty));
            State = reader.ReadValueAsAttribute<int>("http://dev.example/scada/schemas", "s", 0);
        }

        public void WriteTo(IWriter writer)
        {
            // Both values are written without a default argument, unlike the reads, which supply
            // defaults.
            writer.WriteValueAsAttribute<string>("http://dev.example/scada/schemas", "sid", StateId);
            writer.WriteValueAsAttribute<int>("http://dev.example/scada/schemas", "s", State);
        }

        #endregion
    }

    /// <summary>
    /// stav pro javascript reaorence resource
    /// </summary>
    [SerializationGuid("8DA00FC6-CE13-4A4C-A8AF-284D82F1AA8E")]
    public struct ScriptResourceReferenceState : IRalrovoSerializable
    {
        /// <summary>
        /// Jedinecny Id stavu
        /// </summary>
        public int Id;

        /// <summary>
        /// Zobrazovany text
        /// </summary>
        public String Text;

        /// <summary>
        /// dodatecny parametr (bity, co uz se nevejde do textu)
        /// </summary>
        public string PropertyName;

        /// <summary>
        /// Stores the three values as given; the struct does no checking of the id or texts.
        /// </summary>
        public ScriptResourceReferenceState(int id, string text, string propertyName)
        {
            this.Id = id;
            this.Text = text;
            this.PropertyName = propertyName;
        }

        #region IRalrovoSerializable Members

        public String DefaultName
        {
            get { return "state"; }
        }


        public void ReadFrom(IReader reader)
        {
            // Missing attributes fall back to id 0 and empty text and property name, so a state
            // saved with a null Text reads back with an empty one.
            Id = reader.ReadValueAsAttribute<int>("http://dev.example/scada/schemas", "id", 0);
            Text = Core.Utility.StringHelper.InternSafe(reader.ReadValueAsAttribute<string>("http://dev.example/scada/schemas", "t", string.Empty));
            PropertyName = Core.Utility.StringHelper.InternSafe(reader.ReadValueAsAttribute<string>("http://dev.example/scada/schemas", "p", string.Empty));
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<int>("http://dev.example/scada/schemas", "id", Id);
            writer.WriteValueAsAttribute<string>("http://dev.example/scada/schemas", "t", Text);
            writer.WriteValueAsAttribute<string>("http://dev.example/scada/schemas", "p", PropertyName);
        }

        #endregion

        /// <summary>
        /// For example, Id 3, Text "On" and an empty PropertyName give "Id: 3 Text: On PropName: ".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Id: {0} Text: {1} PropName: {2}", this.Id, this.Text, this.PropertyName);
        }
    }

    [SerializationGuid("7696C511-B23E-4D08-8218-6723FD95459B")]
    public struct ScriptResourceReference : IRalrovoSerializable 
    {
        #region Members

        /// <summary>
        /// Realna reference ke datovemu bodu
        /// </summary>
        public ResourceReference Reference;

        /// <summary>
        /// Id reference ze kterého se kopíruje do ScriptContextu<br />
        /// Kopíruje se jako Property s názvem Id.
        /// </summary>
        public String Id;

        /// <summary>
        /// stavy pod pro dp property podle citlivosti na bity
        /// </summary>
        public List<ScriptResourceReferenceState> States;

        /// <summary>
        /// rozdelovani
        /// </summary>
        public String Splitter;
    
        #endregion

        /// <summary>
        /// Konstruktor vytvoří normálně zinicializovanou instanci struktury.
        /// </summary>
        /// <param name="reference"><see cref="Reference" /></param>
        /// <param name="id"><see cref="Id" /></param>
        /// <param name="states"><see cref="States" /></param>
        /// <param name="splitter"><see cref="Splitter" /></param>
        public ScriptResourceReference(ResourceReference reference, String id, List<ScriptResourceReferenceState> states, String splitter)
        {
            // The states list is stored by reference, so later changes to the caller's list are
            // visible through this struct.
            Reference = reference;
            Id = id;
            States = states;
            Splitter = splitter;
        }

        #region IRalrovoSerializable Members

        /// <summary>
        /// A string representing the default name of this element during serialization
        /// </summary>
        public String DefaultName
        {
            get { return "r"; }
        }


        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
        {
            // The reference is read as a nested object under "resRef", the same name
            // ResourceReference reports as its DefaultName.
            Reference = reader.ReadObject<ResourceReference>("http://dev.example/scada/schemas", "resRef");
            Id = Core.Utility.StringHelper.InternSafe(reader.ReadValueAsAttribute<string>("http://dev.example/scada/schemas", "id", string.Empty));
            Splitter = Core.Utility.StringHelper.InternSafe(reader.ReadValueAsAttribute<string>("http://dev.example/scada/schemas", "spltr", string.Empty));
            // States is replaced by whatever the reader returns for "states", cast to a List of
            // ScriptResourceReferenceState.
            States = (List<ScriptResourceReferenceState>)reader.ReadListOfObjects<ScriptResourceReferenceState>("http://dev.example/scada/schemas", "states", "state");
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        /// <summary>
        /// Writes the structure to the provided IWriter.
        /// </summary>
        /// <param name="writer"></param>
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
        {
            writer.WriteObject("http://dev.example/scada/schemas", "resRef", Reference);
            writer.WriteValueAsAttribute<string>("http://dev.example/scada/schemas", "id", Id);
            writer.WriteValueAsAttribute<string>("http://dev.example/scada/schemas", "spltr", Splitter);

            // A null list and an empty list are treated alike here: neither writes a "states"
            // element.
            if (States != null && States.Count > 0)
            {
                writer.WriteListOfObjects<ScriptResourceReferenceState>("http://dev.example/scada/schemas", "states", "state", States);
            }
        }

        #endregion
    }
}
