/*
 * Shows themed message boxes from any thread by forwarding to RALROVO.Controls.Wpf.MessageBox,
 * using brushes taken from the application resources. Every Show overload builds a delegate that
 * saves Mouse.OverrideCursor, clears it so the normal pointer is visible over the dialog, shows
 * the box and then restores the saved cursor. Each overload passes that delegate to Send. Send
 * runs it directly on the dispatcher thread, or through GlobalContext.UIContext from other
 * threads, and returns its result.
 */
using System;
using System.Windows;
using System.Threading;

using RALROVO.Controls.Wpf;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using System.Windows.Input;
using System.Windows.Media;

using MessageBoxButton = RALROVO.Controls.Wpf.MessageBoxButton;

namespace RALROVO.SharkPLC.IDE.Controls
{
    public static class MessageBox
    {
        /// <summary>
        /// These are read once, when the class is first used, so Application.Current must already
        /// exist with its resources loaded. A missing key or a non-Brush resource leaves the field
        /// null, and later resource changes are not picked up.
        /// </summary>
        private static Brush foreground       = Application.Current.Resources[ "rc_Foreground" ]      as Brush;
        private static Brush background       = Application.Current.Resources[ "rc_Background" ]      as Brush;
        private static Brush bottomBarBackground = Application.Current.Resources[ "rc_MenuBackground" ]  as Brush;

        /// <summary>
        /// Overloads without an owner pass null, those without a title pass an empty string, and
        /// those without a button choice pass MessageBoxButton.OK. The result is whatever the
        /// wrapped Show returns.
        /// </summary>
        public static bool? Show ( string message )
        {
            return Send(() =>
            {
                var savedCursor = Mouse.OverrideCursor;

                Mouse.OverrideCursor = null;
                var messageBoxResult = RALROVO.Controls.Wpf.MessageBox.Show(null, message, string.Empty, MessageBoxButton.OK, foreground, background, bottomBarBackground );
                Mouse.OverrideCursor = savedCursor;

                return ( messageBoxResult );
            });
        }

        public static bool? Show ( string message, string title )
        {
            return Send(() =>
            {
                var savedCursor = Mouse.OverrideCursor;

                Mouse.OverrideCursor = null;
                var messageBoxResult = RALROVO.Controls.Wpf.MessageBox.Show(null, message, title, MessageBoxButton.OK, foreground, background, bottomBarBackground );
                Mouse.OverrideCursor = savedCursor;

                return ( messageBoxResult );
            });
        }

        public static bool? Show ( Window owner, string message )
        {
            return Send(() =>
            {
                var savedCursor = Mouse.OverrideCursor;

                Mouse.OverrideCursor = null;
                var messageBoxResult = RALROVO.Controls.Wpf.MessageBox.Show(owner, message, string.Empty, MessageBoxButton.OK, foreground, background, bottomBarBackground );
                Mouse.OverrideCursor = savedCursor;

                return ( messageBoxResult );
            });
        }

        public static bool? Show ( string message, string title, MessageBoxButton button )
        {
            return Send(() =>
            {
                var savedCursor = Mouse.OverrideCursor;

                Mouse.OverrideCursor = null;
                var messageBoxResult = RALROVO.Controls.Wpf.MessageBox.Show(null, message, title, button, foreground, background, bottomBarBackground );
                Mouse.OverrideCursor = savedCursor;

                return ( messageBoxResult );
            });
        }

        public static bool? Show ( Window owner, string message, string title )
        {
            return Send(() =>
            {
                var savedCursor = Mouse.OverrideCursor;

                Mouse.OverrideCursor = null;
                var messageBoxResult = RALROVO.Controls.Wpf.MessageBox.Show(owner, message, title, MessageBoxButton.OK, foreground, background, bottomBarBackground );
                Mouse.OverrideCursor = savedCursor;

                return ( messageBoxResult );
            });
        }

        public static bool? Show ( Window owner, string message, string title, MessageBoxButton button )
        {
            return Send(() =>
            {
                var savedCursor = Mouse.OverrideCursor;

                Mouse.OverrideCursor = null;
                var messageBoxResult = RALROVO.Controls.Wpf.MessageBox.Show(owner, message, title, button, foreground, background, bottomBarBackground );
                Mouse.OverrideCursor = savedCursor;

                return ( messageBoxResult );
            });
        }

        /// <summary>
        /// All six overloads go through here, so the threading and activity-context handling live
        /// in one place.
        /// </summary>
        private static bool? Send ( Func<bool?> action )
        {
            bool? result = null;

            // Builds an ActivityContext set from the current one and makes it current for the
            // call. The using blocks end in reverse order, so the object from ToDisposable is
            // disposed before the one from MakeCurrent.
            var activityContextSet = ActivityContext.Supporting(ActivityContext.Current);

            using ( ActivityContext.MakeCurrent(activityContextSet) )
            using ( activityContextSet.ToDisposable() )
            {
                if ( Application.Current.Dispatcher.Thread != Thread.CurrentThread )
                {
                    // result is read right after this call, so the value reaches the caller only
                    // if UIContext.Send runs the delegate before it returns. No state object is
                    // passed.
                    GlobalContext.UIContext.Send
                    (
                        state =>
                        {
                            result = action();
                        },
                        null
                    );
                }
                else
                {
                    result = action();
                }
            }

            return result;
        }
    }
}
