/*
 * Builds a MouseButtonEventArgs for a chosen button from an existing mouse event, taking its mouse
 * device, timestamp and stylus device, and attaches a RoutedEvent named PreviewMouseDown or
 * PreviewMouseUp. RoutedEvent has no public constructor, so the instance is allocated without
 * running one and its private fields are filled by reflection. The routing strategy, handler type
 * and owner type are copied from the source event.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor
{
    public class VirtualMouseButtonEventArgs : MouseButtonEventArgs
    {
        private VirtualMouseButtonEventArgs (MouseDevice mouse, int timestamp, MouseButton button, StylusDevice stylusDevice)
            : base (mouse, timestamp, button, stylusDevice)
        {
        }

        /// <summary>
        /// Private WPF field handles are looked up once. Type.GetField returns null when a name
        /// does not exist, and the SetValue calls below would then throw.
        /// </summary>
        static readonly FieldInfo m_NameField = typeof (RoutedEvent).GetField ("_name", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly FieldInfo m_RoutingStrategyField = typeof (RoutedEvent).GetField ("_routingStrategy", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly FieldInfo m_HandlerTypeField = typeof (RoutedEvent).GetField ("_handlerType", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly FieldInfo m_OwnerTypeField = typeof (RoutedEvent).GetField ("_ownerType", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly FieldInfo m_GlobalIndexField = typeof (RoutedEvent).GetField ("_globalIndex", BindingFlags.Instance | BindingFlags.NonPublic);

        // Creates an uninitialized RoutedEvent and copies private field values from different event using reflection
        private static RoutedEvent CreateDummyRoutedEvent (RoutedEvent routedEvent, bool mouseDown)
        {
            RoutedEvent dummyPreviewMouseEvent = (RoutedEvent)System.Runtime.Serialization.FormatterServices.GetUninitializedObject (typeof (RoutedEvent));
            if (mouseDown)
                m_NameField.SetValue (dummyPreviewMouseEvent, "PreviewMouseDown");
            else
                m_NameField.SetValue (dummyPreviewMouseEvent, "PreviewMouseUp");
            m_RoutingStrategyField.SetValue (dummyPreviewMouseEvent, routedEvent.RoutingStrategy);
            m_HandlerTypeField.SetValue (dummyPreviewMouseEvent, routedEvent.HandlerType);
            m_OwnerTypeField.SetValue (dummyPreviewMouseEvent, routedEvent.OwnerType);
            m_GlobalIndexField.SetValue (dummyPreviewMouseEvent, -1);
            return dummyPreviewMouseEvent;
        }

        public static MouseButtonEventArgs Create (MouseEventArgs mouseEventArgs, MouseButton button, bool mouseDown)
        {
            // The private constructor is reachable only through Create.
            var virtualMouseEventArgs = new VirtualMouseButtonEventArgs (mouseEventArgs.MouseDevice, mouseEventArgs.Timestamp, button, mouseEventArgs.StylusDevice);

            // GetUninitializedObject allocates the RoutedEvent without running any constructor, so
            // each field it needs is set by hand below.
            RoutedEvent dummyPreviewMouseEvent = (RoutedEvent)System.Runtime.Serialization.FormatterServices.GetUninitializedObject (typeof (RoutedEvent));
            if (mouseDown)
                m_NameField.SetValue (dummyPreviewMouseEvent, "PreviewMouseDown");
            else
                m_NameField.SetValue (dummyPreviewMouseEvent, "PreviewMouseUp");
            m_RoutingStrategyField.SetValue (dummyPreviewMouseEvent, mouseEventArgs.RoutedEvent.RoutingStrategy);
            m_HandlerTypeField.SetValue (dummyPreviewMouseEvent, mouseEventArgs.RoutedEvent.HandlerType);
            m_OwnerTypeField.SetValue (dummyPreviewMouseEvent, mouseEventArgs.RoutedEvent.OwnerType);
            // The global index is set to -1 rather than copied, so the new event does not carry
            // the source event's index.
            m_GlobalIndexField.SetValue (dummyPreviewMouseEvent, -1);

            // The args now report the built event instead of the source event's RoutedEvent.
            virtualMouseEventArgs.RoutedEvent = dummyPreviewMouseEvent;
            return virtualMouseEventArgs;
        }
    }
}
