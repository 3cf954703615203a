/*
 * Stores the plain data of one planning event: time range, state, numeric ids, value, priority,
 * comment, layer, a last-edit stamp and optional metadata keyed by string. Equality covers the
 * listed fields plus metadata content by key, treating a null map like an empty one; the hash uses
 * start and end ticks. ReadFrom supplies a default for every missing attribute and rebuilds the
 * metadata map from a list of items. WriteTo skips the edit stamp while LastEdited is still UtcMin
 * and skips metadata when there is none. IsValid only checks that Start precedes End.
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
    /// <summary>
    /// Trivial serializable struct
    /// </summary>
    [SerializationGuid("3DBBF697-E150-45D7-AFC2-676417C3C6B4")]
    public struct PlanningCalendarEventDefinition : IRalrovoSerializable
    {
        public DateTime Start;
        public DateTime End;
        public PlanningEventState State;
        public int Id;
        public int Value;
        public int SeriesId;
        public int Priority;
        public string Comment;
        public string ParentLayer;

        public string LastEditedBy;
        public DateTime LastEdited;
        
        /// <summary>
        /// May be null. Each entry is stored under its EventMetadata.Key when read.
        /// </summary>
        public Dictionary<string, EventMetadata> Metadata;

        public static bool operator ==(PlanningCalendarEventDefinition x, PlanningCalendarEventDefinition y)
        {
            // Counts are checked first, with null counting as 0, so a null map equals an empty
            // one. Then each key of x must exist in y with an equal EventMetadata. For example,
            // {a:(a,1)} equals {a:(a,1)} but not {a:(a,2)}.
            return
                x.Start == y.Start &&
                x.End == y.End &&
                x.State == y.State &&
                x.Id == y.Id &&
                x.Value == y.Value &&
                x.SeriesId == y.SeriesId &&
                x.Priority == y.Priority &&
                x.Comment == y.Comment &&
                x.LastEditedBy == y.LastEditedBy &&
                x.LastEdited.Ticks == y.LastEdited.Ticks &&
                (x.Metadata?.Count ?? 0) == (y.Metadata?.Count ?? 0) &&
                (x.Metadata == null || x.Metadata.Keys.All(k => y.Metadata.ContainsKey(k) && object.Equals(y.Metadata[k], x.Metadata[k])));
        }

        public static bool operator !=(PlanningCalendarEventDefinition x, PlanningCalendarEventDefinition y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is PlanningCalendarEventDefinition)) // type checking
                return false;
            return (this == (PlanningCalendarEventDefinition)obj);
        }

        public override int GetHashCode()
        {
            // Unchecked tick sum truncated to int; definitions equal under == share start and end,
            // so they share the hash.
            return (int)(Start.Ticks + End.Ticks);
        }

        #region IRalrovoSerializable Members

        public void ReadFrom(IReader reader)
        {
            // With Start and End both absent, both become UtcMax, so Start equals End and IsValid
            // is false.
            Start = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "start", DateTimeHelper.UtcMax);
            End = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "end", DateTimeHelper.UtcMax);
            Id = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "id", 0);
            // A missing state reads as Disabled.
            State = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "state", PlanningEventState.Disabled);
            Value = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "val", 0);
            SeriesId = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "ser", 0);
            Priority = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "p", 0);
            Comment = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "comment", string.Empty);
            ParentLayer = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "pLayer", string.Empty);
            LastEditedBy = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "lastEditedBy", string.Empty);
            // Defaults to UtcMin, the same marker WriteTo uses to decide whether to write the edit
            // stamp.
            LastEdited = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "lastEdited", DateTimeHelper.UtcMin);
            var meta = reader.ReadListOfObjects<EventMetadata>("http://dev.jalmedor.eu/scada/basic-props", "metadata", "item").ToArray();
            if(meta != null)
            {
                this.Metadata = new Dictionary<string, EventMetadata>(meta.Length);
                foreach(var m in meta)
                {
                    // Dictionary.Add throws ArgumentException on a duplicate key and
                    // ArgumentNullException on a null key, so such input fails the read.
                    this.Metadata.Add(m.Key, m);
                }
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "start", Start);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "end", End);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "id", Id, 0);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "state", State);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "val", Value);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "ser", SeriesId, 0);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "p", Priority);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "comment", Comment);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "pLayer", ParentLayer);

            //only save extra fields if they were set
            if(this.LastEdited != DateTimeHelper.UtcMin)
            {
                // Written only once LastEdited has moved off UtcMin, which pairs with the defaults
                // in ReadFrom.
                writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "lastEditedBy", LastEditedBy);
                writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "lastEdited", LastEdited);
            }

            // A null or empty map writes no metadata element at all.
            if(Metadata != null && Metadata.Keys.Count > 0)
            {
                // Only the values are written, as "item" elements; on read, each entry's key is
                // taken back from EventMetadata.Key.
                writer.WriteListOfObjects<EventMetadata>("http://dev.jalmedor.eu/scada/basic-props", "metadata", "item", Metadata.Values.ToArray());
            }
        }

        public string DefaultName
        {
            get { return "planCalDef"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(typeof(PlanningCalendarEventDefinition)); }
        }

        public bool IsValid
        {
            // A strict comparison, so an event with equal start and end is invalid.
            get { return this.Start < this.End; }
        }
        #endregion
    }
}
