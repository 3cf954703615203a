/*
 * A tool strip bound to a TimeGraphControl through ControledTimeGraph: the horizontal scroll bar
 * pans the graph's time axis, and the combo box picks its mouse zooming type. Both handlers do
 * nothing until a graph is associated.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace RALROVO.WinControls.TimeGraph
{
	/// <summary>
	/// Summary description for TimeGraphControlToolBox.
	/// </summary>
	public class TimeGraphControlToolBox : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Button btZoomIn;
		private System.Windows.Forms.Button btZoomOut;
		private System.Windows.Forms.HScrollBar sbScrollBar;
		private System.Windows.Forms.Button btShowAll;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		// Controling
		private TimeGraphControl m_time_graph;
		private System.Windows.Forms.ComboBox cbZoomType;
		/// <summary>
		/// Plain assignment; nothing is read from or pushed to the graph until the next scroll or
		/// zoom-type change.
		/// </summary>
		public TimeGraphControl ControledTimeGraph
		{
			set
			{
				m_time_graph = value;
			}
			get
			{
				return m_time_graph;
			}
		}
		public bool Asociated
		{
			get
			{
				return (m_time_graph != null);
			}
		}

		#region Constructors
		public TimeGraphControlToolBox()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// This fires SelectedIndexChanged before any graph is set, so the handler returns at
			// its null check.
			cbZoomType.SelectedIndex = 0;
		}
		#endregion
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		public override void Refresh()
		{
		}

		#region Event handlers
		private void sbScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			// No time graph associated
			if (m_time_graph == null || m_time_graph.GraphImplementation.XAxis == null)
			{
				return;
			}
			RALROVO.Graphs.Implementation.Base.TimeAxis time_axis = m_time_graph.GraphImplementation.XAxis;
			// With the designer values, 1000 - 0 - 50 gives 950, the range the thumb can actually
			// travel.
			int maximum = sbScrollBar.Maximum - sbScrollBar.Minimum - sbScrollBar.LargeChange;
			// Value still holds the old position during Scroll, so dif is new minus old. Example:
			// 300 to 395 gives 95, a ratio of 0.1, and both ends move by 10% of
			// ShownDataSpread.
			int dif = e.NewValue - sbScrollBar.Value;
			double shift_ratio = (double)dif / maximum;
			double shift = shift_ratio * time_axis.ShownDataSpread;
			// Moving both ends by the same amount pans the view without changing the shown span.
			time_axis.ShownDataMin += shift;
			time_axis.ShownDataMax += shift;

			// The axes are recounted before Redraw so that the redraw uses the moved range.
			m_time_graph.GraphImplementation.RecountAxes();
			m_time_graph.GraphImplementation.Redraw();
		}

		private void cbZoomType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (m_time_graph == null)
			{
				return;
			}
			// Indices follow the order of the items added in InitializeComponent; any other index,
			// such as -1 for no selection, leaves the zoom type unchanged.
			switch (cbZoomType.SelectedIndex)
			{
				case 0:
					m_time_graph.MouseZoomingType = TimeGraphControl.ZoomingType.FullZoom;
					break;
				case 1:
					m_time_graph.MouseZoomingType = TimeGraphControl.ZoomingType.TimeZoom;
					break;
				case 2:
					m_time_graph.MouseZoomingType = TimeGraphControl.ZoomingType.ValueZoom;
					break;
				default:
					break;
			}
		}
		#endregion
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.sbScrollBar = new System.Windows.Forms.HScrollBar();
			this.btZoomIn = new System.Windows.Forms.Button();
			this.btZoomOut = new System.Windows.Forms.Button();
			this.btShowAll = new System.Windows.Forms.Button();
			this.cbZoomType = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// sbScrollBar
			// 
			this.sbScrollBar.Dock = System.Windows.Forms.DockStyle.Top;
			this.sbScrollBar.LargeChange = 50;
			this.sbScrollBar.Location = new System.Drawing.Point(0, 0);
			this.sbScrollBar.Maximum = 1000;
			this.sbScrollBar.Name = "sbScrollBar";
			this.sbScrollBar.Size = new System.Drawing.Size(624, 17);
			this.sbScrollBar.SmallChange = 10;
			this.sbScrollBar.TabIndex = 0;
			this.sbScrollBar.Value = 300;
			this.sbScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.sbScrollBar_Scroll);
			// 
			// btZoomIn
			// 
			this.btZoomIn.Location = new System.Drawing.Point(0, 24);
			this.btZoomIn.Name = "btZoomIn";
			this.btZoomIn.Size = new System.Drawing.Size(56, 23);
			this.btZoomIn.TabIndex = 1;
			this.btZoomIn.Text = "Zoom in";
			// 
			// btZoomOut
			// 
			this.btZoomOut.Location = new System.Drawing.Point(56, 24);
			this.btZoomOut.Name = "btZoomOut";
			this.btZoomOut.Size = new System.Drawing.Size(64, 23);
			this.btZoomOut.TabIndex = 2;
			this.btZoomOut.Text = "Zoom out";
			// 
			// btShowAll
			// 
			this.btShowAll.Location = new System.Drawing.Point(120, 24);
			this.btShowAll.Name = "btShowAll";
			this.btShowAll.Size = new System.Drawing.Size(56, 23);
			this.btShowAll.TabIndex = 3;
			this.btShowAll.Text = "Show All";
			// 
			// cbZoomType
			// 
			this.cbZoomType.Items.AddRange(new object[] {
															"Full Zoom",
															"Time Zoom",
															"Value Zoom"});
			this.cbZoomType.Location = new System.Drawing.Point(176, 24);
			this.cbZoomType.Name = "cbZoomType";
			this.cbZoomType.Size = new System.Drawing.Size(104, 21);
			this.cbZoomType.TabIndex = 4;
			this.cbZoomType.SelectedIndexChanged += new System.EventHandler(this.cbZoomType_SelectedIndexChanged);
			// 
			// TimeGraphControlToolBox
			// 
			this.Controls.Add(this.cbZoomType);
			this.Controls.Add(this.btShowAll);
			this.Controls.Add(this.btZoomOut);
			this.Controls.Add(this.btZoomIn);
			this.Controls.Add(this.sbScrollBar);
			this.Name = "TimeGraphControlToolBox";
			this.Size = new System.Drawing.Size(624, 48);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
