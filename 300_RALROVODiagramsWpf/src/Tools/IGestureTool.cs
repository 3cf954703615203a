using System;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.Tools
{
    //
    // Remarks:
    //     note that IGestureTool will usually state after the second "."-event an in this case
    //     you have "HasStopped" true
    public interface IGestureTool
    {
        /// <summary>
        /// The tool environment is injected through this setter.
        /// </summary>
        ToolEnvironmentBase Environment
        {
            get;
            set;
        }
        /// <summary>
        /// Feeds an event to the recognizer; this may make HasStopped true.
        /// </summary>
        void ConsumeEvent(RoutedEventArgs e);
        //
        // Summary:
        //     test whether an event is consumed by the recognition mechanism if HasStopped
        //     is false, meaning that the event might influence the the value of "HasStopped". The
        //     method does not really consume the event so the tool does not get the state
        //     of being stopped but the state "would stop"!
        void TestEvent(RoutedEventArgs e);
        //
        // Summary:
        //     describes whether the gesture detection has stopped with the recognition of
        //     a gesture or if it has not been started at all
        bool HasStopped { get; }

        //
        // Summary:
        //     reset the gesture machine so that HasStopped is false aigain
        void Reset();

        //
        // Summary:
        //     useful for the check if an operation on the GestureTool itself is currently possible:
        //     a necessary condition is to be not actually running, but also some other stateful properties
        //     can be considered for CanStart
        bool CanStart { get; }

        //
        // Summary:
        //     must also reset the tool!
        void Start(RoutedEventArgs e);
    }
}
