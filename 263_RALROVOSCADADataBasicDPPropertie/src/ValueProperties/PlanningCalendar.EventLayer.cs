/*
 * Holds one layer of a planning calendar and its setup items, and converts both to and from the
 * serializer's attribute and list format. ReadFrom fills the layer, sorts its events by start time
 * and indexes the setup items by Index into ItemsList. The GetItem lookups then read ItemsList
 * using an event definition's Value as the key. WriteTo reads the writer's serialization
 * parameters to decide two things: whether to write a per-principal editable flag or the rights
 * list, and whether to write all events or only the current local week. Clone returns a copy with
 * new event, permission and metadata containers but shares the item list and dictionary.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    /// <summary>
    /// A struct, so each copy held in Items or ItemsList is a separate value, and changing one does
    /// not change the other.
    /// </summary>
    [SerializationGuidAttribute("CAAE2DFD-1BEF-40A6-B172-9EA97E767C98")]
    public struct PlanninCalendarSetupItem : IRalrovoSerializable
    {
        public long IntValue;
        public double DoubleValue;
        public bool BoolValue;
        public string Label;
        public Color Color;
        /// <summary>
        /// Key under which ReadFrom stores this item in EventLayer.ItemsList.
        /// </summary>
        public long Index;


        public string DefaultName => "i";

        public void ReadFrom(IReader reader)
        {
            // IntValue must be read before Index, because Index uses the value just read as its
            // fallback.
            IntValue = reader.ReadValueAsAttribute<long>(SerializationNamespaces.SCADA_BASIC_PROPS, "iv", 0);
            DoubleValue = reader.ReadValueAsAttribute<double>(SerializationNamespaces.SCADA_BASIC_PROPS, "dv", 0);
            BoolValue = reader.ReadValueAsAttribute<bool>(SerializationNamespaces.SCADA_BASIC_PROPS, "bv", false);
            Label = reader.ReadValueAsAttribute<string>(SerializationNamespaces.SCADA_BASIC_PROPS, "l", "");
            // The colour is stored as a hex string and converted here. A missing attribute gives
            // the fixed hex default.
            Color = reader.ReadValueAsAttribute<string>(SerializationNamespaces.SCADA_BASIC_PROPS, "c", "#FFFFFFFF").ColorFromHexString();
            // Older data without an "i" attribute falls back to IntValue. For example, an item
            // with iv=3 and no i gets Index 3.
            Index = reader.ReadValueAsAttribute<long>(SerializationNamespaces.SCADA_BASIC_PROPS, "i", IntValue);
        }

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(SerializationNamespaces.SCADA_BASIC_PROPS, "iv", IntValue);
            writer.WriteValueAsAttribute(SerializationNamespaces.SCADA_BASIC_PROPS, "dv", DoubleValue);
            writer.WriteValueAsAttribute(SerializationNamespaces.SCADA_BASIC_PROPS, "bv", BoolValue);
            writer.WriteValueAsAttribute(SerializationNamespaces.SCADA_BASIC_PROPS, "l", Label);
            writer.WriteValueAsAttribute(SerializationNamespaces.SCADA_BASIC_PROPS, "c", Color.ColorToHexString());
            writer.WriteValueAsAttribute(SerializationNamespaces.SCADA_BASIC_PROPS, "i", Index);
        }
    }


    [SerializationGuidAttribute("1595E4F1-D862-4D12-A3D8-CAF5E32322E2")]
    public class EventLayer : IRalrovoSerializable
    {
        public int DefaultValue;
        public string Name;
        public string Type;

        public int Order;
        public PermissionOwner[] User_Permissions;
        /// <summary>
        /// ReadFrom sorts this array by Definition.Start. Code that assigns the array directly has
        /// to keep that order itself.
        /// </summary>
        public PlanningCalendarEvent[] Events_MustBeSortedByStart;
        public TimeSpan EditableOnlyBeforeMidnight;
        public List<PlanninCalendarSetupItem> Items;
        /// <summary>
        /// Built from Items in ReadFrom. Maps Index to item, and the GetItem methods look items up
        /// here.
        /// </summary>
        public Dictionary<long, PlanninCalendarSetupItem> ItemsList;

        public Dictionary<string, EventMetadata> Metadata;

        public EventLayer Clone()
        {

            EventLayer clonedLayer = new EventLayer();

            clonedLayer.Name = this.Name;
            clonedLayer.Type = this.Type;
            clonedLayer.DefaultValue = this.DefaultValue;

            clonedLayer.EditableOnlyBeforeMidnight = this.EditableOnlyBeforeMidnight;
            // Items and ItemsList are assigned by reference, so the clone and the original share
            // the same list and dictionary instances.
            clonedLayer.Items = this.Items;
            clonedLayer.ItemsList = this.ItemsList;



            if (this.Events_MustBeSortedByStart != null)
            {
                int numOfEvents = this.Events_MustBeSortedByStart.Length;
                // The clone gets a new array of the same length, so replacing an entry in one
                // layer's array does not affect the other.
                clonedLayer.Events_MustBeSortedByStart = new PlanningCalendarEvent[numOfEvents];
                this.Events_MustBeSortedByStart.CopyTo(clonedLayer.Events_MustBeSortedByStart, 0);
            }
            else
            {
                clonedLayer.Events_MustBeSortedByStart = null;
            }

            if (this.User_Permissions != null)
            {
                int numOfUsers = this.User_Permissions.Length;
                clonedLayer.User_Permissions = new PermissionOwner[numOfUsers];
                this.User_Permissions.CopyTo(clonedLayer.User_Permissions, 0);
            }

            if (this.Metadata != null)
            {
                // A new dictionary with the same key/value pairs, so adding or removing keys on
                // the clone leaves the original unchanged.
                clonedLayer.Metadata = new Dictionary<string, EventMetadata>(this.Metadata);
            }
            return clonedLayer;
        }

        /// <summary>
        /// returns layer events defined by given UTC interval
        /// </summary>
        /// <param name="from">UTC</param>
        /// <param name="to">UTC</param>
        /// <returns></returns>
        public Dictionary<int, PlanningCalendarEvent> GetLayerEventsFromTo(DateTime from, DateTime to)
        {
            // Keys are 0, 1, 2… assigned in array order. Because the array is sorted, key order
            // follows start order.
            Dictionary<int, PlanningCalendarEvent> edits = new Dictionary<int, PlanningCalendarEvent>();
            if (this.Events_MustBeSortedByStart != null)
            {
                foreach (var item in this.Events_MustBeSortedByStart)
                {
                    var ev = item;

                    // Only the start time is tested, and both ends are inclusive. For example,
                    // with from=08:00 and to=10:00, an event starting 07:30 and lasting into 09:00
                    // is left out, while one starting exactly 10:00 is kept.
                    if (ev.Definition.Start >= from && ev.Definition.Start <= to)
                    {
                        edits.Add(edits.Count, ev);
                    }
                }
            }

            return edits;
        }

        public bool IsSumLayer()
        {
            // Either condition is enough, so a layer named "Sum" counts as a sum layer whatever
            // its Type is.
            return Type == "sum" || Name == "Sum";
        }

        public string GetSumLayerType()
        {
            if (this.Metadata != null)
            {
                EventMetadata sumTypeMetadata = null;
                // Returns null when there is no metadata or no "sumType" entry.
                if (this.Metadata.TryGetValue("sumType", out sumTypeMetadata))
                {
                    return sumTypeMetadata.Value;
                }
            }
            return null;

        }

        public bool UserCanEditateLayer(PrincipalBase principal)
        {
            // Returns true as soon as any owner permits the principal. An empty array gives false.
            foreach (var PermissionOwner in this.User_Permissions)
            {
                if (PermissionOwner.IsPermitted(principal))
                    return true;
            }
            return false;
        }


        public long GetItemIntValue(PlanningCalendarEventDefinition planDef)
        {
            // The dictionary indexer throws KeyNotFoundException when no item has an Index equal
            // to planDef.Value. The same applies to the label and colour lookups below.
            return ItemsList[planDef.Value].IntValue;
        }

        public string GetItemLabel(PlanningCalendarEventDefinition planDef)
        {
            return ItemsList[planDef.Value].Label;
        }

        public Color GetItemColor(PlanningCalendarEventDefinition planDef)
        {
            return ItemsList[planDef.Value].Color;
        }

        public void SetImplicitDomainFunc(Func<string> getImplicitDomain)
        {
            if (this.User_Permissions != null)
                foreach (PermissionOwner usrperm in User_Permissions)
                {
                    // The null-conditional skips null entries in the permissions array.
                    usrperm?.SetImplicitDomainFunc(getImplicitDomain);
                }
        }


        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public string DefaultName => "layer";

        public void ReadFrom(IReader reader)
        {
            DefaultValue = reader.ReadValueAsAttribute<int>(SerializationNamespaces.SCADA_BASIC_PROPS, "defaultValue", 0);
            Name = reader.ReadValueAsAttribute<string>(SerializationNamespaces.SCADA_BASIC_PROPS, "name", "");
            Type = reader.ReadValueAsAttribute<string>(SerializationNamespaces.SCADA_BASIC_PROPS, "type", "");
            // Sets Type after reading so that IsSumLayer and any parsing that relies on Type treat
            // the layer consistently.
            if ((Type == "") && (Name == "Sum"))
            {
                //typ layeru pokud neni obsazen a nazev nazev layeru je Sum
                //defaultni nastaveni aby sedel parsing
                Type = "sum";
            }
            // A missing attribute reads as zero, which matches WriteTo leaving the attribute out
            // when Ticks is zero.
            EditableOnlyBeforeMidnight = reader.ReadValueAsAttribute<TimeSpan>(SerializationNamespaces.SCADA_BASIC_PROPS, "editableOnlyBeforeMidnight", TimeSpan.FromDays(0));

            User_Permissions = reader.ReadListOfObjects<PermissionOwner>(SerializationNamespaces.APP_PERMISSIONS, "rights", "r").ToArray();


            var events_unsorted = reader.ReadListOfObjects<PlanningCalendarEvent>(SerializationNamespaces.SCADA_BASIC_PROPS, "events", "e");

            Items = (List<PlanninCalendarSetupItem>)reader.ReadListOfObjects<PlanninCalendarSetupItem>(SerializationNamespaces.SCADA_BASIC_PROPS, "items");
            this.ItemsList = new Dictionary<long, PlanninCalendarSetupItem>(Items.Count);

            foreach (var item in Items)
            {
                // Indexer assignment rather than Add, so with a duplicate Index the later item in
                // the list replaces the earlier one.
                ItemsList[item.Index] = item;
            }



            if (events_unsorted != null)
            {
                // Sorting here sets up the start-ordered invariant that Events_MustBeSortedByStart
                // relies on. When there are no events, the result is an empty array, not null.
                Events_MustBeSortedByStart = events_unsorted.OrderBy(i => i.Definition.Start).ToArray();
            }
            else
            {
                Events_MustBeSortedByStart = new PlanningCalendarEvent[0];
            }

            EventMetadata[] metadataArray = reader.ReadListOfObjects<EventMetadata>(SerializationNamespaces.SCADA_BASIC_PROPS, "metadata", "item").ToArray();
            if (metadataArray != null)
            {
                this.Metadata = new Dictionary<string, EventMetadata>(metadataArray.Length);
                foreach (var item in metadataArray)
                {
                    // Dictionary.Add throws ArgumentException if two metadata entries share a Key.
                    this.Metadata.Add(item.Key, item);
                }
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(SerializationNamespaces.SCADA_BASIC_PROPS, "name", this.Name);
            writer.WriteValueAsAttribute(SerializationNamespaces.SCADA_BASIC_PROPS, "type", this.Type);
            writer.WriteValueAsAttribute(SerializationNamespaces.SCADA_BASIC_PROPS, "defaultValue", this.DefaultValue);
            // A zero TimeSpan is left out of the output. ReadFrom restores it as the default zero.
            if (EditableOnlyBeforeMidnight.Ticks != 0)
                writer.WriteValueAsAttribute(SerializationNamespaces.SCADA_BASIC_PROPS, "editableOnlyBeforeMidnight", this.EditableOnlyBeforeMidnight);

            PrincipalBase serializationPrincipal = writer.SerializationParameters?.GetData<PrincipalBase>("SerPrincip", null);
            // Defaults to false when the writer has no serialization parameters or the flag is not
            // set.
            bool isForServer = writer.SerializationParameters?.GetData<bool>("SerWithoutServerProps", false) ?? false;



            // When a principal is supplied, only that principal's computed "editable" flag is
            // written, and the rights list is left out.
            if (serializationPrincipal != null)
            {
                bool IsLayerEditable = UserCanEditateLayer(serializationPrincipal);


                writer.WriteValueAsAttribute(SerializationNamespaces.SCADA_BASIC_PROPS, "editable", IsLayerEditable);
            }
            else
            {
                if (User_Permissions != null)
                {
                    // An empty rights array is not written. ReadFrom then gets no "r" entries.
                    if (User_Permissions.Length > 0)
                    {
                        writer.WriteListOfObjects<PermissionOwner>(SerializationNamespaces.APP_PERMISSIONS, "rights", "r", User_Permissions);

                    }
                }
            }



            if (Events_MustBeSortedByStart != null && Events_MustBeSortedByStart.Length > 0)
            {
                // With the flag set, only events starting within the current local
                // Monday-to-Sunday week are written.
                if (isForServer)
                {
                    // Week runs Monday to Sunday from local today: DayOfWeek is 0 on Sunday, so
                    // e.g. on Wednesday (3) lower is today-2 (Monday) and higher is today+5 (next
                    // Monday) minus one tick; on Sunday lower is today-6. Both ends are local
                    // midnights converted to UTC, matching the UTC interval GetLayerEventsFromTo
                    // expects.
                    DateTime lower = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7)).ToUniversalTime();
                    DateTime higher = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7) + 7).ToUniversalTime().AddTicks(-1);

                    var events = GetLayerEventsFromTo(lower, higher);
                    // The dictionary values are sorted again by start, so the written events keep
                    // the order ReadFrom expects.
                    writer.WriteListOfObjects<PlanningCalendarEvent>(SerializationNamespaces.SCADA_BASIC_PROPS, "events", "e", events.Values.OrderBy(ii => ii.Definition.Start).ToArray());
                }
                else
                {
                    writer.WriteListOfObjects<PlanningCalendarEvent>(SerializationNamespaces.SCADA_BASIC_PROPS, "events", "e", this.Events_MustBeSortedByStart);
                }
            }

            // Null Items are skipped. Every item is written with its "i" index, so ItemsList can
            // be rebuilt on read.
            if (this.Items != null)
                writer.WriteListOfObjects(SerializationNamespaces.SCADA_BASIC_PROPS, "items", Items);

            // Metadata is written as a flat list. ReadFrom keys it again by each entry's Key.
            if (Metadata != null && Metadata.Keys.Count > 0)
            {
                writer.WriteListOfObjects<EventMetadata>(SerializationNamespaces.SCADA_BASIC_PROPS, "metadata", "item", Metadata.Values.ToArray());
            }


        }
    }
}
