/*
 * Holds one layer of planning-calendar events together with its permission entries and setup
 * items, and moves it to and from a serialized form. ReadFrom fills the fields, indexes the setup
 * items by their Index, and stores the events ordered by start time. WriteTo reads two
 * serialization parameters to shape its output. With a principal it writes a computed "editable"
 * flag instead of the rights list, and with the without-server-props flag it writes only the
 * current week's events. Both rely on UserCanEditateLayer and GetLayerEventsFromTo.
 * GetItemIntValue depends on ItemsList, which ReadFrom builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuid("1595E4F1-D862-4D12-A3D8-CAF5E32322E2")]
    public class EventLayer : IRalrovoSerializable
    {
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }


        public string DefaultName
        {
            get { return "layer"; }
        }

        public int DefaultValue;

        public string Name;

        public int Order;

        public PermissionOwner[] User_Permissions;

        /// <summary>
        /// ReadFrom sorts by Definition.Start, and the week filter in WriteTo keeps that order.
        /// </summary>
        public PlanningCalendarEvent[] Events_MustBeSortedByStart;

        public TimeSpan EditableOnlyBeforeMidnight;

        public List<PlanninCalendarSetupItem> Items;

        /// <summary>
        /// Lookup of Items keyed by each item's Index, rebuilt from Items in ReadFrom.
        /// </summary>
        public Dictionary<long, PlanninCalendarSetupItem> ItemsList;

        /// <summary>
        /// The event and permission arrays get new arrays of the same length filled with
        /// Array.CopyTo. Items and ItemsList are the same references as the source, so changing
        /// them through the clone changes the original.
        /// </summary>
        public EventLayer Clone()
        {
            var layer = new EventLayer();
            layer.Name = Name;
            layer.DefaultValue = DefaultValue;
            layer.EditableOnlyBeforeMidnight = EditableOnlyBeforeMidnight;
            layer.Items = Items;
            layer.ItemsList = ItemsList;
            if (Events_MustBeSortedByStart != null)
            {
                int count = Events_MustBeSortedByStart.Length;
                layer.Events_MustBeSortedByStart = new PlanningCalendarEvent[count];
                Events_MustBeSortedByStart.CopyTo(layer.Events_MustBeSortedByStart, 0);
            }
            else
            {
                layer.Events_MustBeSortedByStart = null;
            }
            if (User_Permissions != null)
            {
                int count = User_Permissions.Length;
                layer.User_Permissions = new PermissionOwner[count];
                User_Permissions.CopyTo(layer.User_Permissions, 0);
            }
            return layer;
        }

        /// <summary>
        /// Both bounds are inclusive. Keys run 0, 1, 2… in the order matching events are met, so
        /// with a sorted array they follow start time. Every event is checked; the loop doesn't
        /// stop early on the sorted data.
        /// </summary>
        public Dictionary<int, PlanningCalendarEvent> GetLayerEventsFromTo(DateTime from, DateTime to)
        {
            Dictionary<int, PlanningCalendarEvent> eventsToWeek = new Dictionary<int, PlanningCalendarEvent>();
            if (Events_MustBeSortedByStart != null)
            {

                foreach (var e in Events_MustBeSortedByStart)
                {
                    var evnt = e;
                    if (evnt.Definition.Start >= from && evnt.Definition.Start <= to)
                    { eventsToWeek.Add(eventsToWeek.Count, evnt); }
                }
            }
            return eventsToWeek;
        }

        /// <summary>
        /// Access is granted when any entry matches, and later entries never revoke it. An empty
        /// array yields false.
        /// </summary>
        public bool UserCanEditateLayer(PrincipalBase principal)
        {
            bool canEditate = false;

            foreach (var rightOwner in User_Permissions)
            {
                if (rightOwner.Type == PermissionOwnerType.Role)
                {
                    if (principal.IsInRole(rightOwner.Name))
                    {
                        canEditate = true;
                    }
                }
                else if (rightOwner.Type == PermissionOwnerType.User)
                {
                    // A user entry matches only when its Name equals the principal's ToString()
                    // text exactly.
                    if (rightOwner.Name == principal.ToString())
                    {
                        canEditate = true;
                    }
                }
                else if (rightOwner.Type == PermissionOwnerType.Other)
                {
                    // An entry of type Other grants access to every principal.
                    canEditate = true;
                }
            }
            return canEditate;
        }
        public long GetItemIntValue(PlanningCalendarEventDefinition planDef)
        {
            // The Dictionary indexer throws KeyNotFoundException when no item has the Index given
            // by planDef.Value.
            return ItemsList[planDef.Value].IntValue;
        }

        #region Serialization

        public void ReadFrom(IReader reader)
        {
            DefaultValue = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "defaultValue", 0);
            Name = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "name", "");
            // A zero TimeSpan is the default, matching WriteTo, which omits the attribute when it
            // has zero ticks.
            EditableOnlyBeforeMidnight = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "editableOnlyBeforeMidnight", TimeSpan.FromDays(0));
            User_Permissions = reader.ReadListOfObjects<PermissionOwner>("http://dev.jalmedor.eu/permissions", "rights", "r").ToArray();
            var eventsMustBeSortedByStart = reader.ReadListOfObjects<PlanningCalendarEvent>("http://dev.jalmedor.eu/scada/basic-props", "events", "e");
            // The cast succeeds only if the reader returns a List instance.
            Items = (List<PlanninCalendarSetupItem>)reader.ReadListOfObjects<PlanninCalendarSetupItem>("http://dev.jalmedor.eu/scada/basic-props", "items");
            ItemsList = new Dictionary<long, PlanninCalendarSetupItem>(Items.Count);
            foreach (var planItem in Items)
            {
                // Assigning through the indexer means a duplicate Index keeps the last item read
                // instead of throwing.
                ItemsList[planItem.Index] = planItem;
            }
            if (eventsMustBeSortedByStart != null)
            {
                // OrderBy is a stable sort, so events with equal start times keep their read
                // order.
                Events_MustBeSortedByStart = eventsMustBeSortedByStart.OrderBy(i => i.Definition.Start).ToArray();
            }
            else
            {
                // An absent list becomes an empty array, not null.
                Events_MustBeSortedByStart = new PlanningCalendarEvent[0];
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "name", Name);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "defaultValue", DefaultValue);

            if (EditableOnlyBeforeMidnight.Ticks != 0)
            {
                writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "editableOnlyBeforeMidnight", EditableOnlyBeforeMidnight);
            }

            var principal = writer.SerializationParameters != null ? writer.SerializationParameters.GetData<PrincipalBase>("SerPrincip", null) : null;
            var withoutParameters = writer.SerializationParameters != null ? writer.SerializationParameters.GetData<bool>("SerWithoutServerProps", false) : false;
            // A principal replaces the rights list with that principal's own edit flag.
            if (principal != null)
            {
                bool canEditate = UserCanEditateLayer(principal);
                writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "editable", canEditate);
            }
            else if (User_Permissions != null && User_Permissions.Length!=0)
            {
                writer.WriteListOfObjects("http://dev.jalmedor.eu/permissions", "rights", "r", User_Permissions);
            }
            if (Events_MustBeSortedByStart != null && Events_MustBeSortedByStart.Length!=0)
            {
                // Only events starting within the current Monday-to-Sunday week are written.
                if (withoutParameters)
                {
                    DateTime from = DateTime.Today;
                    // Calculating beginning of week - date + how many day is left to monday + 1
                    from = from.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7)).ToUniversalTime();
                    DateTime to = DateTime.Today;
                    // Calculating end of week - date + how many day is left to Sunday + 1
                    to = to.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7) + 7).ToUniversalTime().AddTicks(-1);
                    Dictionary<int, PlanningCalendarEvent> eventsToWeek = GetLayerEventsFromTo(from, to);

                    // Re-sorting by start is needed because the order of Dictionary values is not
                    // guaranteed.
                    writer.WriteListOfObjects("http://dev.jalmedor.eu/scada/basic-props", "events", "e", eventsToWeek.Values.OrderBy(ii => ii.Definition.Start).ToArray());
                }
                else
                    writer.WriteListOfObjects("http://dev.jalmedor.eu/scada/basic-props", "events", "e", Events_MustBeSortedByStart);
            }
            if (Items != null)
            {
                // The list is written without an item element name, the same as ReadFrom reads it.
                writer.WriteListOfObjects("http://dev.jalmedor.eu/scada/basic-props", "items", Items);
            }
        }

        #endregion
    }
}
