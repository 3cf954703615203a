/*
 * Shows a graph gadget's graph control in a borderless, maximized form and gives touch buttons to
 * zoom, pan along both axes and toggle real-time auto-scrolling. The constructor docks the
 * gadget's graph component into pnGraph and copies the gadget's AutoScroll flag into the real-time
 * toggle, which disables the pan and zoom buttons while it is on. Navigation handlers change the
 * shown range of the X or Y axis through GetGraphImplementation and then redraw. The scroll bar
 * pans relative to its previous position rather than to an absolute one. Closing empties the panel
 * and drops the form's reference to the component.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using RALROVO.Graphs.Implementation.TimeGraph;
using RALROVO.Graphs.Implementation.Base;

namespace RALROVO.AlvoTix.Touchscreen
{
	public class GraphForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// The graph control taken from the gadget; set to null on closing, after which
        /// GetGraphImplementation returns null.
        /// </summary>
        GraphComponent m_graph_component = null;
        /// <summary>
        /// Last scroll bar position seen by sbGraph_Scroll; each scroll event is measured against
        /// it.
        /// </summary>
        int m_old_value = 0;
        GraphGadget m_graph_gadget = null;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel pnGraph;
		private System.Windows.Forms.Button btClose;
        private System.Windows.Forms.HScrollBar sbGraph;
		private System.Windows.Forms.Button btZoomIn;
		private System.Windows.Forms.Button btZoomOut;
        private System.Windows.Forms.Button btScrollBack;
        private System.Windows.Forms.Button btScrollForward;
        private System.Windows.Forms.CheckBox btRealtime;
		private System.Windows.Forms.Button btScrollDown;
        private System.Windows.Forms.Button btScrollUp;
		private System.Windows.Forms.CheckBox cbZoomBothAxes;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// With a null gadget no graph is added and the button state follows the designer default
        /// of btRealtime.
        /// </summary>
        public GraphForm( GraphGadget graph_gadget )
		{
			InitializeComponent();

            m_graph_gadget = graph_gadget;

            if (graph_gadget != null)
            {
                m_graph_component = graph_gadget.GraphComp;
                pnGraph.SuspendLayout();
                pnGraph.Controls.Add( m_graph_component );
                m_graph_component.Dock = DockStyle.Fill;
                pnGraph.ResumeLayout();

                btRealtime.Checked = m_graph_gadget.AutoScroll;
            }

            SetButtons(btRealtime.Checked);
            m_old_value = 0;

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(GraphForm));
            this.panel1 = new System.Windows.Forms.Panel();
            this.cbZoomBothAxes = new System.Windows.Forms.CheckBox();
            this.btScrollDown = new System.Windows.Forms.Button();
            this.btScrollUp = new System.Windows.Forms.Button();
            this.btRealtime = new System.Windows.Forms.CheckBox();
            this.btScrollForward = new System.Windows.Forms.Button();
            this.btScrollBack = new System.Windows.Forms.Button();
            this.btZoomOut = new System.Windows.Forms.Button();
            this.btZoomIn = new System.Windows.Forms.Button();
            this.btClose = new System.Windows.Forms.Button();
            this.sbGraph = new System.Windows.Forms.HScrollBar();
            this.pnGraph = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.cbZoomBothAxes);
            this.panel1.Controls.Add(this.btScrollDown);
            this.panel1.Controls.Add(this.btScrollUp);
            this.panel1.Controls.Add(this.btRealtime);
            this.panel1.Controls.Add(this.btScrollForward);
            this.panel1.Controls.Add(this.btScrollBack);
            this.panel1.Controls.Add(this.btZoomOut);
            this.panel1.Controls.Add(this.btZoomIn);
            this.panel1.Controls.Add(this.btClose);
            this.panel1.Controls.Add(this.sbGraph);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 295);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(698, 80);
            this.panel1.TabIndex = 0;
            // 
            // cbZoomBothAxes
            // 
            this.cbZoomBothAxes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbZoomBothAxes.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbZoomBothAxes.Image = ((System.Drawing.Image)(resources.GetObject("cbZoomBothAxes.Image")));
            this.cbZoomBothAxes.Location = new System.Drawing.Point(160, 40);
            this.cbZoomBothAxes.Name = "cbZoomBothAxes";
            this.cbZoomBothAxes.Size = new System.Drawing.Size(68, 32);
            this.cbZoomBothAxes.TabIndex = 10;
            // 
            // btScrollDown
            // 
            this.btScrollDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btScrollDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
            this.btScrollDown.Image = ((System.Drawing.Image)(resources.GetObject("btScrollDown.Image")));
            this.btScrollDown.Location = new System.Drawing.Point(464, 40);
            this.btScrollDown.Name = "btScrollDown";
            this.btScrollDown.Size = new System.Drawing.Size(68, 32);
            this.btScrollDown.TabIndex = 9;
            this.btScrollDown.Click += new System.EventHandler(this.btScrollDown_Click);
            // 
            // btScrollUp
            // 
            this.btScrollUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btScrollUp.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
            this.btScrollUp.Image = ((System.Drawing.Image)(resources.GetObject("btScrollUp.Image")));
            this.btScrollUp.Location = new System.Drawing.Point(392, 40);
            this.btScrollUp.Name = "btScrollUp";
            this.btScrollUp.Size = new System.Drawing.Size(68, 32);
            this.btScrollUp.TabIndex = 8;
            this.btScrollUp.Click += new System.EventHandler(this.btScrollUp_Click);
            // 
            // btRealtime
            // 
            this.btRealtime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btRealtime.Appearance = System.Windows.Forms.Appearance.Button;
            this.btRealtime.Image = ((System.Drawing.Image)(resources.GetObject("btRealtime.Image")));
            this.btRealtime.Location = new System.Drawing.Point(544, 40);
            this.btRealtime.Name = "btRealtime";
            this.btRealtime.Size = new System.Drawing.Size(68, 32);
            this.btRealtime.TabIndex = 7;
            this.btRealtime.Click += new System.EventHandler(this.btRealtime_Click);
            // 
            // btScrollForward
            // 
            this.btScrollForward.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btScrollForward.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
            this.btScrollForward.Image = ((System.Drawing.Image)(resources.GetObject("btScrollForward.Image")));
            this.btScrollForward.Location = new System.Drawing.Point(320, 40);
            this.btScrollForward.Name = "btScrollForward";
            this.btScrollForward.Size = new System.Drawing.Size(68, 32);
            this.btScrollForward.TabIndex = 6;
            this.btScrollForward.Click += new System.EventHandler(this.btScrollForward_Click);
            // 
            // btScrollBack
            // 
            this.btScrollBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btScrollBack.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
            this.btScrollBack.Image = ((System.Drawing.Image)(resources.GetObject("btScrollBack.Image")));
            this.btScrollBack.Location = new System.Drawing.Point(248, 40);
            this.btScrollBack.Name = "btScrollBack";
            this.btScrollBack.Size = new System.Drawing.Size(68, 32);
            this.btScrollBack.TabIndex = 5;
            this.btScrollBack.Click += new System.EventHandler(this.btScrollBack_Click);
            // 
            // btZoomOut
            // 
            this.btZoomOut.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btZoomOut.Image = ((System.Drawing.Image)(resources.GetObject("btZoomOut.Image")));
            this.btZoomOut.Location = new System.Drawing.Point(8, 40);
            this.btZoomOut.Name = "btZoomOut";
            this.btZoomOut.Size = new System.Drawing.Size(68, 32);
            this.btZoomOut.TabIndex = 4;
            this.btZoomOut.Click += new System.EventHandler(this.btZoomOut_Click);
            // 
            // btZoomIn
            // 
            this.btZoomIn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btZoomIn.Image = ((System.Drawing.Image)(resources.GetObject("btZoomIn.Image")));
            this.btZoomIn.Location = new System.Drawing.Point(80, 40);
            this.btZoomIn.Name = "btZoomIn";
            this.btZoomIn.Size = new System.Drawing.Size(68, 32);
            this.btZoomIn.TabIndex = 3;
            this.btZoomIn.Click += new System.EventHandler(this.btZoomIn_Click);
            // 
            // btClose
            // 
            this.btClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btClose.Image = ((System.Drawing.Image)(resources.GetObject("btClose.Image")));
            this.btClose.Location = new System.Drawing.Point(624, 40);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(68, 32);
            this.btClose.TabIndex = 2;
            // 
            // sbGraph
            // 
            this.sbGraph.Dock = System.Windows.Forms.DockStyle.Top;
            this.sbGraph.Location = new System.Drawing.Point(0, 0);
            this.sbGraph.Name = "sbGraph";
            this.sbGraph.Size = new System.Drawing.Size(698, 32);
            this.sbGraph.TabIndex = 0;
            this.sbGraph.Scroll += new System.Windows.Forms.ScrollEventHandler(this.sbGraph_Scroll);
            // 
            // pnGraph
            // 
            this.pnGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnGraph.Location = new System.Drawing.Point(0, 0);
            this.pnGraph.Name = "pnGraph";
            this.pnGraph.Size = new System.Drawing.Size(698, 295);
            this.pnGraph.TabIndex = 1;
            // 
            // GraphForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(698, 375);
            this.ControlBox = false;
            this.Controls.Add(this.pnGraph);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GraphForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "GraphForm";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.GraphForm_Closing);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// Returns null once the form has closed or when it was built without a gadget.
        /// </summary>
        private TimeGraphImplementation GetGraphImplementation()
        {
            if( m_graph_component != null )
                return m_graph_component.GraphImplementation;
            else
                return null;
        }

        private void GraphForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Removing the component from the panel keeps it out of the form's child controls, so
            // it is not disposed along with them.
            pnGraph.Controls.Clear();
            m_graph_component = null;
        }

        private void sbGraph_Scroll( object sender, System.Windows.Forms.ScrollEventArgs e )
        {
            // Scroll bar units count as percent of the visible X spread: moving 10 units with a
            // spread of 60 shifts the X axis by 10/100 × 60 = 6.
            double delta = (e.NewValue-m_old_value)/100.0 * GetGraphImplementation().XAxis.ShownDataSpread;

            GetGraphImplementation().XAxis.ShitValue( delta, false );

            // On EndScroll the thumb returns to mid-range so the next drag can go either way; with
            // the default range 0–100 and LargeChange 10 that is (100 − 0 − 10) / 2 = 45.
            // m_old_value takes this value so the reset itself causes no shift.
            if( e.Type == ScrollEventType.EndScroll )
                e.NewValue = (sbGraph.Maximum - sbGraph.Minimum - sbGraph.LargeChange ) / 2;

            m_old_value = e.NewValue;
            GetGraphImplementation().Redraw();
        }

        private void btZoomIn_Click(object sender, System.EventArgs e)
        {
            // Each end moves inward by a quarter of the spread, leaving half: an X range of 0..100
            // becomes 25..75.
            double deltaV = GetGraphImplementation().YAxis.ShownDataSpread * 0.25;
            double deltaT = GetGraphImplementation().XAxis.ShownDataSpread * 0.25;

            // Bounds before zooming, so ArrangeAfterZoom can restore them if no point stays
            // visible.
            double minX = GetGraphImplementation().XAxis.ShownDataMin;
            double minY = GetGraphImplementation().YAxis.ShownDataMin;
            double maxX = GetGraphImplementation().XAxis.ShownDataMax;
            double maxY = GetGraphImplementation().YAxis.ShownDataMax;

            GetGraphImplementation().XAxis.ShownDataMin += deltaT;
            GetGraphImplementation().XAxis.ShownDataMax -= deltaT;

            if( cbZoomBothAxes.Checked )
            {
                GetGraphImplementation().YAxis.ShownDataMin += deltaV;
                GetGraphImplementation().YAxis.ShownDataMax -= deltaV;
            }

            ArrangeAfterZoom( minX , minY, maxX, maxY, false );
        }


        private void btZoomOut_Click(object sender, System.EventArgs e)
        {
            // The bounds passed on are read after zooming out, so a restore keeps the zoomed-out
            // range.
            m_graph_component.ZoomOut( 0.5, cbZoomBothAxes.Checked );
            ArrangeAfterZoom( GetGraphImplementation().XAxis.ShownDataMin, GetGraphImplementation().YAxis.ShownDataMin,
                GetGraphImplementation().XAxis.ShownDataMax, GetGraphImplementation().YAxis.ShownDataMax, false );
        }

        /// <summary>
        /// Recounts the axes after a zoom and, if no data point is visible any more, puts back the
        /// given bounds. With useYAxisSettings the Y range is first set to the gadget's fixed
        /// limits or to all Y data.
        /// </summary>
        private void ArrangeAfterZoom( double minX, double minY, double maxX, double maxY, bool useYAxisSettings )
        {
            if( useYAxisSettings )
            {
                if( m_graph_gadget.FixedYAxis )
                {
                    GetGraphImplementation().YAxis.ShownDataMin = m_graph_gadget.YAxisMin;
                    GetGraphImplementation().YAxis.ShownDataMax = m_graph_gadget.YAxisMax;
                }
                else
                    GetGraphImplementation().SetAll_Y_DataVisible();
            }

            GetGraphImplementation().RecountAxes();

            if( !GetGraphImplementation().IsAtLeastOnePointVisible() )
            {
                GetGraphImplementation().XAxis.ShownDataMin = minX;
                GetGraphImplementation().XAxis.ShownDataMax = maxX;
                GetGraphImplementation().YAxis.ShownDataMin = minY;
                GetGraphImplementation().YAxis.ShownDataMax = maxY;
                GetGraphImplementation().RecountAxes();
            }

            GetGraphImplementation().Redraw();
        }

        /// <summary>
        /// Real-time mode disables every pan and zoom control; the scroll bar and close button stay
        /// enabled.
        /// </summary>
        void SetButtons(bool realtime)
        {
            btScrollDown.Enabled = !realtime;
            btScrollBack.Enabled = !realtime;
            btScrollForward.Enabled = !realtime;
            btScrollUp.Enabled = !realtime;
            btZoomIn.Enabled = !realtime;
            btZoomOut.Enabled = !realtime;
            cbZoomBothAxes.Enabled = !realtime;
        }

        private void btRealtime_Click(object sender, System.EventArgs e)
        {
            m_graph_gadget.AutoScroll = !m_graph_gadget.AutoScroll;
            // The checkbox is set from the gadget, replacing whatever state the click itself gave
            // it.
            btRealtime.Checked = m_graph_gadget.AutoScroll;
            SetButtons(btRealtime.Checked);
        }

        private void btScrollForward_Click(object sender, System.EventArgs e)
        {
            ShiftGraph( true );      
        }

        private void btScrollBack_Click(object sender, System.EventArgs e)
        {
            ShiftGraph( false );
        }

        private void btScrollUp_Click(object sender, System.EventArgs e)
        {
            ShiftGraphVertically( true );
        }

        private void btScrollDown_Click(object sender, System.EventArgs e)
        {
            ShiftGraphVertically( false );
        }

        /// <summary>
        /// Pans by a quarter of the visible X spread: with a spread of 40 the axis shifts by 10
        /// forward or −10 back.
        /// </summary>
        private void ShiftGraph( bool forward )
        {
            double delta = 0.25 * GetGraphImplementation().XAxis.ShownDataSpread;
            if( !forward )
                delta = -delta;
            GetGraphImplementation().XAxis.ShitValue( delta, false );
            m_graph_component.GraphImplementation.Redraw();
        }


        /// <summary>
        /// Same as ShiftGraph but on the Y axis, with up as the positive direction.
        /// </summary>
        private void ShiftGraphVertically( bool up )
        {
            double delta = 0.25 * GetGraphImplementation().YAxis.ShownDataSpread;
            if( !up )
                delta = -delta;
            GetGraphImplementation().YAxis.ShitValue( delta, false );
            m_graph_component.GraphImplementation.Redraw();
        }
    }
}
