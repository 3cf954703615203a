/*
 * Tracks which mouse buttons were down on the previous mouse event and, when a new event shows a
 * different set, synthesizes a button event for each button whose state changed without being
 * reported. ProcessArgs computes the new button bit mask, compares it with m_MouseFlags and asks
 * TryGetButtonStateChangeArgs, once per button, whether a virtual event is needed. The virtual
 * events are yielded first and the original args last, except that an original button event whose
 * own ChangedButton showed no state change is dropped.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using RALROVO.Diagrams.Wpf;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor
{
    public class DiagramComponentEx : DiagramComponent
    {
        /// <summary>
        /// One bit per button, each a distinct power of two, so any mix of pressed buttons fits in
        /// one int.
        /// </summary>
        const int MouseLeftButtonPressedFlag = 1;
        const int MouseRightButtonPressedFlag = 2;
        const int MouseMiddleButtonPressedFlag = 4;
        const int MouseXButton1PressedFlag = 8;
        const int MouseXButton2PressedFlag = 16;

        /// <summary>
        /// This is an iterator, so nothing here, including the m_MouseFlags update, runs until the
        /// caller enumerates the result. Example: flags go from 1 (left down) to 2 (right down) on
        /// a right-button down event; left's bit changed but is not the ChangedButton, so a virtual
        /// left release is yielded, right's bit matches the ChangedButton, and then the original
        /// args follow.
        /// </summary>
        public override IEnumerable<RoutedEventArgs> ProcessArgs(RoutedEventArgs originalArgs)
        {
            if (originalArgs is MouseEventArgs)
            {
                var mouseEventArgs = (MouseEventArgs) originalArgs;
                int oldFlags = m_MouseFlags;
                // The stored state is replaced before comparing, so the next event is diffed
                // against this one even if nothing is yielded.
                int newFlags = m_MouseFlags = GetMouseButtonPressedFlags(mouseEventArgs);

                if (oldFlags != newFlags)
                {
                    bool validButtonArgs = false;
                    MouseButtonEventArgs newArgs;
                    if (TryGetButtonStateChangeArgs(newFlags, oldFlags, MouseLeftButtonPressedFlag, MouseButton.Left, mouseEventArgs, ref validButtonArgs, out newArgs))
                        yield return newArgs;
                    if (TryGetButtonStateChangeArgs(newFlags, oldFlags, MouseRightButtonPressedFlag, MouseButton.Right, mouseEventArgs, ref validButtonArgs, out newArgs))
                        yield return newArgs;
                    if (TryGetButtonStateChangeArgs(newFlags, oldFlags, MouseMiddleButtonPressedFlag, MouseButton.Middle, mouseEventArgs, ref validButtonArgs, out newArgs))
                        yield return newArgs;
                    if (TryGetButtonStateChangeArgs(newFlags, oldFlags, MouseXButton1PressedFlag, MouseButton.XButton1, mouseEventArgs, ref validButtonArgs, out newArgs))
                        yield return newArgs;
                    if (TryGetButtonStateChangeArgs(newFlags, oldFlags, MouseXButton2PressedFlag, MouseButton.XButton2, mouseEventArgs, ref validButtonArgs, out newArgs))
                        yield return newArgs;
                    // A button event whose ChangedButton bit did not flip against the stored state
                    // is not passed on; any virtual events already yielded still stand.
                    if (mouseEventArgs is MouseButtonEventArgs && validButtonArgs == false)
                        yield break;
                }
            }
            yield return originalArgs;
        }

        /// <summary>
        /// Returns true only when this button's bit differs between the masks and the incoming
        /// event is not already a button event for this button; in that case the real event covers
        /// it and only validButtonArgs is set.
        /// </summary>
        public static bool TryGetButtonStateChangeArgs(int newFlags, int oldFlags, int buttonPressedFlag, MouseButton button, MouseEventArgs mouseEventArgs, ref bool validButtonArgs, out MouseButtonEventArgs newArgs)
        {
            newArgs = null;
            if ((oldFlags & buttonPressedFlag) != (newFlags & buttonPressedFlag))
            {
                if (mouseEventArgs is MouseButtonEventArgs && ((MouseButtonEventArgs)mouseEventArgs).ChangedButton == button)
                {
                    validButtonArgs = true;
                }
                else
                {
                    // Despite its name, this holds whether the button under test is now pressed,
                    // which decides if the virtual event is a press or a release.
                    bool leftButtonPressed = (newFlags & buttonPressedFlag) == buttonPressedFlag;
                    newArgs = VirtualMouseButtonEventArgs.Create(mouseEventArgs, button, leftButtonPressed);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the bit mask from the five button states on the event; 0 means no button is down.
        /// </summary>
        static int GetMouseButtonPressedFlags(MouseEventArgs mouseEventArgs)
        {
            int flags = 0;

            if (mouseEventArgs.LeftButton == MouseButtonState.Pressed)
                flags |= MouseLeftButtonPressedFlag;

            if (mouseEventArgs.RightButton == MouseButtonState.Pressed)
                flags |= MouseRightButtonPressedFlag;

            if (mouseEventArgs.MiddleButton == MouseButtonState.Pressed)
                flags |= MouseMiddleButtonPressedFlag;

            if (mouseEventArgs.XButton1 == MouseButtonState.Pressed)
                flags |= MouseXButton1PressedFlag;

            if (mouseEventArgs.XButton2 == MouseButtonState.Pressed)
                flags |= MouseXButton2PressedFlag;

            return flags;
        }

        int m_MouseFlags;
    }
}
