/*
 * Provides the Caldelio module dialogs. A shared base lays out the module address, OK/Cancel and a
 * tab control. Each module form calls AddGroup once per group of points to get a tab of name boxes
 * plus its write-limit panel. The module forms expose those boxes and panels as internal fields
 * for the caller to fill and read back. Only UIEditorForm fills its boxes and address from the
 * variables itself. The file also holds voltage curves for MCIO points, a K/Q scale dialog for one
 * analog variable, a read-only message window for MMIO jumper text and a scan progress window.
 */
using System;
using System.Windows.Forms;
using Janus.Windows.GridEX.EditControls;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
    // The Caldelio module dialogs the device tools open, written from the tools: the tool fills the
    // module address, one name box per point and the write-limit panels, and reads them back on OK.

    /// <summary>The transformation kinds a range offers (M620's ranges are all interpolations).</summary>
    public enum BasicTransformationTypes { None, LinearInterpolation }

    /// <summary>Module address, OK/Cancel and one tab per group of points (name boxes beside a write-limit panel).</summary>
    public class BoxEditorFormBase : Form
    {
        /// <summary>
        /// Limited to 0..255 and starting at 1. Internal so the tools can set and read the address
        /// directly.
        /// </summary>
        internal IntegerUpDown nmModuleAddress = new IntegerUpDown { Maximum = 255, Value = 1, Dock = DockStyle.Top };
        TabControl m_tabs = new TabControl { Dock = DockStyle.Fill };

        protected BoxEditorFormBase(string title)
        {
            Text = title;
            Width = 760; Height = 560;
            Button btOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Button btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(m_tabs);
            Controls.Add(nmModuleAddress);
            Controls.Add(new Label { Text = "Module address", Dock = DockStyle.Top });
            Controls.Add(btOK);
            Controls.Add(btCancel);
            AcceptButton = btOK;
            CancelButton = btCancel;
        }

        /// <summary>
        /// Each call appends one tab, so tab order follows call order. The boxes start empty, and
        /// the panel comes back through limits for the caller to keep.
        /// </summary>
        protected TextBox[] AddGroup(string title, int count, out ModbusWriteLimitationsAndTransforms limits, HelperEditDelegates edit_delegates)
        {
            TabPage page = new TabPage(title);
            TextBox[] boxes = new TextBox[count];
            for (int i = 0; i < count; i++)
            {
                // Labels count from 1 within each tab, while box i sits at index i of the returned
                // array. Rows are 26 pixels apart.
                page.Controls.Add(new Label { Text = title + " " + (i + 1), Left = 8, Top = 12 + i * 26, Width = 60 });
                page.Controls.Add(boxes[i] = new TextBox { Left = 72, Top = 10 + i * 26, Width = 380 });
            }
            // The panel sits to the right of the name boxes and gets the same edit delegates as
            // every other group.
            limits = new ModbusWriteLimitationsAndTransforms { Left = 470, Top = 10, Width = 248, Height = 443, EditDelegates = edit_delegates };
            page.Controls.Add(limits);
            m_tabs.TabPages.Add(page);
            return boxes;
        }
    }

    public class MCIOBoxEditorForm : BoxEditorFormBase
    {
        internal TextBox[] m_do_tbs, m_di_tbs, m_ai_tbs, m_ao_tbs;
        internal ModbusWriteLimitationsAndTransforms writeLimitsDO, writeLimitsDI, writeLimitsAI, writeLimitsAO;

        /// <summary>The MCIO2 has six analog outputs, the MCIO five.</summary>
        public MCIOBoxEditorForm(CommunicationVariable[] variables, HelperEditDelegates edit_delegates, bool mcio2) : base(mcio2 ? "MCIO2" : "MCIO")
        {
            // Tabs appear as DO, DI, AI, AO. Only the AO tab's box count depends on mcio2.
            m_do_tbs = AddGroup("DO", 8, out writeLimitsDO, edit_delegates);
            m_di_tbs = AddGroup("DI", 8, out writeLimitsDI, edit_delegates);
            m_ai_tbs = AddGroup("AI", 8, out writeLimitsAI, edit_delegates);
            m_ao_tbs = AddGroup("AO", mcio2 ? 6 : 5, out writeLimitsAO, edit_delegates);
        }

        // The voltage curves the modules offer: raw 0..4095 (outputs) or 0..10000 (inputs) is 0..10 V,
        // with flat ends as the other curves (M312's) have.
        internal static LinearInterpolation CreateAOVoltageTransform10() { return Curve(4095, 5000, 10); }
        internal static LinearInterpolation CreateAOVoltageTransform100() { return Curve(4095, 5000, 100); }
        internal static LinearInterpolation CreateAIVoltageTransform100() { return Curve(10000, 65535, 100); }

        /// <summary>
        /// Builds four points: (-100, 0), (0, 0), (raw_max, max) and (raw_end, max). Raw values
        /// below 0 and between raw_max and raw_end therefore sit on the flat ends. For
        /// CreateAOVoltageTransform100, raw 0 gives 0, raw 4095 through 5000 gives 100, and raw
        /// 2047.5 lies midway at 50.
        /// </summary>
        static LinearInterpolation Curve(double raw_max, double raw_end, double max)
        {
            LinearInterpolation trans = new LinearInterpolation();
            trans.AddPoint(new InterpolationPoint(-100, 0));
            trans.AddPoint(new InterpolationPoint(0, 0));
            trans.AddPoint(new InterpolationPoint(raw_max, max));
            trans.AddPoint(new InterpolationPoint(raw_end, max));
            return trans;
        }
    }

    public class MXIOBoxEditorForm : BoxEditorFormBase
    {
        internal TextBox[] m_DOTbs, m_DITbs, m_AITbs, m_AOTbs;
        internal ModbusWriteLimitationsAndTransforms writeLimitsDO_1_16, writeLimitsDO_17_32, writeLimitsDI_1_16, writeLimitsDI_17_32, writeLimitsAI, writeLimitsAO;

        public MXIOBoxEditorForm(CommunicationVariable[] variables, HelperEditDelegates edit_delegates) : base("MXIO")
        {
            // 32 digital points a direction, 16 to a tab and its write-limit panel.
            TextBox[] low = AddGroup("DO", 16, out writeLimitsDO_1_16, edit_delegates), high = AddGroup("DO", 16, out writeLimitsDO_17_32, edit_delegates);
            // Join keeps low before high. So m_DOTbs[20] is the box labelled "DO 5" on the second
            // DO tab.
            m_DOTbs = Join(low, high);
            low = AddGroup("DI", 16, out writeLimitsDI_1_16, edit_delegates); high = AddGroup("DI", 16, out writeLimitsDI_17_32, edit_delegates);
            m_DITbs = Join(low, high);
            // The resulting tab order is DO, DO, DI, DI, AI, AO. AI keeps 16 points on one tab.
            m_AITbs = AddGroup("AI", 16, out writeLimitsAI, edit_delegates);
            m_AOTbs = AddGroup("AO", 8, out writeLimitsAO, edit_delegates);
        }

        static TextBox[] Join(TextBox[] low, TextBox[] high)
        {
            // The result has low.Length + high.Length slots. high is copied in right after low, so
            // indexes run on without a gap.
            TextBox[] all = new TextBox[low.Length + high.Length];
            low.CopyTo(all, 0);
            high.CopyTo(all, low.Length);
            return all;
        }
    }

    public class MMIOBoxEditorForm : BoxEditorFormBase
    {
        internal TextBox[] m_DOTtbs, m_DITbs, m_AITbs, m_AOTbs;
        internal ModbusWriteLimitationsAndTransforms writeLimitsDO, writeLimitsDI, writeLimitsAI, writeLimitsAO;

        public MMIOBoxEditorForm(CommunicationVariable[] variables, HelperEditDelegates edit_delegates) : base("MMIO")
        {
            m_DOTtbs = AddGroup("DO", 7, out writeLimitsDO, edit_delegates);
            m_DITbs = AddGroup("DI", 4, out writeLimitsDI, edit_delegates);
            m_AITbs = AddGroup("AI", 4, out writeLimitsAI, edit_delegates);
            m_AOTbs = AddGroup("AO", 2, out writeLimitsAO, edit_delegates);
        }
    }

    public class Alarm010EditorForm : BoxEditorFormBase
    {
        internal TextBox[] m_di_tbs, m_do_tbs;
        internal ModbusWriteLimitationsAndTransforms writeLimitsDI, writeLimitsDO;

        public Alarm010EditorForm(CommunicationVariable[] variables, HelperEditDelegates edit_delegates) : base("MA010")
        {
            // DI comes before DO here, so this form's first tab is DI.
            m_di_tbs = AddGroup("DI", 8, out writeLimitsDI, edit_delegates);
            m_do_tbs = AddGroup("DO", 7, out writeLimitsDO, edit_delegates);
        }
    }

    /// <summary>The MUI010 room unit: its eight points' names, filled from the variables in CreateVariables' order.</summary>
    public class UIEditorForm : BoxEditorFormBase
    {
        internal TextBox tbRemoteSymbols0, tbRemoteSymbols1, tbDisplaySymbols0, tbDisplaySymbols1, tbSetTemp, tbActTemp, tbPushButtonPressed, tbPushButtonLatchEnable;

        public UIEditorForm(CommunicationVariable[] variables, HelperEditDelegates edit_delegates) : base("MUI010")
        {
            ModbusWriteLimitationsAndTransforms limits;
            TextBox[] boxes = AddGroup("Point", 8, out limits, edit_delegates);
            // Box order sets meaning: variables[k] fills box k. The variables must therefore come
            // in the order these fields are listed.
            tbRemoteSymbols0 = boxes[0]; tbRemoteSymbols1 = boxes[1]; tbDisplaySymbols0 = boxes[2]; tbDisplaySymbols1 = boxes[3];
            tbSetTemp = boxes[4]; tbActTemp = boxes[5]; tbPushButtonPressed = boxes[6]; tbPushButtonLatchEnable = boxes[7];
            // Needs at least eight variables, the first carrying a ModbusHWAddress. Convert.ToByte
            // throws OverflowException for a station number outside 0..255.
            nmModuleAddress.Value = Convert.ToByte((variables[0].CommunicationParameters as ModbusHWAddress).StationNumber);
            for (int i = 0; i < boxes.Length; i++)
                boxes[i].Text = variables[i].Name;
        }
    }

    /// <summary>An analog input's scale (K, Q) and, through the editor, its interpolation table; GetControls takes them on OK.</summary>
    public class AnalogTransformationsDetails : Form
    {
        CommunicationVariable m_variable;
        NumericUpDown nmK = new NumericUpDown { DecimalPlaces = 6, Minimum = decimal.MinValue, Maximum = decimal.MaxValue, Dock = DockStyle.Top };
        NumericUpDown nmQ = new NumericUpDown { DecimalPlaces = 6, Minimum = decimal.MinValue, Maximum = decimal.MaxValue, Dock = DockStyle.Top };

        public AnalogTransformationsDetails(bool enabled, CommunicationVariable analog_variable, HelperEditDelegates edit_delegates)
        {
            m_variable = analog_variable;
            Text = analog_variable.Name;
            // The cast from double to decimal throws OverflowException for NaN, infinity or values
            // beyond decimal's range. Any decimal fits the up-downs' limits.
            nmK.Value = (decimal)analog_variable.KTransform;
            nmQ.Value = (decimal)analog_variable.QTransform;
            nmK.Enabled = nmQ.Enabled = enabled;
            // Enabled only when the dialog is editable and a table editor exists, so the click
            // never calls a null delegate.
            Button btTable = new Button { Text = "Interpolation table...", Dock = DockStyle.Top, Enabled = enabled && edit_delegates.EditLinearInterpolation != null };
            // The table editor receives the variable itself. GetControls touches only K and Q.
            btTable.Click += delegate { edit_delegates.EditLinearInterpolation(m_variable); };
            Button btOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Button btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.AddRange(new Control[] { btTable, nmQ, new Label { Text = "Q", Dock = DockStyle.Top }, nmK, new Label { Text = "K", Dock = DockStyle.Top }, btOK, btCancel });
            AcceptButton = btOK;
            CancelButton = btCancel;
        }

        public void GetControls()
        {
            // Both values are written back unconditionally, so call this only after OK.
            m_variable.KTransform = (double)nmK.Value;
            m_variable.QTransform = (double)nmQ.Value;
        }
    }

    /// <summary>Tells the user how to set an MMIO's jumpers (the detection builds the text).</summary>
    public class MMIOJumperSettingsMessageBox : Form
    {
        public MMIOJumperSettingsMessageBox(string message)
        {
            Text = "MMIO jumper settings";
            Width = 480; Height = 320;
            Button btOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(new TextBox { Text = message, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill });
            Controls.Add(btOK);
            // One button serves for both Enter and Esc, so the window always closes with
            // DialogResult.OK.
            AcceptButton = CancelButton = btOK;
        }
    }

    /// <summary>Progress of the bus scan; its Cancel sets DialogResult, which stops the scan.</summary>
    public class ProgressDetectionForm : Form
    {
        /// <summary>
        /// Internal so the scanning code can move the bar and update the labels while the window is
        /// shown.
        /// </summary>
        internal ProgressBar pbDeviceDetection = new ProgressBar { Dock = DockStyle.Top };
        internal Label lbAddress = new Label { Dock = DockStyle.Top }, lbLastFound = new Label { Dock = DockStyle.Top };

        public ProgressDetectionForm(Form owner)
        {
            // Setting Owner keeps the progress window above the form that started the scan, and it
            // minimizes with that form.
            Owner = owner;
            Text = "Detecting devices";
            Width = 360; Height = 160;
            Button btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.AddRange(new Control[] { lbLastFound, lbAddress, pbDeviceDetection, btCancel });
            CancelButton = btCancel;
        }
    }
}
