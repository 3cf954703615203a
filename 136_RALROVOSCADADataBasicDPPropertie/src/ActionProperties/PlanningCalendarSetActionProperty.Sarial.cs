using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using System;
using System.Linq;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    /// <summary>
    /// Ergänzt die Kalender-Spezifischen DP-Items um Serialisierungscode.
    /// </summary>
    [SerializationGuidAttribute("6EAE1458-EAE2-48B7-8EE2-B802DECE7A31")]
    public struct PlanningCalendarEventChange : IRalrovoSerializable
    {
        /// <summary>
        /// Command.
        /// </summary>
        public PlanningEventCommand Command;
        /// <summary>
        /// Definition
        /// </summary>
        public PlanningCalendarEventDefinition Definition;

        #region IRalrovoSerializable implementation

        /// <summary>
        /// GUID für den Klassen-typ
        /// </summary>
        public Guid TypeId
        {
            // Resolved from the SerializationGuidAttribute on the runtime type. Changing that GUID
            // breaks reading data stored under the old one.
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        /// <summary>
        /// Der Vorgabename für diese Eigenschaft innerhalb der DataPoint-Etikette.
        /// Es ist zu beachten, dass dieser Name nur vom uns direkt (d.h. z.B. innerhalb der Serialisierung einer Etikette, nicht jedoch innerhalb der
        /// Property <see cref="Name"/> genutzt wird - dort ist es gestattet, mehrere Vorkommen mit gleichem Namen zu haben.
        /// </summary>
        public string DefaultName
        {
            // Default name used when this item is serialized.
            get { return "planCalEvents"; }
        }

        /// <summary>
        /// Liest den Inhalt einer Instanz dieses Steuerungsobjekt-Attributs aus einer Object-XML-Repräsentation. 
        /// </summary>
        /// <param name="reader">Stream aus dem der Zustand gelesen wird.</param>
        public void ReadFrom(IReader reader)
        {
            // A missing "cmd" attribute becomes PlanningEventCommand.Undefined.
            Command = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "cmd", PlanningEventCommand.Undefined);
            // The definition is read under "def". The field takes whatever the reader returns.
            Definition = reader.ReadObject<PlanningCalendarEventDefinition>("http://dev.jalmedor.eu/scada/basic-props", "def");
        }

        /// <summary>
        /// Schreibt den Zustand des Steuerungsobjekt-Attributs in einen Object-XML- bzw. Error-XML-Stream.
        /// </summary>
        /// <param name="writer">Stream in den der Zustand geschrieben wird.</param>
        public void WriteTo(IWriter writer)
        {
            // "cmd" is written as an attribute and must precede the "def" element, mirroring
            // ReadFrom.
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "cmd", Command);
            // Element name "def" must match the read side.
            writer.WriteObject("http://dev.jalmedor.eu/scada/basic-props", "def", Definition);
        }
        #endregion

    }

    /// <summary>
    /// Ein Layer von Änderungen des Kalenders 
    /// </summary>
    [SerializationGuidAttribute("54FCA102-2A9D-42CD-ADB0-45C80B8B43B0")]
    public struct PlanningCalendarLayer : IRalrovoSerializable
    {
        /// <summary>
        /// Gibt eine leere Instanz wieder.
        /// </summary>
        public static readonly PlanningCalendarSetActionWrapperValue Empty = new PlanningCalendarSetActionWrapperValue()
        {
        };
        /// <summary>
        /// Liste von Zustandsberschreibungen
        /// </summary>
        public PlanningCalendarEventChange[] Changes;
        /// <summary>
        /// Der Name des Zustands für sinnvolle Ausgaben
        /// </summary>
        public string Name;

        #region IRalrovoSerializable implementation

        /// <summary>
        /// GUID für den Klassen-typ
        /// </summary>
        public Guid TypeId
        {
            // Taken from the type's SerializationGuidAttribute. It must stay stable for stored
            // data to load.
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        /// <summary>
        /// Der Vorgabename für diese Eigenschaft innerhalb der DataPoint-Etikette.
        /// Es ist zu beachten, dass dieser Name nur vom uns direkt (d.h. z.B. innerhalb der Serialisierung einer Etikette, nicht jedoch innerhalb der
        /// Property <see cref="Name"/> genutzt wird - dort ist es gestattet, mehrere Vorkommen mit gleichem Namen zu haben.
        /// </summary>
        public string DefaultName
        {
            // Default name used when this layer is serialized.
            get { return "planCalLayer"; }
        }

        /// <summary>
        /// Liest den Inhalt einer Instanz dieses Steuerungsobjekt-Attributs aus einer Object-XML-Repräsentation. 
        /// </summary>
        /// <param name="reader">Stream aus dem der Zustand gelesen wird.</param>
        public void ReadFrom(IReader reader)
        {
            // An empty string is used when the "name" attribute is absent.
            Name = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/scada/basic-props", "name", "");
            // The changes list is read under "changes" with item tag "ch".
            var changes = reader.ReadListOfObjects<PlanningCalendarEventChange>("http://dev.jalmedor.eu/scada/basic-props", "changes", "ch");
            // When the list is absent, Changes keeps its previous value instead of being cleared.
            if (changes != null)
                Changes = changes.ToArray();
        }

        /// <summary>
        /// Schreibt den Zustand des Steuerungsobjekt-Attributs in einen Object-XML- bzw. Error-XML-Stream.
        /// </summary>
        /// <param name="writer">Stream in den der Zustand geschrieben wird.</param>
        public void WriteTo(IWriter writer)
        {
            // An empty or null Changes array writes nothing, so after reading back such a layer
            // Changes stays null.
            if (Changes != null && Changes.Length > 0)
                writer.WriteListOfObjects("http://dev.jalmedor.eu/scada/basic-props", "changes", "ch", Changes);
        }

        #endregion
    }

    /// <summary>
    /// Zustandsdaten für den Satz-Befehl des Kalenders
    /// </summary>
    [SerializationGuidAttribute("E26BB628-00D8-4CA8-A4CB-EF34B642B5E7")]
    public struct PlanningCalendarSetActionWrapperValue : IRalrovoSerializable
    {
        /// <summary>
        /// Gibt eine leere Instanz wieder.
        /// </summary>
        public static readonly PlanningCalendarSetActionWrapperValue Empty = new PlanningCalendarSetActionWrapperValue()
        {
        };

        /// <summary>
        /// Liste von Zustandsberschreibungen
        /// </summary>
        public PlanningCalendarEventChange[] Changes;

        /// <summary>
        /// Neue Version der Schichten.
        /// </summary>
        public PlanningCalendarLayer[] Layers;

        #region IRalrovoSerializable implementation

        /// <summary>
        /// GUID für den Klassen-typ
        /// </summary>
        public Guid TypeId
        {
            // Taken from the type's SerializationGuidAttribute. It must stay stable for stored
            // data to load.
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        /// <summary>
        /// Der Vorgabename für diese Eigenschaft innerhalb der DataPoint-Etikette.
        /// Es ist zu beachten, dass dieser Name nur vom uns direkt (d.h. z.B. innerhalb der Serialisierung einer Etikette, nicht jedoch innerhalb der
        /// Property <see cref="Name"/> genutzt wird - dort ist es gestattet, mehrere Vorkommen mit gleichem Namen zu haben.
        /// </summary>
        public string DefaultName
        {
            // Default name used when this value is serialized.
            get { return "planCalSetActionWrapperVal"; }
        }

        /// <summary>
        /// Liest den Inhalt einer Instanz dieses Steuerungsobjekt-Attributs aus einer Object-XML-Repräsentation. 
        /// </summary>
        /// <param name="reader">Stream aus dem der Zustand gelesen wird.</param>
        public void ReadFrom(IReader reader)
        {
            // Changes is cleared first, so a missing list reads as null and not as leftover data.
            // Layers is not cleared.
            Changes = null;

            // Layers are read from the "changes" container with item tag "layer". Both lists share
            // the same container name.
            var layers = reader.ReadListOfObjects<PlanningCalendarLayer>("http://dev.jalmedor.eu/scada/basic-props", "changes", "layer");
            // When no layers are found, Layers keeps its earlier value.
            if (layers != null)
                Layers = layers.ToArray();

            // The change list uses the same container name with item tag "ch".
            var changes = reader.ReadListOfObjects<PlanningCalendarEventChange>("http://dev.jalmedor.eu/scada/basic-props", "changes", "ch");
            // Changes stays null when the list is absent.
            if (changes != null)
                Changes = changes.ToArray();
        }

        /// <summary>
        /// Schreibt den Zustand des Steuerungsobjekt-Attributs in einen Object-XML- bzw. Error-XML-Stream.
        /// </summary>
        /// <param name="writer">Stream in den der Zustand geschrieben wird.</param>
        public void WriteTo(IWriter writer)
        {
            // Only Changes is written, and only when it is non-empty.
            if (Changes != null && Changes.Length > 0)
                writer.WriteListOfObjects("http://dev.jalmedor.eu/scada/basic-props", "changes", "ch", Changes);
        }

        #endregion
    }
}
