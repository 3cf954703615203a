/*
 * Draws a breakpoint glyph for a group of breakpoints in an editor margin, choosing an enabled or
 * disabled image from each breakpoint's current parameters. The constructor snapshots the
 * breakpoints into an array. Line and rendering read that array, and rendering draws one centred
 * image or two smaller overlapping ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Media;

using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel;
using RALROVO.SharkPLC.IDE.Controls.AddIn;

namespace RALROVO.Controls.Wpf.AddIn
{
    public class BreakpointBookmark : IBookmark
    {
        #region attributes
        /// <summary>
        /// Both images are static, so they are loaded once and shared by every bookmark.
        /// </summary>
        private static ImageSource m_BitmapImageEnabled = BitmapCache.GetCreate(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.TextEditor;component\\Resources\\Images\\breakpointEnabled_16.png"), BitmapCachingOptions.OnLoad, true);
        private static ImageSource m_BitmapImageDisabled = BitmapCache.GetCreate(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.TextEditor;component\\Resources\\Images\\breakpointDisabled_16.png"), BitmapCachingOptions.OnLoad, true);
        private IDisposable m_Subscription;
        #endregion

        /// <summary>
        /// Uses the first breakpoint, so an empty group throws InvalidOperationException here.
        /// </summary>
        public int Line {get {return this.Breakpoints.First().Line;} }
        public IEnumerable<Breakpoint> Breakpoints {get;private set;}

        public BreakpointBookmark(IEnumerable<Breakpoint> breakpoints)
        {
            this.Breakpoints = breakpoints.ToArray();
            m_Subscription = breakpoints.Select(_b => _b.AddPropertyChangedHandler(b => { }, string.Empty)).ToDisposable() ;
        }

        private bool GetIsEnabled(Breakpoint b)
        {
            // A breakpoint counts as enabled only when its parameters exist, its Enabled flag is
            // set and ExecUid is non-zero.
            return (b.CurrentParameters != null && b.CurrentParameters.Enabled && b.CurrentParameters.ExecUid != 0);
        }

        public void OnRender(DrawingContext drawingContext, Point center)
        {
            ImageSource src;
            if (this.Breakpoints.Count() == 1)
            {
                src = (this.GetIsEnabled(this.Breakpoints.First())) ? m_BitmapImageEnabled : m_BitmapImageDisabled;
                // The image keeps its own size and is centred on the point, e.g. a 16-wide image
                // at X 20 spans X 12 to 28.
                drawingContext.DrawImage(src, new Rect(center.X - (src.Width / 2.0), center.Y - (src.Height / 2.0), src.Width, src.Height));
            }

            else
            {

                // Left is enabled if any breakpoint is enabled, and right is disabled if any is
                // disabled, so a mixed group shows one of each.
                ImageSource srcLeft = (this.Breakpoints.Any(b => this.GetIsEnabled(b))) ? m_BitmapImageEnabled : m_BitmapImageDisabled;
                ImageSource srcRigth = (this.Breakpoints.Any(b => !this.GetIsEnabled(b))) ? m_BitmapImageDisabled : m_BitmapImageEnabled;

                // Both are scaled to 75%. With 16-wide images the left starts 8 left of centre and
                // the right 4 left, so they overlap diagonally.
                drawingContext.DrawImage(srcLeft, new Rect(center.X - (srcLeft.Width * 0.5), center.Y - (srcLeft.Height * 0.5), srcLeft.Width * 0.75, srcLeft.Height * 0.75)); 
                drawingContext.DrawImage(srcRigth, new Rect(center.X - (srcRigth.Width * 0.25), center.Y - (srcRigth.Height * 0.25), srcRigth.Width * 0.75, srcRigth.Height * 0.75));
            }
        }

    }
}
