/*
 * Pairs a revision number with an event definition, and provides a comparer that orders events by
 * the definition's end time. Two events are equal only when the revisions match and the
 * definitions compare equal under their own operator. The hash is the sum of start and end ticks,
 * the same as the definition's. Clone copies each definition field and builds a new metadata
 * dictionary. Serialization writes the revision as attribute "rev" and the definition as child
 * "def".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Time;
using RALROVO.SCADA.Shared.Runtime;
using Microsoft.Extensions.Logging;
using RALROVO.SCADA.Shared;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    public class PlanningCalendarEventEndComparer : IComparer<PlanningCalendarEvent>
    {
        /// <summary>
        /// Stateless, so one shared instance serves every sort.
        /// </summary>
        public static readonly PlanningCalendarEventEndComparer Default = new PlanningCalendarEventEndComparer();

        public int Compare(PlanningCalendarEvent x, PlanningCalendarEvent y)
        {
            // Events with equal End compare as 0, so their relative order is left to the sorting
            // algorithm.
            return x.Definition.End.CompareTo(y.Definition.End);
        }
    }

    /// <summary>
    /// Serializable calendar event
    /// </summary>
    [SerializationGuid("1F703A46-134E-4822-BA53-5EC850914760")]
    public struct PlanningCalendarEvent : IRalrovoSerializable
    {
        /// <summary>
        /// The default struct: revision 0, minimum start and end times, null strings and null
        /// Metadata.
        /// </summary>
        public static readonly PlanningCalendarEvent Empty;

        public int Revision;
        public PlanningCalendarEventDefinition Definition;

        /// <summary>
        /// Deep copy.
        /// </summary>
        public PlanningCalendarEvent Clone()
        {
            // Copies fields one by one rather than by struct assignment, so the metadata map can
            // be replaced below.
            PlanningCalendarEvent clone = new PlanningCalendarEvent();
            clone.Revision = Revision;

            clone.Definition.Start = Definition.Start;
            clone.Definition.End = Definition.End;
            clone.Definition.State = Definition.State;
            clone.Definition.Id = Definition.Id;
            clone.Definition.Value = Definition.Value;
            clone.Definition.SeriesId = Definition.SeriesId;
            clone.Definition.Priority = Definition.Priority;

            clone.Definition.Comment = Definition.Comment;
            clone.Definition.ParentLayer = Definition.ParentLayer;
            clone.Definition.LastEditedBy = Definition.LastEditedBy;
            clone.Definition.LastEdited = Definition.LastEdited;

            // Null metadata stays null in the clone.
            if(Definition.Metadata != null)
            {
                // A new dictionary with the same entries, so adding or removing keys on the clone
                // leaves the original's map unchanged.
                clone.Definition.Metadata = new Dictionary<string, EventMetadata>(Definition.Metadata);
            }

            return clone;
        }

        /// <summary>
        /// Backwards compatible comparison. Slow.
        /// Used only for comparison between client_local and original_server, which is rare.
        /// Also used to compare returning calendars from server to client.
        /// </summary>
        public static bool operator ==(PlanningCalendarEvent x, PlanningCalendarEvent y)
        {
            return
                x.Revision == y.Revision &&
                x.Definition == y.Definition;
        }

        public static bool operator !=(PlanningCalendarEvent x, PlanningCalendarEvent y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is PlanningCalendarEvent)) // type checking
                return false;
            return (this == (PlanningCalendarEvent)obj);
        }

        public override int GetHashCode()
        {
            // The unchecked sum of ticks is truncated to int. Equal events share start and end, so
            // they always hash alike.
            return (int)(Definition.Start.Ticks + Definition.End.Ticks);
        }

        public override string ToString()
        {
            // Yields text like "start->end:ID=5,Value=2 [comment]", using the current culture's
            // DateTime format.
            return string.Format("{0}->{1}:ID={2},Value={3} [{4}]",
                Definition.Start, Definition.End, Definition.Id, Definition.Value, Definition.Comment);
        }

        #region IRalrovoSerializable Members

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(typeof(PlanningCalendarEvent)); }
        }

        public string DefaultName
        {
            get { return "planCalEvent"; }
        }

        public void ReadFrom(IReader reader)
        {
            // A missing "rev" attribute reads as revision 0.
            Revision = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "rev", 0);

            // The definition fills itself through its own ReadFrom.
            Definition = reader.ReadObject<PlanningCalendarEventDefinition>("http://dev.jalmedor.eu/scada/basic-props", "def");
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "rev", Revision);

            writer.WriteObject("http://dev.jalmedor.eu/scada/basic-props", "def", Definition);
        }

        #endregion
    }
}
