using System;
using System.Windows;

namespace RALROVO.Controls.Wpf.HmiDragAndDrop
{
    /// <summary>
    /// Helps perform some action after a given amount of time passes.
    /// </summary>
    public interface IDelayedHelper : IDisposable
    {
        /// <summary>
        /// Starts the timer.
        /// </summary>
        /// <param name="point">The mouse cursor position.</param>
        void StartTimer(Point point);

        /// <summary>
        /// Resets the timer.
        /// </summary>
        /// <param name="point">The mouse cursor position.</param>
        void ResetTimer(Point point);
    }
}
