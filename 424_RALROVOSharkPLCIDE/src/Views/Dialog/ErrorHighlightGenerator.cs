using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.ValueEditors;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Rendering;
using Microsoft.Win32;
using System;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Media;
using RALROVO.Core.Utility;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Management;
using RALROVO.SharkPLC.IDE.Views.Status;
using RALROVO.SharkPLC.Compiler;
using RALROVO.Core.Collections;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ImageParser.Utilities;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Overlay renderer for displaying compiler errors
    /// </summary>
    public class ErrorHighlightGenerator : ITextViewConnect, IBackgroundRenderer, IDisposable
    {
        /// <summary>The line pen</summary>
        private static Pen m_LinePen;

        /// <summary>
        /// One frozen pen is shared by all instances; freezing makes it immutable and usable across
        /// threads.
        /// </summary>
        static ErrorHighlightGenerator()
        {
            m_LinePen = new Pen(Brushes.Red, 1.5);
            // Short dash and long gap give a dotted underline.
            m_LinePen.DashStyle = new DashStyle(new double[] { 0.5, 2 }, 0);
            m_LinePen.Freeze();
        }

        /// <summary>The subscription for events</summary>
        private IDisposable m_Subscription;

        /// <summary>Are we disposed?</summary>
        private bool m_Disposed;

        /// <summary>The dialog containing the text area</summary>
        private ProcessorTemplateEditorDialog m_Dialog;

        /// <summary>Text redraw timer</summary>
        private DispatcherTimer m_Timer;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dialog">The dialog containing the text area</param>
        public ErrorHighlightGenerator(ProcessorTemplateEditorDialog dialog)
        {
            m_Dialog = dialog;
        }

        /// <summary>
        /// Redraws only while the dialog is active, so an inactive editor stops refreshing every
        /// two seconds.
        /// </summary>
        private void UpdateTimer(EventHandler action)
        {
            // The tick handler is attached only when the timer is first created; the later
            // calls with a null action just restart or stop it.
            if (m_Timer == null)
            {
                m_Timer = new DispatcherTimer();
                m_Timer.Tick += action;
                m_Timer.Interval = TimeSpan.FromSeconds(2);
            }
            if (m_Dialog.IsActive)
            {
                m_Timer.Start();
            }
            else
            {
                if (m_Timer != null)
                    m_Timer.Stop();
            }
        }

        /// <summary>
        /// Register the text view
        /// </summary>
        /// <param name="textView">The text view to be registered on</param>
        public void AddToTextView(TextView textView)
        {
            // Periodic redraw picks up new error segments without waiting for a text change.
            UpdateTimer((s, args) =>
            {
                textView.Redraw(DispatcherPriority.Loaded);
            });

            m_Subscription = m_Dialog.AddPropertyChangedHandler((_) =>
            {
                // Reacts to activation changes by starting or stopping the existing timer.
                UpdateTimer(null);
            }, nameof(m_Dialog.IsActive));
        }

        /// <summary>
        /// Unregister the text view
        /// </summary>
        /// <param name="textView">The text view to be unregistered on</param>
        public void RemoveFromTextView(TextView textView)
        {
            // The timer is left running here; only Dispose stops it.
            m_Subscription?.Dispose();
        }

        /// <summary>
        /// Clear all resources
        /// </summary>
        public void Dispose()
        {
            if (m_Disposed)
                return;

            // Avoid multiple dispose
            m_Disposed = true;

            // Later calls do nothing because of the flag above.
            m_Subscription?.Dispose();
            m_Subscription = null;

            // Clear resources in order to support poor GC
            m_Dialog = null;

            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer = null;
            }
        }

        /// <summary>
        /// Background draw
        /// </summary>
        /// <param name="textView">The text view</param>
        /// <param name="drawingContext">The drawing context</param>
        public void Draw(TextView textView, DrawingContext drawingContext)
        {
            // Highlight all code errors
            foreach (var segment in m_Dialog.GetErrorSegments())
            {
                foreach (var rect in BackgroundGeometryBuilder.GetRectsForSegment(textView, segment, false))
                {
                    // Draws along the bottom edge of each rectangle, giving an underline instead
                    // of a filled highlight; a segment over several lines gives several
                    // rectangles.
                    drawingContext.DrawLine(m_LinePen, rect.BottomLeft, rect.BottomLeft + new Vector(rect.Width, 0));
                }
            }
        }

        /// <summary>
        /// The layer the renderer wants to draw on
        /// </summary>
        public KnownLayer Layer => KnownLayer.Background;
    }
}
