/*
 * Live plot of engine variables. FillLines creates one graph line and one sample buffer per
 * monitored item, then starts a background thread that reads each variable's current value into
 * its buffer under m_lock at the chosen rate. A timer marshalled to the UI thread drains those
 * buffers into the graph lines once a second, scrolls or widens the view in oscilloscope mode, and
 * redraws. Graph lines, buffers and monitored items stay paired by index, and CleanupLines keeps
 * that pairing when it removes lines. CleanResources stops the timer and joins the thread, and
 * Dispose calls it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using RALROVO.AlvoTix.Engine;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.Graphs.Implementation.Base;
using RALROVO.WinControls.TimeGraph;

namespace RALROVO.AlvoTix.IDE.DialogsForms
{
	/// <summary>
	/// Graph control for live values.
	/// </summary>
	internal class HistoryMonitorGraph : System.Windows.Forms.UserControl
	{
		#region Private members

		/// <summary>
		/// Guards m_refresh_rate, m_all_lines, m_monitored_items and the sample lists inside each
		/// Line, which both the refresh thread and the UI thread touch.
		/// </summary>
		private object m_lock = new object();
		private volatile bool m_stop_thread;
		private Thread m_refresh_thread;
		private int m_refresh_rate;
		/// <summary>
		/// One sample buffer per monitored item, filled by the refresh thread and drained by the
		/// timer; index i matches m_monitored_items[i] and graph line i.
		/// </summary>
		private Line[] m_all_lines;
		private VariableItem[] m_monitored_items;
		private System.Windows.Forms.Label lbNotActualVals;
		private bool m_show_all_data;
		/// <summary>
		/// Newest sample time seen on the previous timer tick; MinValue means none yet, which makes
		/// the first tick set a fixed window instead of shifting it.
		/// </summary>
		private System.DateTime m_last_refresh_time = System.DateTime.MinValue;

		private RALROVO.WinControls.TimeGraph.TimeGraphControl tgHistory;
		private System.Windows.Forms.Panel pnDown;
		private System.Windows.Forms.CheckBox cbOscilloscope;
		private System.Timers.Timer tmRefresh;
		private System.Windows.Forms.ComboBox cmbRefreshRate;
		private System.Windows.Forms.Button btClear;
		private System.Windows.Forms.Button btShowAllData;
		private System.Windows.Forms.ImageList imListIcons;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.HScrollBar sbScrollBar;
		private System.Windows.Forms.Button btZoomOut;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.Button btZoomIn;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button btExport;
		private System.Windows.Forms.GroupBox gbZoom;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Button btShowAll;
		private System.ComponentModel.IContainer components;

		#endregion Private members

		public HistoryMonitorGraph()
		{
			InitializeComponent();
			
			m_monitored_items = null;

			// Selecting item 5 ("1") fires SelectedIndexChanged, which sets a 1000 ms rate and
			// enables the timer before any lines exist.
			cmbRefreshRate.SelectedIndex = 5;
			tgHistory.ShowMouseInfoBox = false;

			tgHistory.GraphImplementation.Legend.LegendPlacement = RALROVO.Graphs.Implementation.Base.GraphLegend.Placement.Disabled;

			m_all_lines = null;

			m_refresh_rate = 1000;
			m_refresh_thread = null;
		}

		protected override void Dispose( bool disposing )
		{
            // Stops the thread and timer on every Dispose call, whatever disposing is, so sampling
            // does not outlive the control.
            CleanResources();
			
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HistoryMonitorGraph));
            this.tgHistory = new RALROVO.WinControls.TimeGraph.TimeGraphControl();
            this.pnDown = new System.Windows.Forms.Panel();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.btClear = new System.Windows.Forms.Button();
            this.btExport = new System.Windows.Forms.Button();
            this.gbZoom = new System.Windows.Forms.GroupBox();
            this.btZoomIn = new System.Windows.Forms.Button();
            this.btShowAll = new System.Windows.Forms.Button();
            this.btZoomOut = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btShowAllData = new System.Windows.Forms.Button();
            this.imListIcons = new System.Windows.Forms.ImageList(this.components);
            this.label2 = new System.Windows.Forms.Label();
            this.cmbRefreshRate = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbOscilloscope = new System.Windows.Forms.CheckBox();
            this.sbScrollBar = new System.Windows.Forms.HScrollBar();
            this.lbNotActualVals = new System.Windows.Forms.Label();
            this.tmRefresh = new System.Timers.Timer();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.pnDown.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.gbZoom.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tmRefresh)).BeginInit();
            this.SuspendLayout();
            // 
            // tgHistory
            // 
            this.tgHistory.DefaultLineDrawingStyle = RALROVO.Graphs.Implementation.Base.GraphLine.GraphLineDrawingStyle.LinesAndDots;
            this.tgHistory.DefaultShowMeasuredValues = true;
            this.tgHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tgHistory.DoNotResize = false;
            this.tgHistory.LegendBackgroundColor = System.Drawing.Color.WhiteSmoke;
            this.tgHistory.LegendFont = new System.Drawing.Font("Arial", 10F);
            this.tgHistory.Location = new System.Drawing.Point(0, 0);
            this.tgHistory.MouseMoveFreedom = RALROVO.WinControls.TimeGraph.TimeGraphControl.MouseFreedom.Both;
            this.tgHistory.MouseMovingBehavior = RALROVO.WinControls.TimeGraph.TimeGraphControl.MouseBehavior.InsideGraph;
            this.tgHistory.MouseZoomingType = RALROVO.WinControls.TimeGraph.TimeGraphControl.ZoomingType.SelectedXPixels;
            this.tgHistory.Name = "tgHistory";
            this.tgHistory.PointMoveGrid_XAxis = 1.0E+07;
            this.tgHistory.PointMoveGrid_YAxis = 0.1;
            this.tgHistory.ShowDaysLegend = true;
            this.tgHistory.ShowHoursLegend = true;
            this.tgHistory.ShowMouseInfoBox = false;
            this.tgHistory.Size = new System.Drawing.Size(814, 361);
            this.tgHistory.TabIndex = 2;
            // 
            // pnDown
            // 
            this.pnDown.Controls.Add(this.groupBox3);
            this.pnDown.Controls.Add(this.gbZoom);
            this.pnDown.Controls.Add(this.groupBox1);
            this.pnDown.Controls.Add(this.sbScrollBar);
            this.pnDown.Controls.Add(this.lbNotActualVals);
            this.pnDown.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnDown.Location = new System.Drawing.Point(0, 361);
            this.pnDown.Name = "pnDown";
            this.pnDown.Size = new System.Drawing.Size(814, 62);
            this.pnDown.TabIndex = 3;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.btClear);
            this.groupBox3.Controls.Add(this.btExport);
            this.groupBox3.Location = new System.Drawing.Point(545, 20);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(128, 39);
            this.groupBox3.TabIndex = 13;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Graph Data ";
            // 
            // btClear
            // 
            this.btClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btClear.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btClear.Location = new System.Drawing.Point(67, 15);
            this.btClear.Name = "btClear";
            this.btClear.Size = new System.Drawing.Size(55, 20);
            this.btClear.TabIndex = 2;
            this.btClear.Text = "Clear data";
            this.btClear.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btClear.Click += new System.EventHandler(this.btClear_Click);
            // 
            // btExport
            // 
            this.btExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btExport.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btExport.Location = new System.Drawing.Point(6, 16);
            this.btExport.Name = "btExport";
            this.btExport.Size = new System.Drawing.Size(55, 20);
            this.btExport.TabIndex = 10;
            this.btExport.Text = "Export";
            this.btExport.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.toolTip.SetToolTip(this.btExport, "You can zoom in by selectin are, you want to zoom by mouse. ");
            this.btExport.Click += new System.EventHandler(this.btExport_Click);
            // 
            // gbZoom
            // 
            this.gbZoom.Controls.Add(this.btZoomIn);
            this.gbZoom.Controls.Add(this.btShowAll);
            this.gbZoom.Controls.Add(this.btZoomOut);
            this.gbZoom.Location = new System.Drawing.Point(350, 19);
            this.gbZoom.Name = "gbZoom";
            this.gbZoom.Size = new System.Drawing.Size(189, 39);
            this.gbZoom.TabIndex = 12;
            this.gbZoom.TabStop = false;
            this.gbZoom.Text = "Zoom";
            // 
            // btZoomIn
            // 
            this.btZoomIn.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btZoomIn.Location = new System.Drawing.Point(8, 14);
            this.btZoomIn.Name = "btZoomIn";
            this.btZoomIn.Size = new System.Drawing.Size(55, 20);
            this.btZoomIn.TabIndex = 9;
            this.btZoomIn.Text = "Zoom in";
            this.btZoomIn.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.toolTip.SetToolTip(this.btZoomIn, "You can zoom in by selectin area you want to zoom.");
            this.btZoomIn.Click += new System.EventHandler(this.btZoomIn_Click);
            // 
            // btShowAll
            // 
            this.btShowAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btShowAll.Location = new System.Drawing.Point(129, 14);
            this.btShowAll.Name = "btShowAll";
            this.btShowAll.Size = new System.Drawing.Size(55, 20);
            this.btShowAll.TabIndex = 8;
            this.btShowAll.Text = "Show all";
            this.btShowAll.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btShowAll.Click += new System.EventHandler(this.btShowAll_Click);
            // 
            // btZoomOut
            // 
            this.btZoomOut.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btZoomOut.Location = new System.Drawing.Point(68, 14);
            this.btZoomOut.Name = "btZoomOut";
            this.btZoomOut.Size = new System.Drawing.Size(55, 20);
            this.btZoomOut.TabIndex = 8;
            this.btZoomOut.Text = "Zoom out";
            this.btZoomOut.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.toolTip.SetToolTip(this.btZoomOut, "You can zoom out by pressing right mouse button on graph.");
            this.btZoomOut.Click += new System.EventHandler(this.btZoomOut_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btShowAllData);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.cmbRefreshRate);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.cbOscilloscope);
            this.groupBox1.Location = new System.Drawing.Point(3, 19);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(343, 39);
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Data Refreshing";
            // 
            // btShowAllData
            // 
            this.btShowAllData.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btShowAllData.ImageIndex = 0;
            this.btShowAllData.ImageList = this.imListIcons;
            this.btShowAllData.Location = new System.Drawing.Point(43, 15);
            this.btShowAllData.Name = "btShowAllData";
            this.btShowAllData.Size = new System.Drawing.Size(35, 20);
            this.btShowAllData.TabIndex = 3;
            this.btShowAllData.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip.SetToolTip(this.btShowAllData, "\">>\" zoom is fixed and data are rolling\r\n\"|>\" all data are shown\r\n");
            this.btShowAllData.Click += new System.EventHandler(this.btShowAllData_Click);
            // 
            // imListIcons
            // 
            this.imListIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imListIcons.ImageStream")));
            this.imListIcons.TransparentColor = System.Drawing.Color.White;
            this.imListIcons.Images.SetKeyName(0, "osciloskop1.bmp");
            this.imListIcons.Images.SetKeyName(1, "osciloskop2.bmp");
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(96, 18);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(30, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Rate";
            // 
            // cmbRefreshRate
            // 
            this.cmbRefreshRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbRefreshRate.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.cmbRefreshRate.Items.AddRange(new object[] {
            "STOP",
            "0.1",
            "0.2",
            "0.3",
            "0.5",
            "1",
            "2",
            "5",
            "10",
            "20",
            "30",
            "60"});
            this.cmbRefreshRate.Location = new System.Drawing.Point(132, 16);
            this.cmbRefreshRate.MaxDropDownItems = 16;
            this.cmbRefreshRate.Name = "cmbRefreshRate";
            this.cmbRefreshRate.Size = new System.Drawing.Size(64, 20);
            this.cmbRefreshRate.TabIndex = 1;
            this.cmbRefreshRate.SelectedIndexChanged += new System.EventHandler(this.cmbRefreshRate_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(31, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Type";
            // 
            // cbOscilloscope
            // 
            this.cbOscilloscope.Checked = true;
            this.cbOscilloscope.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbOscilloscope.Location = new System.Drawing.Point(222, 18);
            this.cbOscilloscope.Name = "cbOscilloscope";
            this.cbOscilloscope.Size = new System.Drawing.Size(119, 16);
            this.cbOscilloscope.TabIndex = 0;
            this.cbOscilloscope.Text = "Oscilloscope Mode";
            this.cbOscilloscope.CheckedChanged += new System.EventHandler(this.cbOscilloscope_CheckedChanged);
            // 
            // sbScrollBar
            // 
            this.sbScrollBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.sbScrollBar.Location = new System.Drawing.Point(0, 0);
            this.sbScrollBar.Name = "sbScrollBar";
            this.sbScrollBar.Size = new System.Drawing.Size(814, 16);
            this.sbScrollBar.TabIndex = 7;
            this.toolTip.SetToolTip(this.sbScrollBar, "You can move graph by draging mouse over it with middle button pressed.");
            this.sbScrollBar.Value = 45;
            this.sbScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.sbScrollBar_Scroll);
            // 
            // lbNotActualVals
            // 
            this.lbNotActualVals.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbNotActualVals.ForeColor = System.Drawing.Color.Red;
            this.lbNotActualVals.Location = new System.Drawing.Point(679, 26);
            this.lbNotActualVals.Name = "lbNotActualVals";
            this.lbNotActualVals.Size = new System.Drawing.Size(132, 34);
            this.lbNotActualVals.TabIndex = 5;
            this.lbNotActualVals.Text = "Values you are looking at aren\'t current!";
            this.lbNotActualVals.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tmRefresh
            // 
            this.tmRefresh.Interval = 1000;
            this.tmRefresh.SynchronizingObject = this;
            this.tmRefresh.Elapsed += new System.Timers.ElapsedEventHandler(this.tmRefresh_Elapsed);
            // 
            // HistoryMonitorGraph
            // 
            this.Controls.Add(this.tgHistory);
            this.Controls.Add(this.pnDown);
            this.Name = "HistoryMonitorGraph";
            this.Size = new System.Drawing.Size(814, 423);
            this.pnDown.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.gbZoom.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tmRefresh)).EndInit();
            this.ResumeLayout(false);

        }

        #region Public methods

		/// <summary>
		/// Fill up lines to be sampled value, from variable storage.
		/// </summary>
		public void FillLines(VariableItem[] monitored_items)
		{
			// Timer ticks are halted while the arrays and graph lines are rebuilt, and resume at
			// the end of this method.
			tmRefresh.Enabled = false;

			// Store monitored items.
			m_monitored_items = monitored_items;
			m_all_lines = new Line[m_monitored_items.Length];

			// Prepare lines for sampling.
			for(int i=0; i<m_all_lines.Length; i++)
				m_all_lines[i] = new Line(); 

			// Add new lines on graph.
			tgHistory.GraphImplementation.LinesBuffer.ClearAllLines();
			foreach(VariableItem i in m_monitored_items)
			{
                RALROVO.Graphs.Implementation.Base.GraphLine l = tgHistory.GraphImplementation.LinesBuffer.AddLine();

				l.Name = i.EngineVariable.Name;
				l.Tag = i.AccessGUID;
				// Each line is seeded with the variable's current value; Tag keeps the AccessGUID
				// that CleanupLines looks up.
				l.DataBuffer.AddValue(System.DateTime.Now, i.EngineVariable.GetDoubleValue());

				if( i.EngineVariable is BoolVariable )
					l.DrawingStyle = RALROVO.Graphs.Implementation.Base.GraphLine.GraphLineDrawingStyle.Line_Bool;
				else
					l.DrawingStyle = RALROVO.Graphs.Implementation.Base.GraphLine.GraphLineDrawingStyle.Lines;

				// The visible window spans 55 s before now to 5 s after, 60 s in all, and is reset
				// on each pass of the loop.
				tgHistory.GraphImplementation.XAxis.ShownDataMax = System.DateTime.Now.AddSeconds(5).Ticks;
				tgHistory.GraphImplementation.XAxis.ShownDataMin = System.DateTime.Now.AddSeconds(-55).Ticks;

				tgHistory.Redraw();
			}

			// Start refresh thread.
			m_refresh_thread = new Thread(new ThreadStart(this.ExecuteRefresh));
			// The thread keeps sampling at the combo box rate until CleanResources sets
			// m_stop_thread.
			m_refresh_thread.Priority = ThreadPriority.AboveNormal;
			m_refresh_thread.Start();

			tmRefresh.Enabled = true;
		}

		/// <summary>
		/// Remove lines, that are not in variable storage.
		/// </summary>
		public void CleanupLines(VariablesStorage varStorage)
		{
			if( varStorage != null )
			{
				List<RALROVO.Graphs.Implementation.Base.GraphLine> to_delete = new List<GraphLine>();
				foreach(RALROVO.Graphs.Implementation.Base.GraphLine gl in tgHistory.GraphImplementation.LinesBuffer)
				{
					try
					{
						// Tag is unboxed as a Guid; a line whose tag is not a Guid, or whose
						// lookup throws, is kept because the exception is swallowed.
						if( varStorage[(System.Guid)gl.Tag] == null )
							to_delete.Add(gl);
					}
					catch
					{
					}
				}
				
				foreach(RALROVO.Graphs.Implementation.Base.GraphLine gl in to_delete)
					tgHistory.GraphImplementation.LinesBuffer.DeleteLine(gl);

				lock(m_lock)
				{
					if( to_delete.Count > 0 && m_monitored_items != null && m_all_lines != null )
					{
						List<VariableItem> kept_items = new List<VariableItem>();
						List<Line> kept_lines = new List<Line>();
						// Surviving items and buffers are copied in their original order, so they
						// stay index-aligned with the remaining graph lines.
						for(int i=0; i<m_monitored_items.Length && i<m_all_lines.Length; i++)
						{
							bool removed = false;
							foreach(RALROVO.Graphs.Implementation.Base.GraphLine gl in to_delete)
								if( object.Equals(gl.Tag, (object)m_monitored_items[i].AccessGUID) )
									removed = true;
							if( !removed )
							{
								kept_items.Add(m_monitored_items[i]);
								kept_lines.Add(m_all_lines[i]);
							}
						}
						m_monitored_items = kept_items.ToArray();
						m_all_lines = kept_lines.ToArray();
					}
				}
						
				to_delete.Clear();
			}
		}

		#endregion Public methods
		#region Private methods

		/// <summary>
		/// Make a interruptable sleep.
		/// </summary>
		private void InterruptableSleep(int milliseconds)
		{
    		// Sleeps in 100 ms slices, so a stop request is noticed within one slice; 1000 ms
    		// gives 10 slices, and anything under 100 ms gives none.
    		int steps = milliseconds/100;

     		for(int i=0; i<steps; i++)
			{
				lock(m_lock)
				{
					if(m_stop_thread)
						break;
				}

				Thread.Sleep(100);
			}
		}
		
		/// <summary>
		/// Execute values refresher.
		/// </summary>
		private void ExecuteRefresh()
		{
			try
			{
				while( !this.m_stop_thread )
				{
					int current_refresh_rate = 0;

					lock(m_lock)
					{
						current_refresh_rate = this.m_refresh_rate;
					}

                    // A rate of 0, set when STOP is chosen, idles the thread in 1 s steps without
                    // sampling.
                    if(current_refresh_rate < 50)
  					{
  						InterruptableSleep(1000);
  						continue;
  					}
					
					InterruptableSleep(current_refresh_rate);
					GetNewValues();
				}
			}
			catch{}
		}

		/// <summary>
		/// Get new sampled values and add they to lines.
		/// </summary>
		private void GetNewValues()
		{
			int i;

			lock(m_lock)
			{
				// Each call appends one timestamped value per item; values pile up until the next
				// timer tick drains them.
				for(i=0; i<m_all_lines.Length; i++)
					m_all_lines[i].Values.Add(new DateValue(System.DateTime.Now, m_monitored_items[i].EngineVariable.GetDoubleValue()));
			}
		}
		
		/// <summary>
		/// Runs on the UI thread because tmRefresh.SynchronizingObject is this control.
		/// </summary>
		private void tmRefresh_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			bool new_data = false;
			System.DateTime new_max_date = System.DateTime.MinValue;

			try
			{
				// Graph lines and sample buffers are paired by index; CleanupLines removes the
				// matching buffers to keep this pairing.
				for(int i=0; i<tgHistory.GraphImplementation.LinesBuffer.Count; i++)
				{
					RALROVO.Graphs.Implementation.Base.GraphLine gl = tgHistory.GraphImplementation.LinesBuffer[i];

					lock(m_lock)
					{
						// A graph line with no paired buffer adds no data but sets new_max_date to
						// the tick time.
						if( gl != null && i < m_all_lines.Length )
						{
							List<DateValue> dvs = m_all_lines[i].Values;

							if( dvs != null )
							{
								for(int j=0; j<dvs.Count; j++)
								{
									new_data = true;
									gl.DataBuffer.AddValue(dvs[j].Date, dvs[j].Value);

									if( dvs[j].Date > new_max_date )
										new_max_date = dvs[j].Date;
								}
					
								// Clearing after copying makes each sample reach the graph once.
								dvs.Clear();
							}
						}
						else
							new_max_date = e.SignalTime;
					}
				}

				if( this.cbOscilloscope.Checked )
				{
					if( new_data )
					{
						if( this.m_show_all_data )
							tgHistory.GraphImplementation.SetAllDataVisible();
						else
						{
							// First tick with data: 3E9 ticks is 300 s, so the window runs from
							// 270 s before the tick time to 30 s after it. Later ticks shift the
							// axis by the gap between this tick's newest sample and the previous
							// one, e.g. 1E7 ticks for a 1 s gap, so the view rolls with the data.
							if( m_last_refresh_time == System.DateTime.MinValue )
							{
								long spread = (long)3E9;
								tgHistory.GraphImplementation.XAxis.ShownDataMax = e.SignalTime.Ticks + spread*0.1;
								tgHistory.GraphImplementation.XAxis.ShownDataMin = e.SignalTime.Ticks - spread*0.9;
							}
							else
								tgHistory.GraphImplementation.XAxis.ShitValue((double)(new_max_date.Ticks - m_last_refresh_time.Ticks), false);
							
							tgHistory.GraphImplementation.SetAll_Y_DataVisible();
						}
					}
				}
	
				tgHistory.GraphImplementation.RecountAxes();
				tgHistory.GraphImplementation.Draw();

				tgHistory.DrawMouseCrossAndInfoBox(false, true);
				tgHistory.DrawBitmap();

				// The warning label shows when recorded data reach past the right edge of the
				// visible window.
				lbNotActualVals.Visible = tgHistory.GraphImplementation.XAxis.RealDataMax > tgHistory.GraphImplementation.XAxis.ShownDataMax;
			}
			catch
			{
			}

			// Left unchanged when the tick saw neither samples nor unpaired lines, so the next
			// shift covers the whole gap.
			if( new_max_date != System.DateTime.MinValue )
				m_last_refresh_time = new_max_date;
		}

		#endregion Private methods
		#region Internal methods

		/// <summary>
		/// Clean up resources before destroing.
		/// </summary>
		internal void CleanResources()
		{
			// Order matters: the flag lets InterruptableSleep and the loop exit, the timer stops
			// draining, and Join waits for the thread before the lines are cleared.
			this.m_stop_thread = true;
			this.tmRefresh.Enabled = false;
			if( this.m_refresh_thread != null )
				this.m_refresh_thread.Join();

			tgHistory.GraphImplementation.LinesBuffer.ClearAllLines();
			this.m_monitored_items = null;
		}

		#endregion Internal methods
		#region Event handlers

		private void cmbRefreshRate_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				lock(m_lock)
				{
					// XmlConvert parses with invariant format, so "0.5" gives 500 ms in any
					// culture; "STOP" fails to parse and lands in the catch, which sets rate 0 and
					// halts the timer.
					this.m_refresh_rate = (int)(1000*XmlConvert.ToDouble(cmbRefreshRate.SelectedItem.ToString()));
				}

				if( !tmRefresh.Enabled )
					tmRefresh.Enabled = true;
			}
			catch
			{
				lock(m_lock)
				{
					this.m_refresh_rate = 0;
				}

				tmRefresh.Enabled = false;
			}
		}

		/// <summary>
		/// Clean values in lines on chart.
		/// </summary>
		private void btClear_Click(object sender, System.EventArgs e)
		{
			for(int i=0; i<tgHistory.GraphImplementation.LinesBuffer.Count; i++)
				tgHistory.GraphImplementation.LinesBuffer[i].DataBuffer.Clear();
		}

		/// <summary>
		/// Zoom between fixed width graph and show-all-data graph.
		/// </summary>
		private void btShowAllData_Click(object sender, System.EventArgs e)
		{
			this.m_show_all_data = !this.m_show_all_data;
			btShowAllData.ImageIndex = m_show_all_data ? 1 : 0;
			// Zoom buttons are hidden only when show-all-data and oscilloscope mode are both on,
			// since each tick then calls SetAllDataVisible and would undo any zoom.
			gbZoom.Visible = !m_show_all_data || !cbOscilloscope.Checked;
		}

		/// <summary>
		/// Enable / disable automatic data updating.
		/// </summary>
		private void cbOscilloscope_CheckedChanged(object sender, System.EventArgs e)
		{
			btShowAllData.Enabled = cbOscilloscope.Checked;
			cmbRefreshRate.Enabled = cbOscilloscope.Checked;
			gbZoom.Visible = !m_show_all_data || !cbOscilloscope.Checked;
		}

		/// <summary>
		/// Callback for scroling.
		/// </summary>
		private void sbScrollBar_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			// The bar acts as a jog control: a move of 10 units shifts the view by 10% of the
			// visible time spread.
			double x_dif = ((double)(e.NewValue - e.OldValue) / (double)100)*tgHistory.GraphImplementation.XAxis.ShownDataSpread;
			tgHistory.GraphImplementation.XAxis.ShitValue(x_dif, false);

			// On release the thumb goes back to the middle; with the default range 0 to 100 and
			// LargeChange 10 this is 45, the designer's starting value.
			if( e.Type == ScrollEventType.EndScroll )
				e.NewValue = (sbScrollBar.Maximum - sbScrollBar.Minimum - sbScrollBar.LargeChange)/2;

			tgHistory.Redraw();
		}

		/// <summary>
		/// Callback for zoom in button.
		/// </summary>
		private void btZoomIn_Click(object sender, System.EventArgs e)
		{
			float x_adj;
			System.Drawing.Rectangle rect = tgHistory.GraphImplementation.LinesArea;

			// Integer division: a 300-pixel lines area gives 100, so the view zooms to its middle
			// third.
			x_adj = rect.Width/3;

			tgHistory.GraphImplementation.SetVisibleArea(tgHistory.GraphImplementation.LinesArea.Left + x_adj, tgHistory.GraphImplementation.LinesArea.Top, tgHistory.GraphImplementation.LinesArea.Right - x_adj, tgHistory.GraphImplementation.LinesArea.Bottom);
			tgHistory.Redraw();
		}

		/// <summary>
		/// Callback for zoom out button.
		/// </summary>
		private void btZoomOut_Click(object sender, System.EventArgs e)
		{
			this.tgHistory.ZoomOut(0.7);
		}

		/// <summary>
		/// Callback for export button.
		/// </summary>
		private void btExport_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog sf = new SaveFileDialog();
			sf.Title = "Select file for export data from graph";

			// Export happens only on OK; cancelling leaves the graph untouched.
			if( sf.ShowDialog() == DialogResult.OK )
				tgHistory.GraphImplementation.SaveDataToFile(sf.FileName);
		}

		/// <summary>
		/// Callback for show all button.
		/// </summary>
		private void btShowAll_Click(object sender, System.EventArgs e)
		{
			this.tgHistory.GraphImplementation.ShowAllData();
		}

		#endregion Event handlers
	}
}
