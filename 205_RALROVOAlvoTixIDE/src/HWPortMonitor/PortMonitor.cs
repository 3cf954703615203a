/*
 * Shows the data passing through a data-update channel as text lines in a Windows Forms control,
 * with a settings panel above the output box. The channel raises OnDataTransmitted.
 * DataTransmittedHandle moves each event onto the UI thread, where DataTransmitted adds a
 * direction prefix, the encoded raw data, the formatted data and the comment to mLineBuffer.
 * ShowLine flushes that buffer into the text box, trimming old lines and optionally appending to a
 * file. A flush happens when the data direction changes or, if enabled, on each timer tick. The
 * run state gates both paths, and FillSettings and ApplySettings copy the panel options to and
 * from a PortMonitorSettings object.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.AlvoTix.IDE.DialogsForms;
using System.IO;
using System.Drawing;

namespace RALROVO.AlvoTix.IDE.HWPortMonitor
{
	public class PortMonitor:UserControl
	{
		/// <summary>
		/// The single channel whose OnDataTransmitted event is subscribed. It is null when no
		/// channel is connected.
		/// </summary>
		private IDataUpdateChannel mChannel;
		/// <summary>
		/// Every encoding offered in cmbEncoding, in the order they are listed there.
		/// </summary>
		private List<IPortMonitorEncoding>	mEncodings;
		/// <summary>
		/// The encoding used to turn each event into text. It is set only by
		/// cmbEncoding_SelectedIndexChanged, so it follows whatever item the combo box holds.
		/// </summary>
		private IPortMonitorEncoding              mEncoding;
		/// <summary>
		/// Holds the line being built. Consecutive chunks in the same direction are joined here
		/// until ShowLine flushes and empties it.
		/// </summary>
		private StringBuilder                           mLineBuffer;
		private DateTime                                   mLastTime;
		/// <summary>
		/// Direction of the previous event. DataTransmitted compares it with the new event to
		/// decide whether to flush and start a new prefixed line.
		/// </summary>
		private TransmittedDataDirection           mLastDataDirection;
		private bool                                               m_SaveToFile;
		private String                                           m_FileName;
		
		/// <summary>
		/// While this is false, incoming events and timer ticks are both ignored.
		/// </summary>
		private bool                                               mRunning;
		/// <summary>
		/// A Windows Forms timer, so Tick runs on the UI thread. Timed flushes therefore never
		/// overlap DataTransmitted and need no locking around mLineBuffer.
		/// </summary>
		private Timer                                            mTimer;
		
		private System.ComponentModel.IContainer components = null;
		private ToolStrip toolStrip1;
		private SplitContainer splitContainer1;
		private Panel panel1;
		private Label label3;
		private NumericUpDown udMaxLines;
		private GroupBox gbNewLine;
		private CheckBox cbTimeOnEachLine;
		private CheckBox cbAfterTimeout;
		private CheckBox cbDataDirectionChanges;
		private Label label2;
		private NumericUpDown udTimeout;
		private ComboBox cmbEncoding;
		private Label label1;
		private TextBox tbData;
		private ToolStripButton btRun;
		private ToolStripButton btStop;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton btConfig;
		private ToolStripLabel lbState;
		private GroupBox groupBox1;
		private CheckBox cbShowRawData;
		private CheckBox cbShowComment;
		private CheckBox cbShowFormattedData;
		private Button btFont;
		private Label label4;
		private Label lbFontName;
		private ToolStripButton btClear;
		private TextBox tbFileName;
		private CheckBox cbSaveToFile;
		private Button btChooseFile;
		
		public PortMonitor ()
		{
			// Must run first: every later step reads or writes the designer-created controls.
			InitializeComponent ();
			
			mEncodings = new List<IPortMonitorEncoding> ();
			InitializeEncodings ();
			// Setting SelectedIndex to 0 here raises the SelectedIndexChanged handler that
			// InitializeComponent wired up, which is what first assigns mEncoding.
			FillEncodingCombo ();
			
			mLineBuffer = new StringBuilder ();
			mLastTime = DateTime.Now;
			mLastDataDirection = TransmittedDataDirection.None;
			m_SaveToFile = false;
			m_FileName = "";
			
			mTimer = new Timer ();
			mTimer.Enabled = false;
			mTimer.Tick += new EventHandler (mTimer_Tick);
			
			mRunning = false;
			// No channel is connected yet, so this only puts the toolbar and timer into the
			// stopped state.
			SetRun (mRunning);
			
			ShowFontInfo ();
			// btConfig starts unchecked, so this call collapses the settings panel until the
			// toolbar button is pressed.
			btConfig_Click (this, new EventArgs ());
		}
		
		private void InitializeEncodings ()
		{
			mEncodings.Add (new PortMonitorASCIIEncoding ());
			mEncodings.Add (new PortMonitorASCIID7Encoding ());
			mEncodings.Add (new PortMonitorUnicodeEncoding ());
			mEncodings.Add (new PortMonitorUTF8Encoding ());
			mEncodings.Add (new PortMonitorHEXEncoding ());
			mEncodings.Add (new PortMonitorDECEncoding ());
		}
		
		private void FillEncodingCombo ()
		{
			foreach (IPortMonitorEncoding encoding in mEncodings)
			{
				cmbEncoding.Items.Add (encoding);
			}
			if ( mEncodings.Count > 0 )
			{
				cmbEncoding.SelectedIndex = 0;
			}
		}
		
		/// <summary>
		/// Selects the combo item whose ID matches. If nothing matches, the current selection
		/// stays. If several items match, the last one wins because the loop does not stop early.
		/// </summary>
		private void SelectEncoding (string encodingId)
		{
			foreach (IPortMonitorEncoding encoding in cmbEncoding.Items)
			{
				if (encoding.ID == encodingId)
				{
					cmbEncoding.SelectedItem = encoding;
				}
			}
		}
		
		public IDataUpdateChannel ConnectedChannel
		{
			get
			{
				return mChannel;
			}
		}
		
		/// <summary>
		/// Removes any earlier subscription first, so at most one channel feeds this control.
		/// Passing null just disconnects. PortMonitorActive on the new channel is written only by
		/// the next SetRun call.
		/// </summary>
		public void ConnectChannel (IDataUpdateChannel channel)
		{
			DisconnectChannel ();
			mChannel = channel;
			if (mChannel != null)
			{
				mChannel.OnDataTransmitted += new DataTransmittedDelegate (DataTransmittedHandle);
			}
		}
		
		public void DisconnectChannel ()
		{
			if (mChannel != null)
			{
				// Unsubscribing with a new delegate works because delegates to the same method on
				// the same target compare equal.
				mChannel.OnDataTransmitted -= new DataTransmittedDelegate (DataTransmittedHandle);
				mChannel = null;
			}
		}
		
		/// <summary>
		/// Called on whatever thread the channel raises the event on. Invoke runs DataTransmitted
		/// on the UI thread and blocks the caller until it finishes, so the buffer and controls are
		/// touched from one thread only.
		/// </summary>
		public void DataTransmittedHandle (TransmittedDataDescription dataDescription)
		{
			this.Invoke (new DataTransmittedDelegate (DataTransmitted), new object[] {dataDescription});
		}
		
		/// <summary>
		/// Builds the current line from one event. Example with raw data shown and a Tx line
		/// pending: an Rx event flushes the "Tx: ..." line (if direction-change breaks are on),
		/// then writes "Rx: " plus the encoded raw bytes. Formatted data is added as "* text ", and
		/// a comment as "* text".
		/// </summary>
		private void DataTransmitted (TransmittedDataDescription dataDescription)
		{
			if (mRunning)
			{
				try
				{
					// A prefix is written only at the start of a new line or when the direction
					// changes. Same-direction chunks therefore continue the current line without a
					// second prefix.
					if (mLastDataDirection != dataDescription.Direction || mLineBuffer.Length == 0)
					{
						// When this option is off, a direction change still adds the new prefix,
						// but it lands on the same line as the earlier data.
						if (cbDataDirectionChanges.Checked)
						{
							ShowLine ();
						}
						switch (dataDescription.Direction)
						{
							case TransmittedDataDirection.None :
								// A None-direction event gets the "? " marker only when it carries
								// a comment that will be shown.
								if (cbShowComment.Checked && dataDescription.Comment != null && dataDescription.Comment.Length > 0)
								{
									mLineBuffer.Append ("? ");
								}
								break;
							case TransmittedDataDirection.Rx :
								// The Rx/Tx prefix is skipped when neither data kind is shown, so
								// a line holding only comments carries no direction marker.
								if ( cbShowRawData.Checked || cbShowFormattedData.Checked  )
								{
									mLineBuffer.Append ("Rx: ");
								}
								break;
							case TransmittedDataDirection.Tx :
								if (cbShowRawData.Checked || cbShowFormattedData.Checked  )
								{
									mLineBuffer.Append ("Tx: ");						
								}
								break;
						}
					}
					if (cbShowRawData.Checked && dataDescription.RawData != null)
					{
						mLineBuffer.Append (mEncoding.EncodeRawData (dataDescription));
					}
					if (cbShowFormattedData.Checked && dataDescription.FormattedData != null && dataDescription.FormattedData.Length > 0 )
					{
						mLineBuffer.AppendFormat ("* {0} ", mEncoding.EncodeFormattedData (dataDescription));
					}
					if (cbShowComment.Checked && dataDescription.Comment != null && dataDescription.Comment.Length > 0 )
					{
						// Records whether text came before the comment. Only in that case is a
						// line break added after the comment.
						bool append = mLineBuffer.Length > 0;
						mLineBuffer.AppendFormat ("* {0}", mEncoding.EncodeComment (dataDescription));
						if (append)
						{
							mLineBuffer.Append (Environment.NewLine);
						}
					}
				}
				catch (Exception)
				{
				}
				// Updated outside the try block, so the direction is still recorded when encoding
				// an event throws.
				mLastDataDirection = dataDescription.Direction;
			}
		}
		
		/// <summary>
		/// Does nothing on an empty buffer, so timer ticks with no new data add no blank lines.
		/// Otherwise the buffer is timestamped if requested, ended with a newline, shown, and then
		/// emptied.
		/// </summary>
		private void ShowLine ()
		{
			if (mLineBuffer.Length > 0)
			{
				PrepareLine (false);
				mLineBuffer.Append (Environment.NewLine);
				ShowData (mLineBuffer.ToString ());
				ClearBuffer ();
			}
		}
		
		private delegate void ShowDataDelegate (string data);
		
		/// <summary>
		/// Keeps the text box near udMaxLines lines before appending. Example with a limit of 300
		/// and 302 current lines: the loop adds the lengths of the first two lines plus two newline
		/// lengths each on Windows, and that many characters are cut from the front.
		/// </summary>
		private void ShowData (string data)
		{
			// Trimming happens only once the limit is reached, so below it the text is simply
			// appended.
			if (udMaxLines.Value > 0 && tbData.Lines.Length >= ((int)udMaxLines.Value))
			{
				tbData.SuspendLayout ();
				int offset = 0;
				for (int index = 0; index < (tbData.Lines.Length-(int)udMaxLines.Value); ++index)
				{
					offset += tbData.Lines[index].Length+Environment.NewLine.Length;
				}
				// Math.Min keeps the removal inside the text when the summed offset runs past its
				// length.
				tbData.Text = tbData.Text.Remove (0, Math.Min (offset, tbData.Text.Length));
				tbData.ResumeLayout ();
			}
			tbData.AppendText (data);
			// The same text that goes to the screen is appended to the file, but only when saving
			// is checked and a file name is set.
			if (cbSaveToFile.Checked && tbFileName.Text.Length > 0)
			{
				try
				{
					// The file is opened for each line in Append mode, which creates it when it
					// does not exist. Disposing the writer closes it again after every write.
					// Errors are swallowed, so a bad path does not stop the on-screen output.
					using (StreamWriter writer = new StreamWriter (new FileStream (tbFileName.Text, FileMode.Append, FileAccess.Write, FileShare.Write)))
					{
						writer.Write (data);
					}
				}
				catch
				{
				}
			}
		}
		
		/// <summary>
		/// The timestamp uses the time of the flush, not the arrival time of the data. It is
		/// formatted with the current culture's default date and time pattern.
		/// </summary>
		private void PrepareLine (bool forceTimestamp)
		{
			if (cbTimeOnEachLine.Checked || forceTimestamp)
			{
				mLineBuffer.Insert (0, String.Format ("{0}: ", DateTime.Now));
			}
		}
		
		private void ClearBuffer ()
		{
			// Empties the builder in place so the same instance keeps being reused.
			mLineBuffer.Remove (0, mLineBuffer.Length);
		}
		
		/// <summary>
		/// Flushes a partly built line once per timeout period. The mRunning check matters because
		/// cbAfterTimeout_CheckedChanged can enable the timer while monitoring is stopped.
		/// </summary>
		private void mTimer_Tick (object sender, EventArgs e)
		{
			if ( mRunning)
			{
			    ShowLine ();
			}
		}
		
		/// <summary>
		/// Copies the panel state into the caller's settings object, and does nothing when it is
		/// null. If no encoding is selected, the first assignment throws, and the catch leaves
		/// every field unchanged.
		/// </summary>
		public void FillSettings (PortMonitorSettings settings)
		{
			if (settings != null)
			{
				try
				{
					settings.Encoding = (cmbEncoding.SelectedItem as IPortMonitorEncoding).ID;
					settings.MaxLines = (int)udMaxLines.Value;
					settings.NewLineAfterTimeout = cbAfterTimeout.Checked;
					settings.NewLineOnDataDirectionChange = cbDataDirectionChanges.Checked;
					settings.ShowTimeOnEachLine = cbTimeOnEachLine.Checked;
					settings.Timeout = (int)udTimeout.Value;
					settings.ShowRawData = cbShowRawData.Checked;
					settings.ShowFormattedData = cbShowFormattedData.Checked;
					settings.ShowComment = cbShowComment.Checked;
					settings.FontName = tbData.Font.Name;
					settings.FontSize = tbData.Font.Size;
					settings.FontStyle = tbData.Font.Style;
					settings.SaveToFile = cbSaveToFile.Checked;
					settings.FileName = tbFileName.Text;
				}
				catch
				{
				}
			}
		}
		
		/// <summary>
		/// Applies settings in field order inside one try block. A value outside a NumericUpDown's
		/// range throws, and every assignment after it is skipped. Setting udTimeout fires
		/// udTimeout_ValueChanged, which recomputes the timer interval.
		/// </summary>
		public void ApplySettings (PortMonitorSettings settings)
		{
			if (settings != null)
			{
				try
				{
					SelectEncoding (settings.Encoding);
					udMaxLines.Value = settings.MaxLines;
					cbAfterTimeout.Checked = settings.NewLineAfterTimeout;
					cbDataDirectionChanges.Checked = settings.NewLineOnDataDirectionChange;
					cbTimeOnEachLine.Checked = settings.ShowTimeOnEachLine;
					udTimeout.Value = settings.Timeout;
					cbShowRawData.Checked = settings.ShowRawData;
					cbShowFormattedData.Checked = settings.ShowFormattedData;
					cbShowComment.Checked = settings.ShowComment;
					// The font is rebuilt from the stored name, size and style. ShowFontInfo then
					// updates the label to match it.
					tbData.Font = new System.Drawing.Font (settings.FontName, (float)settings.FontSize, settings.FontStyle);
					ShowFontInfo ();
					cbSaveToFile.Checked = settings.SaveToFile;
					tbFileName.Text = settings.FileName;
				}
				catch
				{
				}
			}
		}
		
		/// <summary>
		/// The single place where the run state changes. It updates the label, both buttons and the
		/// timer together, and mirrors the state to the connected channel's PortMonitorActive.
		/// </summary>
		private void SetRun (bool run)
		{
			mRunning = run;
			lbState.Text = run?"Running":"Stopped";
			// The timer runs only while monitoring and only when "After timeout" is checked.
			mTimer.Enabled = run?cbAfterTimeout.Checked:false;
			btRun.Enabled = !run;
			btStop.Enabled = run;
			if (mChannel != null)
			{
				mChannel.PortMonitorActive = mRunning;
			}
		}
		
		private void ShowFontInfo ()
		{
			lbFontName.Text = String.Format ("{0}, {1}", tbData.Font.Name, tbData.Font.Size);
		}
		
		/// <summary>
		/// btConfig uses CheckOnClick, so Checked already holds its new value when this runs.
		/// Unchecked collapses the settings panel.
		/// </summary>
		private void btConfig_Click (object sender, EventArgs e)
		{
			splitContainer1.Panel1Collapsed = !btConfig.Checked;
		}
		
		private void btRun_Click (object sender, EventArgs e)
		{
			SetRun (true);
		}
		
		private void btStop_Click (object sender, EventArgs e)
		{
			SetRun (false);
		}
		
		/// <summary>
		/// The spin box is in seconds and the timer in milliseconds. Example: 5 gives 5000. The
		/// largest allowed value, 100000, gives 100,000,000, which still fits in an int.
		/// </summary>
		private void cbAfterTimeout_CheckedChanged (object sender, EventArgs e)
		{
			mTimer.Interval = (int)udTimeout.Value*1000;
			// This follows the checkbox alone, not mRunning. Ticks while stopped are ignored in
			// mTimer_Tick.
			mTimer.Enabled = cbAfterTimeout.Checked;
		}
		
		private void udTimeout_ValueChanged (object sender, EventArgs e)
		{
			// Reuses the checkbox handler so that a new timeout takes effect at once.
			cbAfterTimeout_CheckedChanged(udTimeout, e);
		}
		
		private void cmbEncoding_SelectedIndexChanged (object sender, EventArgs e)
		{
			try
			{
				// The combo box holds only IPortMonitorEncoding objects, so this cast gives either
				// the selected encoding or null when nothing is selected.
				mEncoding = cmbEncoding.SelectedItem as IPortMonitorEncoding;
			}
			catch
			{
				
			}
		}
		
		private void btFont_Click (object sender, EventArgs e)
		{
			using (FontDialog fDialog = new FontDialog ())
			{
				if (fDialog.ShowDialog () == DialogResult.OK)
				{
					// Only the output box takes the chosen font. FillSettings reads the font back
					// from this control.
					tbData.Font = fDialog.Font;
					ShowFontInfo ();
				}
			}
		}
		
		private void btClear_Click (object sender, EventArgs e)
		{
			// Clears only the displayed text. mLineBuffer and any file content stay as they are.
			tbData.Clear ();
		}
		
		private void btChooseFile_Click (object sender, EventArgs e)
		{
			using (SaveFileDialog sfDialog = new SaveFileDialog ())
			{
				// The dialog opens at the current path. CreatePrompt and OverwritePrompt make the
				// user confirm creating a new file or choosing an existing one.
				sfDialog.FileName = tbFileName.Text;
				sfDialog.DefaultExt = "txt";
				sfDialog.CreatePrompt = true;
				sfDialog.OverwritePrompt = true;

				if (sfDialog.ShowDialog () == DialogResult.OK)
				{
					tbFileName.Text = sfDialog.FileName;
				}
			}
		}
		
		protected override void Dispose (bool disposing)
		{
			if (disposing)
			{
				// Detaches from the channel so it no longer calls Invoke on this disposed control.
				// The timer is not in components, so it is disposed here directly.
				DisconnectChannel ();
				if (mTimer != null)
				{
					mTimer.Dispose ();
				}
			}
			if (disposing && (components != null))
			{
				components.Dispose ();
			}
			base.Dispose (disposing);
		}
		
		/// <summary>
		/// Designer layout: a toolbar on top, and a split container whose upper panel holds the
		/// settings and whose lower panel holds the read-only output box.
		/// </summary>
		private void InitializeComponent ()
		{
			// Supplies the toolbar button images from the control's resources.
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof (PortMonitor));
			this.toolStrip1 = new ToolStrip ();
			this.btRun = new ToolStripButton ();
			this.btStop = new ToolStripButton ();
			this.lbState = new ToolStripLabel ();
			this.btClear = new ToolStripButton ();
			this.toolStripSeparator1 = new ToolStripSeparator ();
			this.btConfig = new ToolStripButton ();
			this.splitContainer1 = new SplitContainer ();
			this.panel1 = new Panel ();
			this.lbFontName = new Label ();
			this.btFont = new Button ();
			this.label4 = new Label ();
			this.groupBox1 = new GroupBox ();
			this.cbShowComment = new CheckBox ();
			this.cbShowFormattedData = new CheckBox ();
			this.cbShowRawData = new CheckBox ();
			this.label3 = new Label ();
			this.udMaxLines = new NumericUpDown ();
			this.gbNewLine = new GroupBox ();
			this.cbTimeOnEachLine = new CheckBox ();
			this.cbAfterTimeout = new CheckBox ();
			this.cbDataDirectionChanges = new CheckBox ();
			this.label2 = new Label ();
			this.udTimeout = new NumericUpDown ();
			this.cmbEncoding = new ComboBox ();
			this.label1 = new Label ();
			this.tbData = new TextBox ();
			this.cbSaveToFile = new CheckBox ();
			this.tbFileName = new TextBox ();
			this.btChooseFile = new Button ();
			// Layout is suspended while controls are added and resumed at the end, so the form is
			// laid out once.
			this.toolStrip1.SuspendLayout ();
			this.splitContainer1.Panel1.SuspendLayout ();
			this.splitContainer1.Panel2.SuspendLayout ();
			this.splitContainer1.SuspendLayout ();
			this.panel1.SuspendLayout ();
			this.groupBox1.SuspendLayout ();
			((System.ComponentModel.ISupportInitialize)(this.udMaxLines)).BeginInit ();
			this.gbNewLine.SuspendLayout ();
			((System.ComponentModel.ISupportInitialize)(this.udTimeout)).BeginInit ();
			this.SuspendLayout ();
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange (new ToolStripItem[] {
				this.btRun,
				this.btStop,
				this.lbState,
				this.btClear,
				this.toolStripSeparator1,
				this.btConfig});
			this.toolStrip1.Location = new Point (0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new Size (704, 25);
			this.toolStrip1.TabIndex = 1;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// btRun
			// 
			this.btRun.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btRun.Image = ((Image)(resources.GetObject ("btRun.Image")));
			this.btRun.ImageTransparentColor = Color.Magenta;
			this.btRun.Name = "btRun";
			this.btRun.Size = new Size (23, 22);
			this.btRun.Text = "Run";
			this.btRun.Click += new EventHandler (this.btRun_Click);
			// 
			// btStop
			// 
			this.btStop.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btStop.Image = ((Image)(resources.GetObject ("btStop.Image")));
			this.btStop.ImageTransparentColor = Color.Magenta;
			this.btStop.Name = "btStop";
			this.btStop.Size = new Size (23, 22);
			this.btStop.Text = "Stop";
			this.btStop.Click += new EventHandler (this.btStop_Click);
			// 
			// lbState
			// 
			this.lbState.Name = "lbState";
			this.lbState.Size = new Size (47, 22);
			this.lbState.Text = "Stopped";
			// 
			// btClear
			// 
			this.btClear.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btClear.Image = ((Image)(resources.GetObject ("btClear.Image")));
			this.btClear.ImageTransparentColor = Color.Magenta;
			this.btClear.Name = "btClear";
			this.btClear.Size = new Size (23, 22);
			this.btClear.Text = "Clear";
			this.btClear.Click += new EventHandler (this.btClear_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new Size (6, 25);
			// 
			// btConfig
			// 
			this.btConfig.CheckOnClick = true;
			this.btConfig.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btConfig.Image = ((Image)(resources.GetObject ("btConfig.Image")));
			this.btConfig.ImageTransparentColor = Color.Magenta;
			this.btConfig.Name = "btConfig";
			this.btConfig.Size = new Size (23, 22);
			this.btConfig.Text = "Configure";
			this.btConfig.Click += new EventHandler (this.btConfig_Click);
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = DockStyle.Fill;
			// Fixing Panel1 keeps the settings panel at its height when the control is resized, so
			// only the output area grows or shrinks.
			this.splitContainer1.FixedPanel = FixedPanel.Panel1;
			this.splitContainer1.Location = new Point (0, 25);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = Orientation.Horizontal;
			this.splitContainer1.Panel1.Controls.Add (this.panel1);
			this.splitContainer1.Panel2.Controls.Add (this.tbData);
			this.splitContainer1.Size = new Size (704, 196);
			this.splitContainer1.SplitterDistance = 120;
			this.splitContainer1.TabIndex = 2;
			// 
			// panel1
			// 
			this.panel1.BorderStyle = BorderStyle.Fixed3D;
			this.panel1.Controls.Add (this.btChooseFile);
			this.panel1.Controls.Add (this.tbFileName);
			this.panel1.Controls.Add (this.cbSaveToFile);
			this.panel1.Controls.Add (this.lbFontName);
			this.panel1.Controls.Add (this.btFont);
			this.panel1.Controls.Add (this.label4);
			this.panel1.Controls.Add (this.groupBox1);
			this.panel1.Controls.Add (this.label3);
			this.panel1.Controls.Add (this.udMaxLines);
			this.panel1.Controls.Add (this.gbNewLine);
			this.panel1.Controls.Add (this.cmbEncoding);
			this.panel1.Controls.Add (this.label1);
			this.panel1.Dock = DockStyle.Fill;
			this.panel1.Location = new Point (0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size (704, 120);
			this.panel1.TabIndex = 10;
			// 
			// lbFontName
			// 
			this.lbFontName.BorderStyle = BorderStyle.Fixed3D;
			this.lbFontName.Location = new Point (406, 68);
			this.lbFontName.Name = "lbFontName";
			this.lbFontName.Size = new Size (153, 15);
			this.lbFontName.TabIndex = 9;
			this.lbFontName.Text = "font";
			// 
			// btFont
			// 
			this.btFont.Font = new Font ("Microsoft Sans Serif", 5.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.btFont.Location = new Point (565, 68);
			this.btFont.Name = "btFont";
			this.btFont.Size = new Size (32, 15);
			this.btFont.TabIndex = 8;
			this.btFont.Text = "...";
			this.btFont.UseVisualStyleBackColor = true;
			this.btFont.Click += new EventHandler (this.btFont_Click);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new Point (347, 68);
			this.label4.Name = "label4";
			this.label4.Size = new Size (28, 13);
			this.label4.TabIndex = 7;
			this.label4.Text = "Font";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add (this.cbShowComment);
			this.groupBox1.Controls.Add (this.cbShowFormattedData);
			this.groupBox1.Controls.Add (this.cbShowRawData);
			this.groupBox1.Location = new Point (219, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new Size (117, 85);
			this.groupBox1.TabIndex = 6;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Show";
			// 
			// cbShowComment
			// 
			this.cbShowComment.AutoSize = true;
			// Raw data, formatted data, comments and direction-change line breaks start checked.
			// The timestamp, timeout and file options start unchecked.
			this.cbShowComment.Checked = true;
			this.cbShowComment.CheckState = CheckState.Checked;
			this.cbShowComment.Location = new Point (10, 61);
			this.cbShowComment.Name = "cbShowComment";
			this.cbShowComment.Size = new Size (70, 17);
			this.cbShowComment.TabIndex = 2;
			this.cbShowComment.Text = "Comment";
			this.cbShowComment.UseVisualStyleBackColor = true;
			// 
			// cbShowFormattedData
			// 
			this.cbShowFormattedData.AutoSize = true;
			this.cbShowFormattedData.Checked = true;
			this.cbShowFormattedData.CheckState = CheckState.Checked;
			this.cbShowFormattedData.Location = new Point (10, 40);
			this.cbShowFormattedData.Name = "cbShowFormattedData";
			this.cbShowFormattedData.Size = new Size (97, 17);
			this.cbShowFormattedData.TabIndex = 1;
			this.cbShowFormattedData.Text = "Formatted data";
			this.cbShowFormattedData.UseVisualStyleBackColor = true;
			// 
			// cbShowRawData
			// 
			this.cbShowRawData.AutoSize = true;
			this.cbShowRawData.Checked = true;
			this.cbShowRawData.CheckState = CheckState.Checked;
			this.cbShowRawData.Location = new Point (10, 19);
			this.cbShowRawData.Name = "cbShowRawData";
			this.cbShowRawData.Size = new Size (72, 17);
			this.cbShowRawData.TabIndex = 0;
			this.cbShowRawData.Text = "Raw data";
			this.cbShowRawData.UseVisualStyleBackColor = true;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new Point (347, 43);
			this.label3.Name = "label3";
			this.label3.Size = new Size (51, 13);
			this.label3.TabIndex = 5;
			this.label3.Text = "Max lines";
			// 
			// udMaxLines
			// 
			this.udMaxLines.Location = new Point (406, 41);
			// Max lines ranges from 1 to 65536 and starts at 300.
			this.udMaxLines.Maximum = new decimal (new int[] {65536, 0, 0, 0});
			this.udMaxLines.Minimum = new decimal (new int[] {1, 0, 0, 0});
			this.udMaxLines.Name = "udMaxLines";
			this.udMaxLines.Size = new Size (61, 20);
			this.udMaxLines.TabIndex = 3;
			this.udMaxLines.Value = new decimal (new int[] {300, 0, 0, 0});
			// 
			// gbNewLine
			// 
			this.gbNewLine.Controls.Add (this.cbTimeOnEachLine);
			this.gbNewLine.Controls.Add (this.cbAfterTimeout);
			this.gbNewLine.Controls.Add (this.cbDataDirectionChanges);
			this.gbNewLine.Controls.Add (this.label2);
			this.gbNewLine.Controls.Add (this.udTimeout);
			this.gbNewLine.Location = new Point (3, 3);
			this.gbNewLine.Name = "gbNewLine";
			this.gbNewLine.Size = new Size (210, 85);
			this.gbNewLine.TabIndex = 2;
			this.gbNewLine.TabStop = false;
			this.gbNewLine.Text = "New line";
			// 
			// cbTimeOnEachLine
			// 
			this.cbTimeOnEachLine.AutoSize = true;
			this.cbTimeOnEachLine.Location = new Point (10, 61);
			this.cbTimeOnEachLine.Name = "cbTimeOnEachLine";
			this.cbTimeOnEachLine.Size = new Size (136, 17);
			this.cbTimeOnEachLine.TabIndex = 6;
			this.cbTimeOnEachLine.Text = "Show time on each line";
			this.cbTimeOnEachLine.UseVisualStyleBackColor = true;
			// 
			// cbAfterTimeout
			// 
			this.cbAfterTimeout.AutoSize = true;
			this.cbAfterTimeout.Location = new Point (10, 40);
			this.cbAfterTimeout.Name = "cbAfterTimeout";
			this.cbAfterTimeout.Size = new Size (85, 17);
			this.cbAfterTimeout.TabIndex = 5;
			this.cbAfterTimeout.Text = "After timeout";
			this.cbAfterTimeout.UseVisualStyleBackColor = true;
			this.cbAfterTimeout.CheckedChanged += new EventHandler (this.cbAfterTimeout_CheckedChanged);
			// 
			// cbDataDirectionChanges
			// 
			this.cbDataDirectionChanges.AutoSize = true;
			this.cbDataDirectionChanges.Checked = true;
			this.cbDataDirectionChanges.CheckState = CheckState.Checked;
			this.cbDataDirectionChanges.Location = new Point (10, 19);
			this.cbDataDirectionChanges.Name = "cbDataDirectionChanges";
			this.cbDataDirectionChanges.Size = new Size (166, 17);
			this.cbDataDirectionChanges.TabIndex = 4;
			this.cbDataDirectionChanges.Text = "When data direction changes";
			this.cbDataDirectionChanges.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point (165, 41);
			this.label2.Name = "label2";
			this.label2.Size = new Size (24, 13);
			this.label2.TabIndex = 3;
			this.label2.Text = "sec";
			// 
			// udTimeout
			// 
			this.udTimeout.Location = new Point (100, 39);
			// The timeout is in seconds, from 1 to 100000, and starts at 1.
			this.udTimeout.Maximum = new decimal (new int[] {100000, 0, 0, 0});
			this.udTimeout.Minimum = new decimal (new int[] {1, 0, 0, 0});
			this.udTimeout.Name = "udTimeout";
			this.udTimeout.Size = new Size (59, 20);
			this.udTimeout.TabIndex = 2;
			this.udTimeout.Value = new decimal (new int[] {1, 0, 0, 0});
			// This handler is wired after the initial value is set, so that assignment does not
			// touch mTimer, which does not exist yet while InitializeComponent runs.
			this.udTimeout.ValueChanged += new EventHandler (this.udTimeout_ValueChanged);
			// 
			// cmbEncoding
			// 
			this.cmbEncoding.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbEncoding.FormattingEnabled = true;
			this.cmbEncoding.Location = new Point (406, 15);
			this.cmbEncoding.Name = "cmbEncoding";
			this.cmbEncoding.Size = new Size (121, 21);
			this.cmbEncoding.TabIndex = 1;
			this.cmbEncoding.SelectedIndexChanged += new EventHandler (this.cmbEncoding_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point (347, 18);
			this.label1.Name = "label1";
			this.label1.Size = new Size (52, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Encoding";
			// 
			// tbData
			// 
			this.tbData.Dock = DockStyle.Fill;
			this.tbData.Location = new Point (0, 0);
			// A MaxLength of 0 removes the text box's own length limit. The line count is then
			// bounded only by the trimming in ShowData.
			this.tbData.MaxLength = 0;
			this.tbData.Multiline = true;
			this.tbData.Name = "tbData";
			// The box is read-only but can still be selected, so the user can copy output from it.
			this.tbData.ReadOnly = true;
			this.tbData.ScrollBars = ScrollBars.Vertical;
			this.tbData.Size = new Size (704, 72);
			this.tbData.TabIndex = 8;
			// 
			// cbSaveToFile
			// 
			this.cbSaveToFile.AutoSize = true;
			this.cbSaveToFile.Location = new Point (13, 94);
			this.cbSaveToFile.Name = "cbSaveToFile";
			this.cbSaveToFile.Size = new Size (79, 17);
			this.cbSaveToFile.TabIndex = 10;
			this.cbSaveToFile.Text = "Save to file";
			this.cbSaveToFile.UseVisualStyleBackColor = true;
			// 
			// tbFileName
			// 
			this.tbFileName.Location = new Point (103, 92);
			this.tbFileName.Name = "tbFileName";
			this.tbFileName.Size = new Size (233, 20);
			this.tbFileName.TabIndex = 11;
			// 
			// btChooseFile
			// 
			this.btChooseFile.Font = new Font ("Microsoft Sans Serif", 5.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.btChooseFile.Location = new Point (342, 92);
			this.btChooseFile.Name = "btChooseFile";
			this.btChooseFile.Size = new Size (32, 20);
			this.btChooseFile.TabIndex = 12;
			this.btChooseFile.Text = "...";
			this.btChooseFile.UseVisualStyleBackColor = true;
			this.btChooseFile.Click += new EventHandler (this.btChooseFile_Click);
			// 
			// PortMonitor
			// 
			this.AutoScaleDimensions = new SizeF (6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add (this.splitContainer1);
			this.Controls.Add (this.toolStrip1);
			this.Name = "PortMonitor";
			this.Size = new Size (704, 221);
			this.toolStrip1.ResumeLayout (false);
			this.toolStrip1.PerformLayout ();
			this.splitContainer1.Panel1.ResumeLayout (false);
			this.splitContainer1.Panel2.ResumeLayout (false);
			this.splitContainer1.Panel2.PerformLayout ();
			this.splitContainer1.ResumeLayout (false);
			this.panel1.ResumeLayout (false);
			this.panel1.PerformLayout ();
			this.groupBox1.ResumeLayout (false);
			this.groupBox1.PerformLayout ();
			((System.ComponentModel.ISupportInitialize)(this.udMaxLines)).EndInit ();
			this.gbNewLine.ResumeLayout (false);
			this.gbNewLine.PerformLayout ();
			((System.ComponentModel.ISupportInitialize)(this.udTimeout)).EndInit ();
			this.ResumeLayout (false);
			this.PerformLayout ();
		}
	}
}
