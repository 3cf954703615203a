/*
 * Loads the basic properties library from the host's build output and reaches its types only
 * through reflection, so the test project needs no reference to it. Small helpers build objects by
 * setting public fields by name, read fields back, and make arrays typed with the loaded element
 * types. One test round-trips the set-action wrapper through the XML serializer. Another deletes
 * events from a layer and compares values with the type's == operator. The last checks when two
 * state-mapping sets count as equal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using Xunit;

namespace RALROVO.Tests.Scada
{
    /// <summary>
    /// Values of the basic properties plug-in (263), loaded from the Properties/ folder beside the
    /// SCADA host as the kernel finds it: the planning calendar's set action value as it travels
    /// to the server, the calendar value the server edits, and the state mappings a setter compares.
    /// </summary>
    public class BasicPropertiesTests
    {
        /// <summary>
        /// The path climbs five folders from the test output directory to the host's Debug net48
        /// build. If that file is missing, this static initializer throws and every test in the
        /// class fails.
        /// </summary>
        static readonly Assembly Props = Assembly.LoadFrom(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "../../../../../423_RALROVOSCADAServerHost/bin/Debug/net48/Properties/RALROVO.SCADA.Data.BasicDPProperties.dll")));

        /// <summary>
        /// throwOnError is true, so a mistyped type name raises an exception rather than returning
        /// null.
        /// </summary>
        static Type T(string name) => Props.GetType("RALROVO.SCADA.Data.BasicDPProperties." + name, true);

        /// <summary>
        /// Creates the object with its parameterless constructor, then sets each named public
        /// instance field. The tuple order decides the order of assignment.
        /// </summary>
        static object New(string type, params (string Field, object Value)[] fields)
        {
            object o = Activator.CreateInstance(T(type));
            foreach (var f in fields)
                o.GetType().GetField(f.Field).SetValue(o, f.Value);
            return o;
        }

        static object Get(object o, string field) => o.GetType().GetField(field).GetValue(o);

        /// <summary>
        /// Array.CreateInstance gives an array of the loaded element type, which fields typed as
        /// arrays of that type require; an object[] could not be assigned to them.
        /// </summary>
        static Array Of(string type, params object[] items)
        {
            Array a = Array.CreateInstance(T(type), items.Length);
            for (int i = 0; i < items.Length; i++)
                a.SetValue(items[i], i);
            return a;
        }

        [Fact]
        public void The_set_action_value_keeps_its_named_layers_through_xml()
        {
            const string ns = "http://dev.jalmedor.eu/scada/basic-props";
            Type wrapperType = T("ActionProperties.PlanningCalendarSetActionWrapperValue");
            object layer = New("ActionProperties.PlanningCalendarLayer", ("Name", "Holidays"));
            object sent = New("ActionProperties.PlanningCalendarSetActionWrapperValue", ("Layers", Of("ActionProperties.PlanningCalendarLayer", layer)));

            string xml = RalrovoXmlSerializer.ToXml(ns, "value", (IRalrovoSerializable)sent, null);
            // ReadFromXml is generic and the wrapper type is known only at run time. The method is
            // therefore closed over that type with MakeGenericMethod and then invoked statically.
            object read = typeof(RalrovoXmlSerializer).GetMethod("ReadFromXml").MakeGenericMethod(wrapperType)
                .Invoke(null, new object[] { ns, "value", xml, null, new object[0] });

            Array layers = (Array)Get(read, "Layers");
            Assert.Equal(1, layers.Length);
            Assert.Equal("Holidays", Get(layers.GetValue(0), "Name"));
        }

        [Fact]
        public void Deleting_from_a_layer_leaves_the_old_value_and_compares_by_layer_name()
        {
            DateTime start = new DateTime(2026, 12, 14, 8, 0, 0, DateTimeKind.Utc);
            object definition = New("ValueProperties.PlanningCalendarEventDefinition", ("Start", start), ("End", start.AddHours(2)), ("Id", 1), ("Value", 1));
            object calendarEvent = New("ValueProperties.PlanningCalendarEvent", ("Definition", definition));
            // Layers is a Dictionary<string, EventLayer>, built by closing the generic dictionary
            // over string and the loaded EventLayer type.
            IDictionary layers = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(typeof(string), T("ValueProperties.EventLayer")));
            layers.Add("Base", New("ValueProperties.EventLayer", ("Name", "Base"), ("Type", "base"), ("Order", 0), ("Events_MustBeSortedByStart", Of("ValueProperties.PlanningCalendarEvent", calendarEvent))));
            layers.Add("Sum", New("ValueProperties.EventLayer", ("Name", "Sum"), ("Type", "sum"), ("Order", 1), ("Events_MustBeSortedByStart", Of("ValueProperties.PlanningCalendarEvent"))));
            Type eventsType = T("ValueProperties.PlanningCalendarEvents");
            object before = New("ValueProperties.PlanningCalendarEvents", ("Layers", layers), ("Events_MustBeSortedByStart", Of("ValueProperties.PlanningCalendarEvent")));
            // MergeLayersToSum fills the Sum layer from the others. That is why Sum, created with
            // no events, holds one event afterwards, as the check on layers shows.
            eventsType.GetMethod("MergeLayersToSum").Invoke(before, null);

            // The window runs from a day before the event's start to a day after it, so the single
            // Base event falls inside; the last argument is null.
            object after = eventsType.GetMethod("DeleteEventsFromLayer").Invoke(before, new object[] { "Base", start.AddDays(-1), start.AddDays(1), null });

            // The returned value's Sum is empty while the original dictionary's Sum still has its
            // event. The delete therefore returns a new value and leaves the one it was called on
            // unchanged.
            Assert.Equal(0, ((Array)Get(((IDictionary)Get(after, "Layers"))["Sum"], "Events_MustBeSortedByStart")).Length);
            Assert.Equal(1, ((Array)Get(layers["Sum"], "Events_MustBeSortedByStart")).Length);

            // the same number of layers under other names
            IDictionary renamed = (IDictionary)Activator.CreateInstance(layers.GetType());
            renamed.Add("Other", New("ValueProperties.EventLayer", ("Name", "Other"), ("Events_MustBeSortedByStart", Of("ValueProperties.PlanningCalendarEvent"))));
            renamed.Add("Sum", layers["Sum"]);
            // This value shares the Sum layer and the top-level event array with before and
            // differs only in the other layer's key and name. The inequality can therefore only
            // come from the layer names.
            object other = New("ValueProperties.PlanningCalendarEvents", ("Layers", renamed), ("Events_MustBeSortedByStart", Get(before, "Events_MustBeSortedByStart")));
            Assert.False((bool)eventsType.GetMethod("op_Equality").Invoke(null, new[] { other, before }));
        }

        [Fact]
        public void State_mappings_differing_in_compare_value_or_unknown_state_are_not_equal()
        {
            Type mappingType = T("ValueProperties.StateMapping");
            // The raw value 1 is converted to the loaded enum type so the StateMapping constructor
            // receives an argument of the right parameter type.
            object byValue = Enum.ToObject(T("ValueProperties.StateMappingType"), 1);
            // Builds a one-entry StateMappings whose only difference from call to call is the
            // nullable decimal compare value, so the 1 and 2 below differ in nothing else.
            object Mappings(decimal value) => New("ValueProperties.StateMappings", ("Mappings", Of("ValueProperties.StateMapping",
                Activator.CreateInstance(mappingType, 0UL, 0UL, "On", false, (decimal?)value, byValue, "on"))));
            MethodInfo equal = T("ValueProperties.StateMappings").GetMethod("op_Equality");

            Assert.False((bool)equal.Invoke(null, new[] { Mappings(1), Mappings(2) }));
            // A default StateMappings is compared with one that sets only UnknownState, so the
            // unknown state alone must make them unequal.
            object withUnknown = New("ValueProperties.StateMappings", ("UnknownState", New("ValueProperties.UnknownMappingState", ("Text", "?"))));
            Assert.False((bool)equal.Invoke(null, new[] { New("ValueProperties.StateMappings"), withUnknown }));
        }
    }
}
