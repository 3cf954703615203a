using System.Windows.Forms;
using System.Drawing;

namespace RALROVO.AlvoTix.Touchscreen
{
    /// <summary>
    /// Panel extension for control transparency.
    /// </summary>
    public class MyPanel: Panel
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public MyPanel()
            : base()
        { 
        }

        /// <summary>
        /// Getting context parameters
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams strpar = base.CreateParams;
                // WS_EX_TRANSPARENT lets controls below the panel paint first, so they show
                // through where it draws nothing.
                strpar.ExStyle |= 0x20; // WS_EX_TRANSPARENT
                return strpar;
            }
        }

        /// <summary>
        /// Invalidates with aplication of panel size reset and real location.
        /// </summary>
        internal void InvalidateEx()
        {
            if (this.Parent == null)
            {
                return;
            }
            // Invalidates the parent area under the panel including children, so the see-through
            // background is redrawn too.
            Rectangle rc = new Rectangle(Location, Size);
            this.Parent.Invalidate(rc, true);
        }

        /// <summary>
        /// Don't touch the background "pls.".
        /// </summary>
        /// <param name="pevent">Parameter from sender.</param>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }
    }

}
