/*
 * Value types for planning-calendar events and setup entries, all persisted as attributes through
 * IRalrovoSerializable. PlanningCalendarEventDefinition holds one event's timing, state, value,
 * series, priority and edit metadata. PlanningCalendarEvent wraps a definition with a revision
 * number and nests it as the child object "def". PlanningEventChange pairs a definition with a
 * PlanningEventCommand, and PlanningCalendarEventEndComparer orders events by end time.
 * PlanninCalendarSetupItem stores one labelled, coloured entry with integer, double and boolean
 * values plus an index.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Time;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using System;
using System.Collections.Generic;


namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    /// <summary>
    /// Pairs a date with a double value.
    /// </summary>
    internal struct mailHourState
    {
        public DateTime Date;
        public double Value;

        public mailHourState(DateTime date, double value)
        {
            Date = date;
            Value = value;
        }

    }

    public struct PlanningEventChange
    {
        public PlanningCalendarEventDefinition Definition;
        public PlanningEventCommand Command;

        public PlanningEventChange(PlanningCalendarEventDefinition definition, PlanningEventCommand command)
        {
            Definition = definition;
            Command = command;
        }
    }



    [SerializationGuid("3DBBF697-E150-45D7-AFC2-676417C3C6B4")]
    public struct PlanningCalendarEventDefinition : IRalrovoSerializable
    {

        /// <summary>
        /// Start and End read back as DateTimeHelper.UtcMax when missing, so a definition lacking
        /// both has Start equal to End and IsValid is false.
        /// </summary>
        public DateTime Start;
        public DateTime End;
        public PlanningEventState State;

        public int Id;
        public int Value;
        public int SeriesId;

        public int Priority;

        public string Comment;//[#1235]
        public string ParentLayer;
        public string LastEditedBy;
        public DateTime LastEdited;



        /// <summary>
        /// Compares every field except ParentLayer, so two definitions differing only in layer are
        /// equal. LastEdited is compared by Ticks, which ignores DateTimeKind.
        /// </summary>
        public static bool operator ==(PlanningCalendarEventDefinition x, PlanningCalendarEventDefinition y)
        {
            return (

                x.Start == y.Start &&
                x.End == y.End &&
                x.State == y.State &&
                x.Id == y.Id &&

                x.Value == y.Value &&
                x.SeriesId == y.SeriesId &&

                x.Priority == y.Priority &&
                x.Comment == y.Comment &&
                x.LastEditedBy == y.LastEditedBy &&
                x.LastEdited.Ticks == y.LastEdited.Ticks
                );
        }

        public static bool operator !=(PlanningCalendarEventDefinition x, PlanningCalendarEventDefinition y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            if (null == obj || !(obj is PlanningCalendarEventDefinition))
                return (false);

            return (this == (PlanningCalendarEventDefinition)obj);
        }

        public override int GetHashCode()
        {
            // Uses only Start and End, which equality also compares, so equal definitions hash
            // alike. Each Ticks value is below half of Int64.MaxValue, so the long sum cannot
            // overflow; in an unchecked context the int cast then keeps the low 32 bits.
            return (int) (this.Start.Ticks + this.End.Ticks);
        }


        public void ReadFrom(IReader reader)
        {

            // Missing attributes fall back to UtcMax times, id 0, Disabled state, zero value,
            // series and priority, empty strings, and UtcMin for LastEdited.
            this.Start = reader.ReadValueAsAttribute("http://props.example/scada/basic-props", "start", DateTimeHelper.UtcMax);
            this.End = reader.ReadValueAsAttribute("http://props.example/scada/basic-props", "end", DateTimeHelper.UtcMax);

            this.Id = reader.ReadValueAsAttribute("http://props.example/scada/basic-props", "id", 0);

            this.State = reader.ReadValueAsAttribute("http://props.example/scada/basic-props", "state", PlanningEventState.Disabled);

            this.Value = reader.ReadValueAsAttribute("http://props.example/scada/basic-props", "val", 0);
            this.SeriesId = reader.ReadValueAsAttribute("http://props.example/scada/basic-props", "ser", 0);

            this.Priority = reader.ReadValueAsAttribute("http://props.example/scada/basic-props", "p", 0);

            this.Comment = reader.ReadValueAsAttribute("http://props.example/scada/basic-props", "comment", string.Empty);
            this.ParentLayer = reader.ReadValueAsAttribute("http://props.example/scada/basic-props", "pLayer", string.Empty);
            this.LastEditedBy = reader.ReadValueAsAttribute("http://props.example/scada/basic-props", "lastEditedBy", string.Empty);
            this.LastEdited = reader.ReadValueAsAttribute("http://props.example/scada/basic-props", "lastEdited", DateTimeHelper.UtcMin);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://props.example/scada/basic-props", "start", this.Start);
            writer.WriteValueAsAttribute("http://props.example/scada/basic-props", "end", this.End);

            // The extra 0 matches the default ReadFrom uses for id; the "ser" write below passes 0
            // the same way.
            writer.WriteValueAsAttribute("http://props.example/scada/basic-props", "id", this.Id, 0);

            writer.WriteValueAsAttribute("http://props.example/scada/basic-props", "state", this.State);

            writer.WriteValueAsAttribute("http://props.example/scada/basic-props", "val", this.Value);
            writer.WriteValueAsAttribute("http://props.example/scada/basic-props", "ser", this.SeriesId, 0);

            writer.WriteValueAsAttribute("http://props.example/scada/basic-props", "p", this.Priority);

            writer.WriteValueAsAttribute("http://props.example/scada/basic-props", "comment", this.Comment);
            writer.WriteValueAsAttribute("http://props.example/scada/basic-props", "pLayer", this.ParentLayer);

            // Edit metadata is written only when LastEdited has been set. Otherwise both
            // attributes are omitted, and ReadFrom restores an empty LastEditedBy and UtcMin even
            // if LastEditedBy held text.
            if (this.LastEdited != DateTimeHelper.UtcMin) // [#12074]
            {
                writer.WriteValueAsAttribute("http://props.example/scada/basic-props", "lastEditedBy", this.LastEditedBy);
                writer.WriteValueAsAttribute("http://props.example/scada/basic-props", "lastEdited", this.LastEdited);
            }
        }

        public string DefaultName { get { return "planCalDef"; } }

        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }


        /// <summary>
        /// Requires Start strictly before End; a zero-length event, such as one with both times at
        /// the UtcMax default, is invalid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return (this.Start < this.End);
            }
        }

    }

    /// <summary>
    /// Orders events by Definition.End ascending, ignoring Start and Revision, so events ending at
    /// the same instant compare as equal.
    /// </summary>
    public class PlanningCalendarEventEndComparer : IComparer<PlanningCalendarEvent>
    {
        public static readonly PlanningCalendarEventEndComparer Default = new PlanningCalendarEventEndComparer();

        public int Compare(PlanningCalendarEvent x, PlanningCalendarEvent y)
        {
            return x.Definition.End.CompareTo(y.Definition.End);
        }
    }

    [SerializationGuid("1F703A46-134E-4822-BA53-5EC850914760")]
    public struct PlanningCalendarEvent : IRalrovoSerializable
    {
        /// <summary>
        /// Every field is at its default: revision 0 and a definition with default(DateTime) times
        /// and null strings, not the UtcMax and UtcMin values ReadFrom applies to missing
        /// attributes.
        /// </summary>
        public static readonly PlanningCalendarEvent Empty = new PlanningCalendarEvent();

        public int Revision;
        public PlanningCalendarEventDefinition Definition;

        /// <summary>
        /// Copies the revision and each definition field one by one, ParentLayer included.
        /// </summary>
        public PlanningCalendarEvent Clone()
        {
            PlanningCalendarEvent o = new PlanningCalendarEvent();

            o.Revision = Revision;

            o.Definition.Start = Definition.Start;
            o.Definition.End = Definition.End;
            o.Definition.State = Definition.State;
            o.Definition.Id = Definition.Id;

            o.Definition.Value = Definition.Value;

            o.Definition.SeriesId = Definition.SeriesId;

            o.Definition.Priority = Definition.Priority;
            o.Definition.Comment = Definition.Comment;

            o.Definition.ParentLayer = Definition.ParentLayer;
            o.Definition.LastEditedBy = Definition.LastEditedBy;
            o.Definition.LastEdited = Definition.LastEdited;

            return o;
        }

        /// <summary>
        /// Definition equality ignores ParentLayer, so events differing only there are equal here
        /// too.
        /// </summary>
        public static bool operator ==(PlanningCalendarEvent x, PlanningCalendarEvent y)
        {
            return (
                x.Revision == y.Revision &&
                x.Definition == y.Definition
                );
        }

        public static bool operator !=(PlanningCalendarEvent x, PlanningCalendarEvent y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            if (null == obj || !(obj is PlanningCalendarEvent))
                return (false);

            return (this == (PlanningCalendarEvent)obj);
        }
        
        public override int GetHashCode()
        {
            // Same formula as the definition's hash and ignores Revision; equal events still hash
            // alike because equality also compares both times.
            return (int)(this.Definition.Start.Ticks + this.Definition.End.Ticks);
        }

        public override string ToString()
        {
            // For example, id 7, value 3 and comment "x" print as start->end:ID=7,Value=3 [x],
            // with both times in the current culture's DateTime format.
            return string.Format("{0}->{1}:ID={2},Value={3} [{4}]", Definition.Start, Definition.End, Definition.Id, Definition.Value, Definition.Comment);
        }

        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

        public string DefaultName { get { return "planCalEvent"; } }

        public void ReadFrom(IReader reader)
        {
            this.Revision = reader.ReadValueAsAttribute("http://props.example/scada/basic-props", "rev", 0);

            // The definition is a nested child named "def", read after the revision attribute,
            // mirroring WriteTo.
            this.Definition = reader.ReadObject<PlanningCalendarEventDefinition>("http://props.example/scada/basic-props", "def", new object[] { });
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://props.example/scada/basic-props", "rev", this.Revision);



            writer.WriteObject("http://props.example/scada/basic-props", "def", this.Definition);
        }
    }

    [SerializationGuid("CAAE2DFD-1BEF-40A6-B172-9EA97E767C98")]
    public struct PlanninCalendarSetupItem:IRalrovoSerializable
    {
        public Int64 IntValue;
        public Double DoubleValue;
        public bool BoolValue;
        public string Label;
        /// <summary>
        /// WPF colour type from System.Windows.Media; a missing "c" attribute reads as black.
        /// </summary>
        public System.Windows.Media.Color Color;
        public Int64 Index;
        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "i"; }
        }

        public void ReadFrom(IReader reader)
        {
            this.IntValue = reader.ReadValueAsAttribute("http://props.example/scada/basic-props", "iv", 0L);
            this.DoubleValue = reader.ReadValueAsAttribute("http://props.example/scada/basic-props", "dv", (double)0);
            this.BoolValue = reader.ReadValueAsAttribute("http://props.example/scada/basic-props", "bv", false);
            this.Label = reader.ReadValueAsAttribute("http://props.example/scada/basic-props", "l", "");
            this.Color = reader.ReadValueAsAttribute("http://props.example/scada/basic-props", "c", System.Windows.Media.Colors.Black);
            // Defaults to the IntValue read above, so IntValue must be read first; for example,
            // iv=5 with no "i" attribute gives Index 5.
            this.Index = reader.ReadValueAsAttribute("http://props.example/scada/basic-props", "i",IntValue);
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            // Writes every field unconditionally, Index included, so a written item always carries
            // its own "i" and never falls back to IntValue on read.
            writer.WriteValueAsAttribute("http://props.example/scada/basic-props", "iv", this.IntValue);
            writer.WriteValueAsAttribute("http://props.example/scada/basic-props", "dv", this.DoubleValue);
            writer.WriteValueAsAttribute("http://props.example/scada/basic-props", "bv", this.BoolValue);
            writer.WriteValueAsAttribute("http://props.example/scada/basic-props", "l", this.Label);
            writer.WriteValueAsAttribute("http://props.example/scada/basic-props", "c", this.Color);
            writer.WriteValueAsAttribute("http://props.example/scada/basic-props", "i", this.Index);
        }

        #endregion
    }

}
