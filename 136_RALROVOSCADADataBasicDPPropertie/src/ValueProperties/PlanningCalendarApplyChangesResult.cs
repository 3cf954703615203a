/*
 * Result records for applying planning calendar changes. Each item pairs an event id with its
 * command and apply status, and the result wraps an array of such items. Both types can only be
 * written, since ReadFrom throws NotSupportedException. WriteTo on the result emits the array as
 * an "items" list of "i" elements, and each item writes itself as three attributes in the same
 * namespace.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuid("075042E5-478C-4635-A229-FA126FF36204")]
    public struct PlanningCalendarApplyChangesResultItem : IRalrovoSerializable
    {
        public PlanningCalendarApplyStatus Status;
        public ActionProperties.PlanningEventCommand Command;
        public int EventId;

        /// <summary>
        /// Formats with the invariant culture, so the id and enum text come out the same on any
        /// thread locale.
        /// </summary>
        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "Id:{0}, cmd:{1}, status:{2}", EventId, Command, Status);
        }
        

        public string DefaultName
        {
            get { return "pcacri"; }
        }

        public System.Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid( GetType() ); }
        }

        public void ReadFrom(IReader reader)
        {
            // Reading is not supported; a stream holding these records cannot be turned back into
            // items.
            throw new System.NotSupportedException();
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<int>(NamespaceConstants.Basic_DP_Properties, "id", EventId);
            writer.WriteValueAsAttribute<ActionProperties.PlanningEventCommand>(NamespaceConstants.Basic_DP_Properties, "cmd", Command);
            writer.WriteValueAsAttribute<PlanningCalendarApplyStatus>(NamespaceConstants.Basic_DP_Properties, "status", Status);
        }
    }

    [SerializationGuid("7EB547E3-5653-42A1-B78B-598F4AFCA110")]
    public struct PlanningCalendarApplyChangesResult : IRalrovoSerializable
    {
        /// <summary>
        /// May be null; WriteTo then emits no items list at all rather than an empty one.
        /// </summary>
        public PlanningCalendarApplyChangesResultItem[] Result;        

        public string DefaultName
        {
            get { return "pcacr"; }
        }

        public System.Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            throw new System.NotSupportedException();
        }

        public void WriteTo(IWriter writer)
        {
            if (Result != null)
            {
                writer.WriteListOfObjects<PlanningCalendarApplyChangesResultItem>(NamespaceConstants.Basic_DP_Properties,
                    "items", "i", Result);
            }
        }
    }
}
