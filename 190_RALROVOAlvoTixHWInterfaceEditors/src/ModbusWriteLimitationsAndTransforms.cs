/*
 * A user control on three tabs sets per-input options for up to 16 inputs. The write-limitations
 * tab has a maximum write frequency and a write hysteresis for each input, each with a check box
 * and a numeric box. The analog tab has a transformation combo and a details button for each
 * input, and the digital tab has a negate check box. The constructor gathers the designer controls
 * into arrays indexed 0 to 15, and the shared event handlers find their slot in those arrays by
 * parsing each control's Tag. SetupTransformations later copies one slot's values into a
 * CommunicationVariable. AnalogVariables and EditDelegates must be assigned before a details
 * button is used.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

using Janus.Windows.UI.Tab;
using Janus.Windows.GridEX.EditControls;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
    /// <summary>
    /// Summary description for ModbusWriteLimitationsAndTransforms.
    /// </summary>
    public class ModbusWriteLimitationsAndTransforms : System.Windows.Forms.UserControl
    {

        #region Win form designer generated members

        public Janus.Windows.UI.Tab.UITab tbExtraProperties;
        public UITabPage pgWriteLimitations;
        private NumericEditBox nmWH7;
        private NumericEditBox nmMF7;
        private System.Windows.Forms.CheckBox chkMF7;
        private System.Windows.Forms.CheckBox chkWH7;
        private NumericEditBox nmWH6;
        private NumericEditBox nmMF6;
        private System.Windows.Forms.CheckBox chkMF6;
        private System.Windows.Forms.CheckBox chkWH6;
        private NumericEditBox nmWH5;
        private NumericEditBox nmMF5;
        private System.Windows.Forms.CheckBox chkMF5;
        private System.Windows.Forms.CheckBox chkWH5;
        private NumericEditBox nmWH4;
        private NumericEditBox nmMF4;
        private System.Windows.Forms.CheckBox chkMF4;
        private System.Windows.Forms.CheckBox chkWH4;
        private NumericEditBox nmWH3;
        private NumericEditBox nmMF3;
        private System.Windows.Forms.CheckBox chkMF3;
        private System.Windows.Forms.CheckBox chkWH3;
        private NumericEditBox nmWH2;
        private NumericEditBox nmMF2;
        private System.Windows.Forms.CheckBox chkMF2;
        private System.Windows.Forms.CheckBox chkWH2;
        public System.Windows.Forms.Label lbWriteHysteresis;
        private System.Windows.Forms.Label label2;
        private NumericEditBox nmWH1;
        private NumericEditBox nmMF1;
        private System.Windows.Forms.CheckBox chkMF1;
        private System.Windows.Forms.CheckBox chkWH1;
        private NumericEditBox nmWH8;
        private System.Windows.Forms.CheckBox chkMF8;
        private System.Windows.Forms.CheckBox chkWH8;
        private NumericEditBox nmMF8;
        public UITabPage pgAnalogTransformations;
        public UITabPage pgDigitalTransformations;
        private System.Windows.Forms.CheckBox chkNegate1;
        private System.Windows.Forms.CheckBox chkNegate2;
        private System.Windows.Forms.CheckBox chkNegate3;
        private System.Windows.Forms.CheckBox chkNegate4;
        private System.Windows.Forms.CheckBox chkNegate5;
        private System.Windows.Forms.CheckBox chkNegate6;
        private System.Windows.Forms.CheckBox chkNegate7;
        private System.Windows.Forms.CheckBox chkNegate8;
        private System.Windows.Forms.ComboBox cmbTrans8;
        private System.Windows.Forms.ComboBox cmbTrans7;
        private System.Windows.Forms.ComboBox cmbTrans6;
        private System.Windows.Forms.ComboBox cmbTrans5;
        private System.Windows.Forms.ComboBox cmbTrans4;
        private System.Windows.Forms.ComboBox cmbTrans3;
        private System.Windows.Forms.ComboBox cmbTrans2;
        private System.Windows.Forms.ComboBox cmbTrans1;
        private System.Windows.Forms.Button btDetails1;
        private System.Windows.Forms.Button btDetails8;
        private System.Windows.Forms.Button btDetails7;
        private System.Windows.Forms.Button btDetails6;
        private System.Windows.Forms.Button btDetails5;
        private System.Windows.Forms.Button btDetails4;
        private System.Windows.Forms.Button btDetails3;
        private System.Windows.Forms.Button btDetails2;
        private System.Windows.Forms.CheckBox chkNegate16;
        private System.Windows.Forms.CheckBox chkNegate15;
        private System.Windows.Forms.CheckBox chkNegate14;
        private System.Windows.Forms.CheckBox chkNegate13;
        private System.Windows.Forms.CheckBox chkNegate12;
        private System.Windows.Forms.CheckBox chkNegate11;
        private System.Windows.Forms.CheckBox chkNegate10;
        private System.Windows.Forms.CheckBox chkNegate9;
        private System.Windows.Forms.Button btDetails16;
        private System.Windows.Forms.Button btDetails15;
        private System.Windows.Forms.Button btDetails14;
        private System.Windows.Forms.Button btDetails13;
        private System.Windows.Forms.Button btDetails12;
        private System.Windows.Forms.Button btDetails11;
        private System.Windows.Forms.Button btDetails10;
        private System.Windows.Forms.Button btDetails9;
        private System.Windows.Forms.ComboBox cmbTrans16;
        private System.Windows.Forms.ComboBox cmbTrans15;
        private System.Windows.Forms.ComboBox cmbTrans14;
        private System.Windows.Forms.ComboBox cmbTrans13;
        private System.Windows.Forms.ComboBox cmbTrans12;
        private System.Windows.Forms.ComboBox cmbTrans11;
        private System.Windows.Forms.ComboBox cmbTrans10;
        private System.Windows.Forms.ComboBox cmbTrans9;
        private Janus.Windows.GridEX.EditControls.NumericEditBox nmWH15;
        private Janus.Windows.GridEX.EditControls.NumericEditBox nmMF15;
        private System.Windows.Forms.CheckBox chkMF15;
        private System.Windows.Forms.CheckBox chkWH15;
        private Janus.Windows.GridEX.EditControls.NumericEditBox nmWH14;
        private Janus.Windows.GridEX.EditControls.NumericEditBox nmMF14;
        private System.Windows.Forms.CheckBox chkMF14;
        private System.Windows.Forms.CheckBox chkWH14;
        private Janus.Windows.GridEX.EditControls.NumericEditBox nmWH13;
        private Janus.Windows.GridEX.EditControls.NumericEditBox nmMF13;
        private System.Windows.Forms.CheckBox chkMF13;
        private System.Windows.Forms.CheckBox chkWH13;
        private Janus.Windows.GridEX.EditControls.NumericEditBox nmWH12;
        private Janus.Windows.GridEX.EditControls.NumericEditBox nmMF12;
        private System.Windows.Forms.CheckBox chkMF12;
        private System.Windows.Forms.CheckBox chkWH12;
        private Janus.Windows.GridEX.EditControls.NumericEditBox nmWH11;
        private Janus.Windows.GridEX.EditControls.NumericEditBox nmMF11;
        private System.Windows.Forms.CheckBox chkMF11;
        private System.Windows.Forms.CheckBox chkWH11;
        private Janus.Windows.GridEX.EditControls.NumericEditBox nmWH10;
        private Janus.Windows.GridEX.EditControls.NumericEditBox nmMF10;
        private System.Windows.Forms.CheckBox chkMF10;
        private System.Windows.Forms.CheckBox chkWH10;
        private Janus.Windows.GridEX.EditControls.NumericEditBox nmWH9;
        private Janus.Windows.GridEX.EditControls.NumericEditBox nmMF9;
        private System.Windows.Forms.CheckBox chkMF9;
        private System.Windows.Forms.CheckBox chkWH9;
        private Janus.Windows.GridEX.EditControls.NumericEditBox nmWH16;
        private System.Windows.Forms.CheckBox chkMF16;
        private System.Windows.Forms.CheckBox chkWH16;
        private Janus.Windows.GridEX.EditControls.NumericEditBox nmMF16;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        #endregion Win form designer generated members

        /// <summary>
        /// Holds the value behind Outputs, which starts as false to match its DefaultValue
        /// attribute.
        /// </summary>
        private bool m_outputs = false;
        /// <summary>
        /// ShowDetails indexes this array by input index, so it needs an entry for each input whose
        /// details button can be clicked; a null array or a missing entry ends in the swallowed
        /// exception there.
        /// </summary>
        private CommunicationVariable[] mAnalogVariables;
        /// <summary>
        /// Passed unchanged to each details dialog that ShowDetails opens.
        /// </summary>
        private HelperEditDelegates mEditDelegates;

        [DefaultValue(false)]
        public bool Outputs { get => this.m_outputs; set => this.m_outputs = value; }
        internal CommunicationVariable[] AnalogVariables
        {
            get
            {
                return this.mAnalogVariables;
            }
            set
            {
                this.mAnalogVariables = value;
            }
        }

        internal HelperEditDelegates EditDelegates
        {
            get
            {
                return this.mEditDelegates;
            }
            set
            {
                this.mEditDelegates = value;
            }
        }

        /// <summary>
        /// In each of these arrays, element i belongs to input i (zero-based); this matches the Tag
        /// strings "0" to "15" that the designer sets on the check boxes, combos and buttons.
        /// </summary>
        public System.Windows.Forms.CheckBox[] m_chk_freq;
        public NumericEditBox[] m_nm_frequencies;
        public System.Windows.Forms.CheckBox[] m_chk_hysteresis;
        public NumericEditBox[] m_nm_hysteresies;
        public System.Windows.Forms.ComboBox[] m_trans_combos;
        public System.Windows.Forms.Button[] m_input_buttons;
        /// <summary>
        /// One flag per input, recomputed by TransformationIndexChanged on every combo selection
        /// change and passed to the details dialog as its enabled argument; all flags are false
        /// until a selection changes.
        /// </summary>
        public bool[] m_input_buttons_enabled;
        public System.Windows.Forms.CheckBox[] m_chk_negate;

        public ModbusWriteLimitationsAndTransforms()
        {
            // The designer fields are null until InitializeComponent runs, so it has to come
            // before the arrays below are built from them.
            this.InitializeComponent();

            this.m_trans_combos = new System.Windows.Forms.ComboBox[]
                {
                    this.cmbTrans1, this.cmbTrans2, this.cmbTrans3, this.cmbTrans4, this.cmbTrans5, this.cmbTrans6, this.cmbTrans7, this.cmbTrans8, this.cmbTrans9, this.cmbTrans10, this.cmbTrans11, this.cmbTrans12, this.cmbTrans13, this.cmbTrans14, this.cmbTrans15, this.cmbTrans16
                };

            this.m_input_buttons = new System.Windows.Forms.Button[]
                {
                    this.btDetails1, btDetails2, btDetails3, btDetails4, btDetails5, btDetails6, btDetails7, btDetails8, btDetails9, btDetails10, btDetails11, btDetails12, btDetails13, btDetails14, btDetails15, btDetails16
                };
            // Sized from the button array, so it has 16 entries, all false at first.
            this.m_input_buttons_enabled = new bool[this.m_input_buttons.Length];

            this.m_chk_freq = new System.Windows.Forms.CheckBox[]
                {
                    chkMF1, chkMF2, chkMF3, chkMF4, chkMF5, chkMF6, chkMF7, chkMF8, chkMF9, chkMF10, chkMF11, chkMF12, chkMF13, chkMF14, chkMF15, chkMF16
                };
            this.m_nm_frequencies = new NumericEditBox[]
                {
                    this.nmMF1, this.nmMF2, nmMF3, nmMF4, nmMF5, nmMF6, nmMF7, nmMF8, nmMF9, nmMF10, nmMF11, nmMF12, nmMF13, nmMF14, nmMF15, nmMF16
                };

            this.m_chk_hysteresis = new System.Windows.Forms.CheckBox[]
                {
                        chkWH1, chkWH2, chkWH3, chkWH4, chkWH5, chkWH6, chkWH7, chkWH8, chkWH9, chkWH10, chkWH11, chkWH12, chkWH13, chkWH14, chkWH15, chkWH16
                    };
            this.m_nm_hysteresies = new NumericEditBox[]
                {
                        this.nmWH1, this.nmWH2, nmWH3, nmWH4, nmWH5, nmWH6, nmWH7, nmWH8, nmWH9, nmWH10, nmWH11, nmWH12, nmWH13, nmWH14, nmWH15, nmWH16
                    };

            this.m_chk_negate = new System.Windows.Forms.CheckBox[]
                {
                chkNegate1, chkNegate2, chkNegate3, chkNegate4, chkNegate5, chkNegate6, chkNegate7, chkNegate8, chkNegate9, chkNegate10, chkNegate11, chkNegate12, chkNegate13, chkNegate14, chkNegate15, chkNegate16
                };
        }

        /// <summary>
        /// Loads the embedded sensor XML from this assembly and runs the XPath on its root element.
        /// It returns null when the resource is not found, so callers must check for null. The
        /// document is fully loaded before the stream is disposed, so the returned node list stays
        /// usable.
        /// </summary>
        private System.Xml.XmlNodeList GetNodesByXPath(string xpath)
        {
            using (System.IO.Stream transformations = System.Reflection.Assembly.GetExecutingAssembly().
    GetManifestResourceStream("RALROVO.AlvoTix.HW.Interface.Editors.Caldelio.Resources.TemperatureSensors.xml"))
            {
                if (transformations != null)
                {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    doc.Load(transformations);
                    System.Xml.XmlNamespaceManager xmlns = new System.Xml.XmlNamespaceManager(doc.NameTable);
                    // Query strings passed to this method must use this prefix, and the URI must
                    // equal the namespace in the resource exactly, or the queries match nothing.
                    xmlns.AddNamespace("esgtempsensorsspec", "http://dev.jalmedor.net/xml/spec/sensors/thermometers");
                    return doc.DocumentElement.SelectNodes(xpath, xmlns);
                }
            }
            return null;
        }


        internal void FillTransformationCombos(DeviceType device_type)
        {
            // For any device type not listed here, the combos keep whatever items they already
            // have.
            if (device_type == DeviceType.MCIO2 || device_type == DeviceType.MCIO || device_type == DeviceType.M550 || device_type == DeviceType.M560 || device_type == DeviceType.MMIO || device_type == DeviceType.MXIO || device_type == DeviceType.MLIO)
            {
                // Only sensor elements that carry both an id and a name attribute are returned.
                System.Xml.XmlNodeList transformations = this.GetNodesByXPath("/esgtempsensorsspec:temperatureSensorsCharacteristics/esgtempsensorsspec:sensors/esgtempsensorsspec:sensor[@id and @name]");
                for (int i = 0; i < this.m_trans_combos.Length; ++i)
                {
                    // Clearing first means that repeated calls with another device type replace
                    // the list instead of adding to it.
                    this.m_trans_combos[i].Items.Clear();
                    if (transformations != null)
                    {
                        foreach (System.Xml.XmlElement node in transformations)
                        {
                            // For M550 one specific sensor id is left out of the list; every other
                            // device type in the list gets all returned sensors.
                            if (device_type != DeviceType.M550 || node.Attributes["id"].Value != "Staefa_T1")
                                this.m_trans_combos[i].Items.Add(new TransformationNodeWrapper(node, device_type));
                        }
                    }
                    // Selecting the first item raises SelectedIndexChanged, which recomputes this
                    // input's details-button flag. This step needs the combo to have at least one
                    // item.
                    this.m_trans_combos[i].SelectedIndex = 0;
                }
            }
        }


        /// <summary>
        /// Appends an item to a single combo; the uint type rules out negative indexes, and any
        /// index of 16 or more is ignored without error.
        /// </summary>
        internal void AddTransformationToCombo(uint combo, TransformationNodeWrapper transformation)
        {
            if (combo < 16)
                this.m_trans_combos[combo].Items.Add(transformation);
        }

        /// <summary>
        /// Passes the tab visual style straight through to the inner tab control.
        /// </summary>
        public Janus.Windows.UI.Tab.TabVisualStyle VisualStyle
        {
            set
            {
                tbExtraProperties.VisualStyle = value;
            }
            get
            {
                return tbExtraProperties.VisualStyle;
            }
        }


        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tbExtraProperties = new Janus.Windows.UI.Tab.UITab();
            this.pgWriteLimitations = new Janus.Windows.UI.Tab.UITabPage();
            this.nmWH15 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.nmMF15 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.chkMF15 = new System.Windows.Forms.CheckBox();
            this.chkWH15 = new System.Windows.Forms.CheckBox();
            this.nmWH14 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.nmMF14 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.chkMF14 = new System.Windows.Forms.CheckBox();
            this.chkWH14 = new System.Windows.Forms.CheckBox();
            this.nmWH13 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.nmMF13 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.chkMF13 = new System.Windows.Forms.CheckBox();
            this.chkWH13 = new System.Windows.Forms.CheckBox();
            this.nmWH12 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.nmMF12 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.chkMF12 = new System.Windows.Forms.CheckBox();
            this.chkWH12 = new System.Windows.Forms.CheckBox();
            this.nmWH11 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.nmMF11 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.chkMF11 = new System.Windows.Forms.CheckBox();
            this.chkWH11 = new System.Windows.Forms.CheckBox();
            this.nmWH10 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.nmMF10 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.chkMF10 = new System.Windows.Forms.CheckBox();
            this.chkWH10 = new System.Windows.Forms.CheckBox();
            this.nmWH9 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.nmMF9 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.chkMF9 = new System.Windows.Forms.CheckBox();
            this.chkWH9 = new System.Windows.Forms.CheckBox();
            this.nmWH16 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.chkMF16 = new System.Windows.Forms.CheckBox();
            this.chkWH16 = new System.Windows.Forms.CheckBox();
            this.nmMF16 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.nmWH7 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.nmMF7 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.chkMF7 = new System.Windows.Forms.CheckBox();
            this.chkWH7 = new System.Windows.Forms.CheckBox();
            this.nmWH6 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.nmMF6 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.chkMF6 = new System.Windows.Forms.CheckBox();
            this.chkWH6 = new System.Windows.Forms.CheckBox();
            this.nmWH5 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.nmMF5 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.chkMF5 = new System.Windows.Forms.CheckBox();
            this.chkWH5 = new System.Windows.Forms.CheckBox();
            this.nmWH4 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.nmMF4 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.chkMF4 = new System.Windows.Forms.CheckBox();
            this.chkWH4 = new System.Windows.Forms.CheckBox();
            this.nmWH3 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.nmMF3 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.chkMF3 = new System.Windows.Forms.CheckBox();
            this.chkWH3 = new System.Windows.Forms.CheckBox();
            this.nmWH2 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.nmMF2 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.chkMF2 = new System.Windows.Forms.CheckBox();
            this.chkWH2 = new System.Windows.Forms.CheckBox();
            this.lbWriteHysteresis = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.nmWH1 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.nmMF1 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.chkMF1 = new System.Windows.Forms.CheckBox();
            this.chkWH1 = new System.Windows.Forms.CheckBox();
            this.nmWH8 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.chkMF8 = new System.Windows.Forms.CheckBox();
            this.chkWH8 = new System.Windows.Forms.CheckBox();
            this.nmMF8 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.pgAnalogTransformations = new Janus.Windows.UI.Tab.UITabPage();
            this.btDetails16 = new System.Windows.Forms.Button();
            this.btDetails15 = new System.Windows.Forms.Button();
            this.btDetails14 = new System.Windows.Forms.Button();
            this.btDetails13 = new System.Windows.Forms.Button();
            this.btDetails12 = new System.Windows.Forms.Button();
            this.btDetails11 = new System.Windows.Forms.Button();
            this.btDetails10 = new System.Windows.Forms.Button();
            this.btDetails9 = new System.Windows.Forms.Button();
            this.cmbTrans16 = new System.Windows.Forms.ComboBox();
            this.cmbTrans15 = new System.Windows.Forms.ComboBox();
            this.cmbTrans14 = new System.Windows.Forms.ComboBox();
            this.cmbTrans13 = new System.Windows.Forms.ComboBox();
            this.cmbTrans12 = new System.Windows.Forms.ComboBox();
            this.cmbTrans11 = new System.Windows.Forms.ComboBox();
            this.cmbTrans10 = new System.Windows.Forms.ComboBox();
            this.cmbTrans9 = new System.Windows.Forms.ComboBox();
            this.btDetails8 = new System.Windows.Forms.Button();
            this.btDetails7 = new System.Windows.Forms.Button();
            this.btDetails6 = new System.Windows.Forms.Button();
            this.btDetails5 = new System.Windows.Forms.Button();
            this.btDetails4 = new System.Windows.Forms.Button();
            this.btDetails3 = new System.Windows.Forms.Button();
            this.btDetails2 = new System.Windows.Forms.Button();
            this.btDetails1 = new System.Windows.Forms.Button();
            this.cmbTrans8 = new System.Windows.Forms.ComboBox();
            this.cmbTrans7 = new System.Windows.Forms.ComboBox();
            this.cmbTrans6 = new System.Windows.Forms.ComboBox();
            this.cmbTrans5 = new System.Windows.Forms.ComboBox();
            this.cmbTrans4 = new System.Windows.Forms.ComboBox();
            this.cmbTrans3 = new System.Windows.Forms.ComboBox();
            this.cmbTrans2 = new System.Windows.Forms.ComboBox();
            this.cmbTrans1 = new System.Windows.Forms.ComboBox();
            this.pgDigitalTransformations = new Janus.Windows.UI.Tab.UITabPage();
            this.chkNegate16 = new System.Windows.Forms.CheckBox();
            this.chkNegate15 = new System.Windows.Forms.CheckBox();
            this.chkNegate14 = new System.Windows.Forms.CheckBox();
            this.chkNegate13 = new System.Windows.Forms.CheckBox();
            this.chkNegate12 = new System.Windows.Forms.CheckBox();
            this.chkNegate11 = new System.Windows.Forms.CheckBox();
            this.chkNegate10 = new System.Windows.Forms.CheckBox();
            this.chkNegate9 = new System.Windows.Forms.CheckBox();
            this.chkNegate8 = new System.Windows.Forms.CheckBox();
            this.chkNegate7 = new System.Windows.Forms.CheckBox();
            this.chkNegate6 = new System.Windows.Forms.CheckBox();
            this.chkNegate5 = new System.Windows.Forms.CheckBox();
            this.chkNegate4 = new System.Windows.Forms.CheckBox();
            this.chkNegate3 = new System.Windows.Forms.CheckBox();
            this.chkNegate2 = new System.Windows.Forms.CheckBox();
            this.chkNegate1 = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.tbExtraProperties)).BeginInit();
            this.tbExtraProperties.SuspendLayout();
            this.pgWriteLimitations.SuspendLayout();
            this.pgAnalogTransformations.SuspendLayout();
            this.pgDigitalTransformations.SuspendLayout();
            this.SuspendLayout();
            // 
            // tbExtraProperties
            // 
            this.tbExtraProperties.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.tbExtraProperties.Location = new System.Drawing.Point(0, 0);
            this.tbExtraProperties.Name = "tbExtraProperties";
            this.tbExtraProperties.Size = new System.Drawing.Size(248, 437);
            this.tbExtraProperties.TabIndex = 18;
            this.tbExtraProperties.TabPages.AddRange(new Janus.Windows.UI.Tab.UITabPage[] {
            this.pgWriteLimitations,
            this.pgAnalogTransformations,
            this.pgDigitalTransformations});
            this.tbExtraProperties.VisualStyle = Janus.Windows.UI.Tab.TabVisualStyle.Standard;
            // 
            // pgWriteLimitations
            // 
            this.pgWriteLimitations.Controls.Add(this.nmWH15);
            this.pgWriteLimitations.Controls.Add(this.nmMF15);
            this.pgWriteLimitations.Controls.Add(this.chkMF15);
            this.pgWriteLimitations.Controls.Add(this.chkWH15);
            this.pgWriteLimitations.Controls.Add(this.nmWH14);
            this.pgWriteLimitations.Controls.Add(this.nmMF14);
            this.pgWriteLimitations.Controls.Add(this.chkMF14);
            this.pgWriteLimitations.Controls.Add(this.chkWH14);
            this.pgWriteLimitations.Controls.Add(this.nmWH13);
            this.pgWriteLimitations.Controls.Add(this.nmMF13);
            this.pgWriteLimitations.Controls.Add(this.chkMF13);
            this.pgWriteLimitations.Controls.Add(this.chkWH13);
            this.pgWriteLimitations.Controls.Add(this.nmWH12);
            this.pgWriteLimitations.Controls.Add(this.nmMF12);
            this.pgWriteLimitations.Controls.Add(this.chkMF12);
            this.pgWriteLimitations.Controls.Add(this.chkWH12);
            this.pgWriteLimitations.Controls.Add(this.nmWH11);
            this.pgWriteLimitations.Controls.Add(this.nmMF11);
            this.pgWriteLimitations.Controls.Add(this.chkMF11);
            this.pgWriteLimitations.Controls.Add(this.chkWH11);
            this.pgWriteLimitations.Controls.Add(this.nmWH10);
            this.pgWriteLimitations.Controls.Add(this.nmMF10);
            this.pgWriteLimitations.Controls.Add(this.chkMF10);
            this.pgWriteLimitations.Controls.Add(this.chkWH10);
            this.pgWriteLimitations.Controls.Add(this.nmWH9);
            this.pgWriteLimitations.Controls.Add(this.nmMF9);
            this.pgWriteLimitations.Controls.Add(this.chkMF9);
            this.pgWriteLimitations.Controls.Add(this.chkWH9);
            this.pgWriteLimitations.Controls.Add(this.nmWH16);
            this.pgWriteLimitations.Controls.Add(this.chkMF16);
            this.pgWriteLimitations.Controls.Add(this.chkWH16);
            this.pgWriteLimitations.Controls.Add(this.nmMF16);
            this.pgWriteLimitations.Controls.Add(this.nmWH7);
            this.pgWriteLimitations.Controls.Add(this.nmMF7);
            this.pgWriteLimitations.Controls.Add(this.chkMF7);
            this.pgWriteLimitations.Controls.Add(this.chkWH7);
            this.pgWriteLimitations.Controls.Add(this.nmWH6);
            this.pgWriteLimitations.Controls.Add(this.nmMF6);
            this.pgWriteLimitations.Controls.Add(this.chkMF6);
            this.pgWriteLimitations.Controls.Add(this.chkWH6);
            this.pgWriteLimitations.Controls.Add(this.nmWH5);
            this.pgWriteLimitations.Controls.Add(this.nmMF5);
            this.pgWriteLimitations.Controls.Add(this.chkMF5);
            this.pgWriteLimitations.Controls.Add(this.chkWH5);
            this.pgWriteLimitations.Controls.Add(this.nmWH4);
            this.pgWriteLimitations.Controls.Add(this.nmMF4);
            this.pgWriteLimitations.Controls.Add(this.chkMF4);
            this.pgWriteLimitations.Controls.Add(this.chkWH4);
            this.pgWriteLimitations.Controls.Add(this.nmWH3);
            this.pgWriteLimitations.Controls.Add(this.nmMF3);
            this.pgWriteLimitations.Controls.Add(this.chkMF3);
            this.pgWriteLimitations.Controls.Add(this.chkWH3);
            this.pgWriteLimitations.Controls.Add(this.nmWH2);
            this.pgWriteLimitations.Controls.Add(this.nmMF2);
            this.pgWriteLimitations.Controls.Add(this.chkMF2);
            this.pgWriteLimitations.Controls.Add(this.chkWH2);
            this.pgWriteLimitations.Controls.Add(this.lbWriteHysteresis);
            this.pgWriteLimitations.Controls.Add(this.label2);
            this.pgWriteLimitations.Controls.Add(this.nmWH1);
            this.pgWriteLimitations.Controls.Add(this.nmMF1);
            this.pgWriteLimitations.Controls.Add(this.chkMF1);
            this.pgWriteLimitations.Controls.Add(this.chkWH1);
            this.pgWriteLimitations.Controls.Add(this.nmWH8);
            this.pgWriteLimitations.Controls.Add(this.chkMF8);
            this.pgWriteLimitations.Controls.Add(this.chkWH8);
            this.pgWriteLimitations.Controls.Add(this.nmMF8);
            this.pgWriteLimitations.Location = new System.Drawing.Point(1, 21);
            this.pgWriteLimitations.Name = "pgWriteLimitations";
            this.pgWriteLimitations.Size = new System.Drawing.Size(246, 415);
            this.pgWriteLimitations.TabStop = true;
            this.pgWriteLimitations.Text = "Write limitations";
            // 
            // nmWH15
            // 
            this.nmWH15.DecimalDigits = 32;
            this.nmWH15.Enabled = false;
            this.nmWH15.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmWH15.Location = new System.Drawing.Point(176, 368);
            this.nmWH15.Name = "nmWH15";
            this.nmWH15.Size = new System.Drawing.Size(61, 20);
            this.nmWH15.TabIndex = 59;
            this.nmWH15.Text = "-1";
            this.nmWH15.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmWH15.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmWH15.Visible = false;
            // 
            // nmMF15
            // 
            this.nmMF15.DecimalDigits = 32;
            this.nmMF15.Enabled = false;
            this.nmMF15.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmMF15.Location = new System.Drawing.Point(48, 368);
            this.nmMF15.Name = "nmMF15";
            this.nmMF15.Size = new System.Drawing.Size(72, 20);
            this.nmMF15.TabIndex = 57;
            this.nmMF15.Text = "0";
            this.nmMF15.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmMF15.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmMF15.Visible = false;
            // 
            // chkMF15
            // 
            this.chkMF15.BackColor = System.Drawing.Color.Transparent;
            this.chkMF15.Location = new System.Drawing.Point(16, 368);
            this.chkMF15.Name = "chkMF15";
            this.chkMF15.Size = new System.Drawing.Size(21, 16);
            this.chkMF15.TabIndex = 56;
            this.chkMF15.Tag = "14";
            this.chkMF15.UseVisualStyleBackColor = false;
            this.chkMF15.Visible = false;
            this.chkMF15.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
            // 
            // chkWH15
            // 
            this.chkWH15.BackColor = System.Drawing.Color.Transparent;
            this.chkWH15.Location = new System.Drawing.Point(152, 368);
            this.chkWH15.Name = "chkWH15";
            this.chkWH15.Size = new System.Drawing.Size(13, 16);
            this.chkWH15.TabIndex = 58;
            this.chkWH15.Tag = "14";
            this.chkWH15.UseVisualStyleBackColor = false;
            this.chkWH15.Visible = false;
            this.chkWH15.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
            // 
            // nmWH14
            // 
            this.nmWH14.DecimalDigits = 32;
            this.nmWH14.Enabled = false;
            this.nmWH14.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmWH14.Location = new System.Drawing.Point(176, 344);
            this.nmWH14.Name = "nmWH14";
            this.nmWH14.Size = new System.Drawing.Size(61, 20);
            this.nmWH14.TabIndex = 55;
            this.nmWH14.Text = "-1";
            this.nmWH14.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmWH14.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmWH14.Visible = false;
            // 
            // nmMF14
            // 
            this.nmMF14.DecimalDigits = 32;
            this.nmMF14.Enabled = false;
            this.nmMF14.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmMF14.Location = new System.Drawing.Point(48, 344);
            this.nmMF14.Name = "nmMF14";
            this.nmMF14.Size = new System.Drawing.Size(72, 20);
            this.nmMF14.TabIndex = 53;
            this.nmMF14.Text = "0";
            this.nmMF14.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmMF14.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmMF14.Visible = false;
            // 
            // chkMF14
            // 
            this.chkMF14.BackColor = System.Drawing.Color.Transparent;
            this.chkMF14.Location = new System.Drawing.Point(16, 344);
            this.chkMF14.Name = "chkMF14";
            this.chkMF14.Size = new System.Drawing.Size(21, 16);
            this.chkMF14.TabIndex = 52;
            this.chkMF14.Tag = "13";
            this.chkMF14.UseVisualStyleBackColor = false;
            this.chkMF14.Visible = false;
            this.chkMF14.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
            // 
            // chkWH14
            // 
            this.chkWH14.BackColor = System.Drawing.Color.Transparent;
            this.chkWH14.Location = new System.Drawing.Point(152, 344);
            this.chkWH14.Name = "chkWH14";
            this.chkWH14.Size = new System.Drawing.Size(13, 16);
            this.chkWH14.TabIndex = 54;
            this.chkWH14.Tag = "13";
            this.chkWH14.UseVisualStyleBackColor = false;
            this.chkWH14.Visible = false;
            this.chkWH14.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
            // 
            // nmWH13
            // 
            this.nmWH13.DecimalDigits = 32;
            this.nmWH13.Enabled = false;
            this.nmWH13.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmWH13.Location = new System.Drawing.Point(176, 320);
            this.nmWH13.Name = "nmWH13";
            this.nmWH13.Size = new System.Drawing.Size(61, 20);
            this.nmWH13.TabIndex = 51;
            this.nmWH13.Text = "-1";
            this.nmWH13.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmWH13.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmWH13.Visible = false;
            // 
            // nmMF13
            // 
            this.nmMF13.DecimalDigits = 32;
            this.nmMF13.Enabled = false;
            this.nmMF13.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmMF13.Location = new System.Drawing.Point(48, 320);
            this.nmMF13.Name = "nmMF13";
            this.nmMF13.Size = new System.Drawing.Size(72, 20);
            this.nmMF13.TabIndex = 49;
            this.nmMF13.Text = "0";
            this.nmMF13.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmMF13.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmMF13.Visible = false;
            // 
            // chkMF13
            // 
            this.chkMF13.BackColor = System.Drawing.Color.Transparent;
            this.chkMF13.Location = new System.Drawing.Point(16, 320);
            this.chkMF13.Name = "chkMF13";
            this.chkMF13.Size = new System.Drawing.Size(21, 16);
            this.chkMF13.TabIndex = 48;
            this.chkMF13.Tag = "12";
            this.chkMF13.UseVisualStyleBackColor = false;
            this.chkMF13.Visible = false;
            this.chkMF13.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
            // 
            // chkWH13
            // 
            this.chkWH13.BackColor = System.Drawing.Color.Transparent;
            this.chkWH13.Location = new System.Drawing.Point(152, 320);
            this.chkWH13.Name = "chkWH13";
            this.chkWH13.Size = new System.Drawing.Size(13, 16);
            this.chkWH13.TabIndex = 50;
            this.chkWH13.Tag = "12";
            this.chkWH13.UseVisualStyleBackColor = false;
            this.chkWH13.Visible = false;
            this.chkWH13.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
            // 
            // nmWH12
            // 
            this.nmWH12.DecimalDigits = 32;
            this.nmWH12.Enabled = false;
            this.nmWH12.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmWH12.Location = new System.Drawing.Point(176, 296);
            this.nmWH12.Name = "nmWH12";
            this.nmWH12.Size = new System.Drawing.Size(61, 20);
            this.nmWH12.TabIndex = 47;
            this.nmWH12.Text = "-1";
            this.nmWH12.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmWH12.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmWH12.Visible = false;
            // 
            // nmMF12
            // 
            this.nmMF12.DecimalDigits = 32;
            this.nmMF12.Enabled = false;
            this.nmMF12.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmMF12.Location = new System.Drawing.Point(48, 296);
            this.nmMF12.Name = "nmMF12";
            this.nmMF12.Size = new System.Drawing.Size(72, 20);
            this.nmMF12.TabIndex = 45;
            this.nmMF12.Text = "0";
            this.nmMF12.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmMF12.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmMF12.Visible = false;
            // 
            // chkMF12
            // 
            this.chkMF12.BackColor = System.Drawing.Color.Transparent;
            this.chkMF12.Location = new System.Drawing.Point(16, 296);
            this.chkMF12.Name = "chkMF12";
            this.chkMF12.Size = new System.Drawing.Size(21, 16);
            this.chkMF12.TabIndex = 44;
            this.chkMF12.Tag = "11";
            this.chkMF12.UseVisualStyleBackColor = false;
            this.chkMF12.Visible = false;
            this.chkMF12.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
            // 
            // chkWH12
            // 
            this.chkWH12.BackColor = System.Drawing.Color.Transparent;
            this.chkWH12.Location = new System.Drawing.Point(152, 296);
            this.chkWH12.Name = "chkWH12";
            this.chkWH12.Size = new System.Drawing.Size(13, 16);
            this.chkWH12.TabIndex = 46;
            this.chkWH12.Tag = "11";
            this.chkWH12.UseVisualStyleBackColor = false;
            this.chkWH12.Visible = false;
            this.chkWH12.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
            // 
            // nmWH11
            // 
            this.nmWH11.DecimalDigits = 32;
            this.nmWH11.Enabled = false;
            this.nmWH11.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmWH11.Location = new System.Drawing.Point(176, 272);
            this.nmWH11.Name = "nmWH11";
            this.nmWH11.Size = new System.Drawing.Size(61, 20);
            this.nmWH11.TabIndex = 43;
            this.nmWH11.Text = "-1";
            this.nmWH11.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmWH11.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmWH11.Visible = false;
            // 
            // nmMF11
            // 
            this.nmMF11.DecimalDigits = 32;
            this.nmMF11.Enabled = false;
            this.nmMF11.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmMF11.Location = new System.Drawing.Point(48, 272);
            this.nmMF11.Name = "nmMF11";
            this.nmMF11.Size = new System.Drawing.Size(72, 20);
            this.nmMF11.TabIndex = 41;
            this.nmMF11.Text = "0";
            this.nmMF11.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmMF11.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmMF11.Visible = false;
            // 
            // chkMF11
            // 
            this.chkMF11.BackColor = System.Drawing.Color.Transparent;
            this.chkMF11.Location = new System.Drawing.Point(16, 272);
            this.chkMF11.Name = "chkMF11";
            this.chkMF11.Size = new System.Drawing.Size(21, 16);
            this.chkMF11.TabIndex = 40;
            this.chkMF11.Tag = "10";
            this.chkMF11.UseVisualStyleBackColor = false;
            this.chkMF11.Visible = false;
            this.chkMF11.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
            // 
            // chkWH11
            // 
            this.chkWH11.BackColor = System.Drawing.Color.Transparent;
            this.chkWH11.Location = new System.Drawing.Point(152, 272);
            this.chkWH11.Name = "chkWH11";
            this.chkWH11.Size = new System.Drawing.Size(13, 16);
            this.chkWH11.TabIndex = 42;
            this.chkWH11.Tag = "10";
            this.chkWH11.UseVisualStyleBackColor = false;
            this.chkWH11.Visible = false;
            this.chkWH11.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
            // 
            // nmWH10
            // 
            this.nmWH10.DecimalDigits = 32;
            this.nmWH10.Enabled = false;
            this.nmWH10.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmWH10.Location = new System.Drawing.Point(176, 248);
            this.nmWH10.Name = "nmWH10";
            this.nmWH10.Size = new System.Drawing.Size(61, 20);
            this.nmWH10.TabIndex = 39;
            this.nmWH10.Text = "-1";
            this.nmWH10.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmWH10.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmWH10.Visible = false;
            // 
            // nmMF10
            // 
            this.nmMF10.DecimalDigits = 32;
            this.nmMF10.Enabled = false;
            this.nmMF10.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmMF10.Location = new System.Drawing.Point(48, 248);
            this.nmMF10.Name = "nmMF10";
            this.nmMF10.Size = new System.Drawing.Size(72, 20);
            this.nmMF10.TabIndex = 37;
            this.nmMF10.Text = "0";
            this.nmMF10.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmMF10.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmMF10.Visible = false;
            // 
            // chkMF10
            // 
            this.chkMF10.BackColor = System.Drawing.Color.Transparent;
            this.chkMF10.Location = new System.Drawing.Point(16, 248);
            this.chkMF10.Name = "chkMF10";
            this.chkMF10.Size = new System.Drawing.Size(21, 16);
            this.chkMF10.TabIndex = 36;
            this.chkMF10.Tag = "9";
            this.chkMF10.UseVisualStyleBackColor = false;
            this.chkMF10.Visible = false;
            this.chkMF10.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
            // 
            // chkWH10
            // 
            this.chkWH10.BackColor = System.Drawing.Color.Transparent;
            this.chkWH10.Location = new System.Drawing.Point(152, 248);
            this.chkWH10.Name = "chkWH10";
            this.chkWH10.Size = new System.Drawing.Size(13, 16);
            this.chkWH10.TabIndex = 38;
            this.chkWH10.Tag = "9";
            this.chkWH10.UseVisualStyleBackColor = false;
            this.chkWH10.Visible = false;
            this.chkWH10.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
            // 
            // nmWH9
            // 
            this.nmWH9.DecimalDigits = 32;
            this.nmWH9.Enabled = false;
            this.nmWH9.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmWH9.Location = new System.Drawing.Point(176, 224);
            this.nmWH9.Name = "nmWH9";
            this.nmWH9.Size = new System.Drawing.Size(61, 20);
            this.nmWH9.TabIndex = 35;
            this.nmWH9.Text = "-1";
            this.nmWH9.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmWH9.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmWH9.Visible = false;
            // 
            // nmMF9
            // 
            this.nmMF9.DecimalDigits = 32;
            this.nmMF9.Enabled = false;
            this.nmMF9.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmMF9.Location = new System.Drawing.Point(48, 224);
            this.nmMF9.Name = "nmMF9";
            this.nmMF9.Size = new System.Drawing.Size(72, 20);
            this.nmMF9.TabIndex = 33;
            this.nmMF9.Text = "0";
            this.nmMF9.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmMF9.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmMF9.Visible = false;
            // 
            // chkMF9
            // 
            this.chkMF9.BackColor = System.Drawing.Color.Transparent;
            this.chkMF9.Location = new System.Drawing.Point(16, 226);
            this.chkMF9.Name = "chkMF9";
            this.chkMF9.Size = new System.Drawing.Size(21, 16);
            this.chkMF9.TabIndex = 32;
            this.chkMF9.Tag = "8";
            this.chkMF9.UseVisualStyleBackColor = false;
            this.chkMF9.Visible = false;
            this.chkMF9.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
            // 
            // chkWH9
            // 
            this.chkWH9.BackColor = System.Drawing.Color.Transparent;
            this.chkWH9.Location = new System.Drawing.Point(152, 226);
            this.chkWH9.Name = "chkWH9";
            this.chkWH9.Size = new System.Drawing.Size(13, 16);
            this.chkWH9.TabIndex = 34;
            this.chkWH9.Tag = "8";
            this.chkWH9.UseVisualStyleBackColor = false;
            this.chkWH9.Visible = false;
            this.chkWH9.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
            // 
            // nmWH16
            // 
            this.nmWH16.DecimalDigits = 32;
            this.nmWH16.Enabled = false;
            this.nmWH16.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmWH16.Location = new System.Drawing.Point(176, 392);
            this.nmWH16.Name = "nmWH16";
            this.nmWH16.Size = new System.Drawing.Size(61, 20);
            this.nmWH16.TabIndex = 63;
            this.nmWH16.Text = "-1";
            this.nmWH16.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmWH16.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmWH16.Visible = false;
            // 
            // chkMF16
            // 
            this.chkMF16.BackColor = System.Drawing.Color.Transparent;
            this.chkMF16.Location = new System.Drawing.Point(16, 392);
            this.chkMF16.Name = "chkMF16";
            this.chkMF16.Size = new System.Drawing.Size(21, 16);
            this.chkMF16.TabIndex = 60;
            this.chkMF16.Tag = "15";
            this.chkMF16.UseVisualStyleBackColor = false;
            this.chkMF16.Visible = false;
            this.chkMF16.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
            // 
            // chkWH16
            // 
            this.chkWH16.BackColor = System.Drawing.Color.Transparent;
            this.chkWH16.Location = new System.Drawing.Point(152, 392);
            this.chkWH16.Name = "chkWH16";
            this.chkWH16.Size = new System.Drawing.Size(13, 16);
            this.chkWH16.TabIndex = 62;
            this.chkWH16.Tag = "15";
            this.chkWH16.UseVisualStyleBackColor = false;
            this.chkWH16.Visible = false;
            this.chkWH16.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
            // 
            // nmMF16
            // 
            this.nmMF16.DecimalDigits = 32;
            this.nmMF16.Enabled = false;
            this.nmMF16.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmMF16.Location = new System.Drawing.Point(48, 392);
            this.nmMF16.Name = "nmMF16";
            this.nmMF16.Size = new System.Drawing.Size(72, 20);
            this.nmMF16.TabIndex = 61;
            this.nmMF16.Text = "0";
            this.nmMF16.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmMF16.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmMF16.Visible = false;
            // 
            // nmWH7
            // 
            this.nmWH7.DecimalDigits = 32;
            this.nmWH7.Enabled = false;
            this.nmWH7.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmWH7.Location = new System.Drawing.Point(176, 176);
            this.nmWH7.Name = "nmWH7";
            this.nmWH7.Size = new System.Drawing.Size(61, 20);
            this.nmWH7.TabIndex = 27;
            this.nmWH7.Text = "-1";
            this.nmWH7.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmWH7.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmWH7.Visible = false;
            // 
            // nmMF7
            // 
            this.nmMF7.DecimalDigits = 32;
            this.nmMF7.Enabled = false;
            this.nmMF7.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmMF7.Location = new System.Drawing.Point(48, 176);
            this.nmMF7.Name = "nmMF7";
            this.nmMF7.Size = new System.Drawing.Size(72, 20);
            this.nmMF7.TabIndex = 25;
            this.nmMF7.Text = "0";
            this.nmMF7.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmMF7.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmMF7.Visible = false;
            // 
            // chkMF7
            // 
            this.chkMF7.BackColor = System.Drawing.Color.Transparent;
            this.chkMF7.Location = new System.Drawing.Point(16, 176);
            this.chkMF7.Name = "chkMF7";
            this.chkMF7.Size = new System.Drawing.Size(21, 16);
            this.chkMF7.TabIndex = 24;
            this.chkMF7.Tag = "6";
            this.chkMF7.UseVisualStyleBackColor = false;
            this.chkMF7.Visible = false;
            this.chkMF7.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
            // 
            // chkWH7
            // 
            this.chkWH7.BackColor = System.Drawing.Color.Transparent;
            this.chkWH7.Location = new System.Drawing.Point(152, 176);
            this.chkWH7.Name = "chkWH7";
            this.chkWH7.Size = new System.Drawing.Size(13, 16);
            this.chkWH7.TabIndex = 26;
            this.chkWH7.Tag = "6";
            this.chkWH7.UseVisualStyleBackColor = false;
            this.chkWH7.Visible = false;
            this.chkWH7.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
            // 
            // nmWH6
            // 
            this.nmWH6.DecimalDigits = 32;
            this.nmWH6.Enabled = false;
            this.nmWH6.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmWH6.Location = new System.Drawing.Point(176, 152);
            this.nmWH6.Name = "nmWH6";
            this.nmWH6.Size = new System.Drawing.Size(61, 20);
            this.nmWH6.TabIndex = 23;
            this.nmWH6.Text = "-1";
            this.nmWH6.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmWH6.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmWH6.Visible = false;
            // 
            // nmMF6
            // 
            this.nmMF6.DecimalDigits = 32;
            this.nmMF6.Enabled = false;
            this.nmMF6.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmMF6.Location = new System.Drawing.Point(48, 152);
            this.nmMF6.Name = "nmMF6";
            this.nmMF6.Size = new System.Drawing.Size(72, 20);
            this.nmMF6.TabIndex = 21;
            this.nmMF6.Text = "0";
            this.nmMF6.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmMF6.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmMF6.Visible = false;
            // 
            // chkMF6
            // 
            this.chkMF6.BackColor = System.Drawing.Color.Transparent;
            this.chkMF6.Location = new System.Drawing.Point(16, 152);
            this.chkMF6.Name = "chkMF6";
            this.chkMF6.Size = new System.Drawing.Size(21, 16);
            this.chkMF6.TabIndex = 20;
            this.chkMF6.Tag = "5";
            this.chkMF6.UseVisualStyleBackColor = false;
            this.chkMF6.Visible = false;
            this.chkMF6.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
            // 
            // chkWH6
            // 
            this.chkWH6.BackColor = System.Drawing.Color.Transparent;
            this.chkWH6.Location = new System.Drawing.Point(152, 152);
            this.chkWH6.Name = "chkWH6";
            this.chkWH6.Size = new System.Drawing.Size(13, 16);
            this.chkWH6.TabIndex = 22;
            this.chkWH6.Tag = "5";
            this.chkWH6.UseVisualStyleBackColor = false;
            this.chkWH6.Visible = false;
            this.chkWH6.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
            // 
            // nmWH5
            // 
            this.nmWH5.DecimalDigits = 32;
            this.nmWH5.Enabled = false;
            this.nmWH5.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmWH5.Location = new System.Drawing.Point(176, 128);
            this.nmWH5.Name = "nmWH5";
            this.nmWH5.Size = new System.Drawing.Size(61, 20);
            this.nmWH5.TabIndex = 19;
            this.nmWH5.Text = "-1";
            this.nmWH5.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmWH5.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmWH5.Visible = false;
            // 
            // nmMF5
            // 
            this.nmMF5.DecimalDigits = 32;
            this.nmMF5.Enabled = false;
            this.nmMF5.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmMF5.Location = new System.Drawing.Point(48, 128);
            this.nmMF5.Name = "nmMF5";
            this.nmMF5.Size = new System.Drawing.Size(72, 20);
            this.nmMF5.TabIndex = 17;
            this.nmMF5.Text = "0";
            this.nmMF5.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmMF5.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmMF5.Visible = false;
            // 
            // chkMF5
            // 
            this.chkMF5.BackColor = System.Drawing.Color.Transparent;
            this.chkMF5.Location = new System.Drawing.Point(16, 128);
            this.chkMF5.Name = "chkMF5";
            this.chkMF5.Size = new System.Drawing.Size(21, 16);
            this.chkMF5.TabIndex = 16;
            this.chkMF5.Tag = "4";
            this.chkMF5.UseVisualStyleBackColor = false;
            this.chkMF5.Visible = false;
            this.chkMF5.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
            // 
            // chkWH5
            // 
            this.chkWH5.BackColor = System.Drawing.Color.Transparent;
            this.chkWH5.Location = new System.Drawing.Point(152, 128);
            this.chkWH5.Name = "chkWH5";
            this.chkWH5.Size = new System.Drawing.Size(13, 16);
            this.chkWH5.TabIndex = 18;
            this.chkWH5.Tag = "4";
            this.chkWH5.UseVisualStyleBackColor = false;
            this.chkWH5.Visible = false;
            this.chkWH5.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
            // 
            // nmWH4
            // 
            this.nmWH4.DecimalDigits = 32;
            this.nmWH4.Enabled = false;
            this.nmWH4.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmWH4.Location = new System.Drawing.Point(176, 104);
            this.nmWH4.Name = "nmWH4";
            this.nmWH4.Size = new System.Drawing.Size(61, 20);
            this.nmWH4.TabIndex = 15;
            this.nmWH4.Text = "-1";
            this.nmWH4.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmWH4.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmWH4.Visible = false;
            // 
            // nmMF4
            // 
            this.nmMF4.DecimalDigits = 32;
            this.nmMF4.Enabled = false;
            this.nmMF4.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmMF4.Location = new System.Drawing.Point(48, 104);
            this.nmMF4.Name = "nmMF4";
            this.nmMF4.Size = new System.Drawing.Size(72, 20);
            this.nmMF4.TabIndex = 13;
            this.nmMF4.Text = "0";
            this.nmMF4.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmMF4.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmMF4.Visible = false;
            // 
            // chkMF4
            // 
            this.chkMF4.BackColor = System.Drawing.Color.Transparent;
            this.chkMF4.Location = new System.Drawing.Point(16, 104);
            this.chkMF4.Name = "chkMF4";
            this.chkMF4.Size = new System.Drawing.Size(21, 16);
            this.chkMF4.TabIndex = 12;
            this.chkMF4.Tag = "3";
            this.chkMF4.UseVisualStyleBackColor = false;
            this.chkMF4.Visible = false;
            this.chkMF4.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
            // 
            // chkWH4
            // 
            this.chkWH4.BackColor = System.Drawing.Color.Transparent;
            this.chkWH4.Location = new System.Drawing.Point(152, 104);
            this.chkWH4.Name = "chkWH4";
            this.chkWH4.Size = new System.Drawing.Size(13, 16);
            this.chkWH4.TabIndex = 14;
            this.chkWH4.Tag = "3";
            this.chkWH4.UseVisualStyleBackColor = false;
            this.chkWH4.Visible = false;
            this.chkWH4.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
            // 
            // nmWH3
            // 
            this.nmWH3.DecimalDigits = 32;
            this.nmWH3.Enabled = false;
            this.nmWH3.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmWH3.Location = new System.Drawing.Point(176, 80);
            this.nmWH3.Name = "nmWH3";
            this.nmWH3.Size = new System.Drawing.Size(61, 20);
            this.nmWH3.TabIndex = 11;
            this.nmWH3.Text = "-1";
            this.nmWH3.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmWH3.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmWH3.Visible = false;
            // 
            // nmMF3
            // 
            this.nmMF3.DecimalDigits = 32;
            this.nmMF3.Enabled = false;
            this.nmMF3.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmMF3.Location = new System.Drawing.Point(48, 80);
            this.nmMF3.Name = "nmMF3";
            this.nmMF3.Size = new System.Drawing.Size(72, 20);
            this.nmMF3.TabIndex = 9;
            this.nmMF3.Text = "0";
            this.nmMF3.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmMF3.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmMF3.Visible = false;
            // 
            // chkMF3
            // 
            this.chkMF3.BackColor = System.Drawing.Color.Transparent;
            this.chkMF3.Location = new System.Drawing.Point(16, 80);
            this.chkMF3.Name = "chkMF3";
            this.chkMF3.Size = new System.Drawing.Size(21, 16);
            this.chkMF3.TabIndex = 8;
            this.chkMF3.Tag = "2";
            this.chkMF3.UseVisualStyleBackColor = false;
            this.chkMF3.Visible = false;
            this.chkMF3.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
            // 
            // chkWH3
            // 
            this.chkWH3.BackColor = System.Drawing.Color.Transparent;
            this.chkWH3.Location = new System.Drawing.Point(152, 80);
            this.chkWH3.Name = "chkWH3";
            this.chkWH3.Size = new System.Drawing.Size(13, 16);
            this.chkWH3.TabIndex = 10;
            this.chkWH3.Tag = "2";
            this.chkWH3.UseVisualStyleBackColor = false;
            this.chkWH3.Visible = false;
            this.chkWH3.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
            // 
            // nmWH2
            // 
            this.nmWH2.DecimalDigits = 32;
            this.nmWH2.Enabled = false;
            this.nmWH2.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmWH2.Location = new System.Drawing.Point(176, 56);
            this.nmWH2.Name = "nmWH2";
            this.nmWH2.Size = new System.Drawing.Size(61, 20);
            this.nmWH2.TabIndex = 7;
            this.nmWH2.Text = "-1";
            this.nmWH2.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmWH2.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmWH2.Visible = false;
            // 
            // nmMF2
            // 
            this.nmMF2.DecimalDigits = 32;
            this.nmMF2.Enabled = false;
            this.nmMF2.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmMF2.Location = new System.Drawing.Point(48, 56);
            this.nmMF2.Name = "nmMF2";
            this.nmMF2.Size = new System.Drawing.Size(72, 20);
            this.nmMF2.TabIndex = 5;
            this.nmMF2.Text = "0";
            this.nmMF2.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmMF2.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmMF2.Visible = false;
            // 
            // chkMF2
            // 
            this.chkMF2.BackColor = System.Drawing.Color.Transparent;
            this.chkMF2.Location = new System.Drawing.Point(16, 56);
            this.chkMF2.Name = "chkMF2";
            this.chkMF2.Size = new System.Drawing.Size(21, 16);
            this.chkMF2.TabIndex = 4;
            this.chkMF2.Tag = "1";
            this.chkMF2.UseVisualStyleBackColor = false;
            this.chkMF2.Visible = false;
            this.chkMF2.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
            // 
            // chkWH2
            // 
            this.chkWH2.BackColor = System.Drawing.Color.Transparent;
            this.chkWH2.Location = new System.Drawing.Point(152, 56);
            this.chkWH2.Name = "chkWH2";
            this.chkWH2.Size = new System.Drawing.Size(13, 16);
            this.chkWH2.TabIndex = 6;
            this.chkWH2.Tag = "1";
            this.chkWH2.UseVisualStyleBackColor = false;
            this.chkWH2.Visible = false;
            this.chkWH2.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
            // 
            // lbWriteHysteresis
            // 
            this.lbWriteHysteresis.AutoSize = true;
            this.lbWriteHysteresis.BackColor = System.Drawing.Color.Transparent;
            this.lbWriteHysteresis.Location = new System.Drawing.Point(142, 8);
            this.lbWriteHysteresis.Name = "lbWriteHysteresis";
            this.lbWriteHysteresis.Size = new System.Drawing.Size(81, 13);
            this.lbWriteHysteresis.TabIndex = 18;
            this.lbWriteHysteresis.Text = "Write hysteresis";
            this.lbWriteHysteresis.Visible = false;
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Location = new System.Drawing.Point(8, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(128, 16);
            this.label2.TabIndex = 17;
            this.label2.Text = "Max. write frequency (s)";
            // 
            // nmWH1
            // 
            this.nmWH1.DecimalDigits = 32;
            this.nmWH1.Enabled = false;
            this.nmWH1.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmWH1.Location = new System.Drawing.Point(176, 32);
            this.nmWH1.Name = "nmWH1";
            this.nmWH1.Size = new System.Drawing.Size(61, 20);
            this.nmWH1.TabIndex = 3;
            this.nmWH1.Text = "-1";
            this.nmWH1.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmWH1.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmWH1.Visible = false;
            // 
            // nmMF1
            // 
            this.nmMF1.DecimalDigits = 32;
            this.nmMF1.Enabled = false;
            this.nmMF1.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmMF1.Location = new System.Drawing.Point(48, 32);
            this.nmMF1.Name = "nmMF1";
            this.nmMF1.Size = new System.Drawing.Size(72, 20);
            this.nmMF1.TabIndex = 1;
            this.nmMF1.Text = "0";
            this.nmMF1.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmMF1.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmMF1.Visible = false;
            // 
            // chkMF1
            // 
            this.chkMF1.BackColor = System.Drawing.Color.Transparent;
            this.chkMF1.Location = new System.Drawing.Point(16, 32);
            this.chkMF1.Name = "chkMF1";
            this.chkMF1.Size = new System.Drawing.Size(21, 16);
            this.chkMF1.TabIndex = 0;
            this.chkMF1.Tag = "0";
            this.chkMF1.UseVisualStyleBackColor = false;
            this.chkMF1.Visible = false;
            this.chkMF1.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
            // 
            // chkWH1
            // 
            this.chkWH1.BackColor = System.Drawing.Color.Transparent;
            this.chkWH1.Location = new System.Drawing.Point(152, 32);
            this.chkWH1.Name = "chkWH1";
            this.chkWH1.Size = new System.Drawing.Size(13, 16);
            this.chkWH1.TabIndex = 2;
            this.chkWH1.Tag = "0";
            this.chkWH1.UseVisualStyleBackColor = false;
            this.chkWH1.Visible = false;
            this.chkWH1.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
            // 
            // nmWH8
            // 
            this.nmWH8.DecimalDigits = 32;
            this.nmWH8.Enabled = false;
            this.nmWH8.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmWH8.Location = new System.Drawing.Point(176, 200);
            this.nmWH8.Name = "nmWH8";
            this.nmWH8.Size = new System.Drawing.Size(61, 20);
            this.nmWH8.TabIndex = 31;
            this.nmWH8.Text = "-1";
            this.nmWH8.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmWH8.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmWH8.Visible = false;
            // 
            // chkMF8
            // 
            this.chkMF8.BackColor = System.Drawing.Color.Transparent;
            this.chkMF8.Location = new System.Drawing.Point(16, 200);
            this.chkMF8.Name = "chkMF8";
            this.chkMF8.Size = new System.Drawing.Size(21, 16);
            this.chkMF8.TabIndex = 28;
            this.chkMF8.Tag = "7";
            this.chkMF8.UseVisualStyleBackColor = false;
            this.chkMF8.Visible = false;
            this.chkMF8.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
            // 
            // chkWH8
            // 
            this.chkWH8.BackColor = System.Drawing.Color.Transparent;
            this.chkWH8.Location = new System.Drawing.Point(152, 200);
            this.chkWH8.Name = "chkWH8";
            this.chkWH8.Size = new System.Drawing.Size(13, 16);
            this.chkWH8.TabIndex = 30;
            this.chkWH8.Tag = "7";
            this.chkWH8.UseVisualStyleBackColor = false;
            this.chkWH8.Visible = false;
            this.chkWH8.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
            // 
            // nmMF8
            // 
            this.nmMF8.DecimalDigits = 32;
            this.nmMF8.Enabled = false;
            this.nmMF8.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.None;
            this.nmMF8.Location = new System.Drawing.Point(48, 200);
            this.nmMF8.Name = "nmMF8";
            this.nmMF8.Size = new System.Drawing.Size(72, 20);
            this.nmMF8.TabIndex = 29;
            this.nmMF8.Text = "0";
            this.nmMF8.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmMF8.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
            this.nmMF8.Visible = false;
            // 
            // pgAnalogTransformations
            // 
            this.pgAnalogTransformations.Controls.Add(this.btDetails16);
            this.pgAnalogTransformations.Controls.Add(this.btDetails15);
            this.pgAnalogTransformations.Controls.Add(this.btDetails14);
            this.pgAnalogTransformations.Controls.Add(this.btDetails13);
            this.pgAnalogTransformations.Controls.Add(this.btDetails12);
            this.pgAnalogTransformations.Controls.Add(this.btDetails11);
            this.pgAnalogTransformations.Controls.Add(this.btDetails10);
            this.pgAnalogTransformations.Controls.Add(this.btDetails9);
            this.pgAnalogTransformations.Controls.Add(this.cmbTrans16);
            this.pgAnalogTransformations.Controls.Add(this.cmbTrans15);
            this.pgAnalogTransformations.Controls.Add(this.cmbTrans14);
            this.pgAnalogTransformations.Controls.Add(this.cmbTrans13);
            this.pgAnalogTransformations.Controls.Add(this.cmbTrans12);
            this.pgAnalogTransformations.Controls.Add(this.cmbTrans11);
            this.pgAnalogTransformations.Controls.Add(this.cmbTrans10);
            this.pgAnalogTransformations.Controls.Add(this.cmbTrans9);
            this.pgAnalogTransformations.Controls.Add(this.btDetails8);
            this.pgAnalogTransformations.Controls.Add(this.btDetails7);
            this.pgAnalogTransformations.Controls.Add(this.btDetails6);
            this.pgAnalogTransformations.Controls.Add(this.btDetails5);
            this.pgAnalogTransformations.Controls.Add(this.btDetails4);
            this.pgAnalogTransformations.Controls.Add(this.btDetails3);
            this.pgAnalogTransformations.Controls.Add(this.btDetails2);
            this.pgAnalogTransformations.Controls.Add(this.btDetails1);
            this.pgAnalogTransformations.Controls.Add(this.cmbTrans8);
            this.pgAnalogTransformations.Controls.Add(this.cmbTrans7);
            this.pgAnalogTransformations.Controls.Add(this.cmbTrans6);
            this.pgAnalogTransformations.Controls.Add(this.cmbTrans5);
            this.pgAnalogTransformations.Controls.Add(this.cmbTrans4);
            this.pgAnalogTransformations.Controls.Add(this.cmbTrans3);
            this.pgAnalogTransformations.Controls.Add(this.cmbTrans2);
            this.pgAnalogTransformations.Controls.Add(this.cmbTrans1);
            this.pgAnalogTransformations.Location = new System.Drawing.Point(1, 21);
            this.pgAnalogTransformations.Name = "pgAnalogTransformations";
            this.pgAnalogTransformations.Size = new System.Drawing.Size(246, 415);
            this.pgAnalogTransformations.TabStop = true;
            this.pgAnalogTransformations.Text = "Transformations";
            this.pgAnalogTransformations.Visible = false;
            // 
            // btDetails16
            // 
            this.btDetails16.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDetails16.Location = new System.Drawing.Point(211, 391);
            this.btDetails16.Name = "btDetails16";
            this.btDetails16.Size = new System.Drawing.Size(32, 23);
            this.btDetails16.TabIndex = 31;
            this.btDetails16.Tag = "15";
            this.btDetails16.Text = "...";
            this.btDetails16.UseVisualStyleBackColor = true;
            this.btDetails16.Visible = false;
            this.btDetails16.Click += new System.EventHandler(this.btDetails1_Click);
            // 
            // btDetails15
            // 
            this.btDetails15.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDetails15.Location = new System.Drawing.Point(211, 367);
            this.btDetails15.Name = "btDetails15";
            this.btDetails15.Size = new System.Drawing.Size(32, 23);
            this.btDetails15.TabIndex = 29;
            this.btDetails15.Tag = "14";
            this.btDetails15.Text = "...";
            this.btDetails15.UseVisualStyleBackColor = true;
            this.btDetails15.Visible = false;
            this.btDetails15.Click += new System.EventHandler(this.btDetails1_Click);
            // 
            // btDetails14
            // 
            this.btDetails14.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDetails14.Location = new System.Drawing.Point(211, 343);
            this.btDetails14.Name = "btDetails14";
            this.btDetails14.Size = new System.Drawing.Size(32, 23);
            this.btDetails14.TabIndex = 27;
            this.btDetails14.Tag = "13";
            this.btDetails14.Text = "...";
            this.btDetails14.UseVisualStyleBackColor = true;
            this.btDetails14.Visible = false;
            this.btDetails14.Click += new System.EventHandler(this.btDetails1_Click);
            // 
            // btDetails13
            // 
            this.btDetails13.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDetails13.Location = new System.Drawing.Point(211, 319);
            this.btDetails13.Name = "btDetails13";
            this.btDetails13.Size = new System.Drawing.Size(32, 23);
            this.btDetails13.TabIndex = 25;
            this.btDetails13.Tag = "12";
            this.btDetails13.Text = "...";
            this.btDetails13.UseVisualStyleBackColor = true;
            this.btDetails13.Visible = false;
            this.btDetails13.Click += new System.EventHandler(this.btDetails1_Click);
            // 
            // btDetails12
            // 
            this.btDetails12.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDetails12.Location = new System.Drawing.Point(211, 295);
            this.btDetails12.Name = "btDetails12";
            this.btDetails12.Size = new System.Drawing.Size(32, 23);
            this.btDetails12.TabIndex = 23;
            this.btDetails12.Tag = "11";
            this.btDetails12.Text = "...";
            this.btDetails12.UseVisualStyleBackColor = true;
            this.btDetails12.Visible = false;
            this.btDetails12.Click += new System.EventHandler(this.btDetails1_Click);
            // 
            // btDetails11
            // 
            this.btDetails11.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDetails11.Location = new System.Drawing.Point(211, 271);
            this.btDetails11.Name = "btDetails11";
            this.btDetails11.Size = new System.Drawing.Size(32, 23);
            this.btDetails11.TabIndex = 21;
            this.btDetails11.Tag = "10";
            this.btDetails11.Text = "...";
            this.btDetails11.UseVisualStyleBackColor = true;
            this.btDetails11.Visible = false;
            this.btDetails11.Click += new System.EventHandler(this.btDetails1_Click);
            // 
            // btDetails10
            // 
            this.btDetails10.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDetails10.Location = new System.Drawing.Point(211, 247);
            this.btDetails10.Name = "btDetails10";
            this.btDetails10.Size = new System.Drawing.Size(32, 23);
            this.btDetails10.TabIndex = 19;
            this.btDetails10.Tag = "9";
            this.btDetails10.Text = "...";
            this.btDetails10.UseVisualStyleBackColor = true;
            this.btDetails10.Visible = false;
            this.btDetails10.Click += new System.EventHandler(this.btDetails1_Click);
            // 
            // btDetails9
            // 
            this.btDetails9.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDetails9.Location = new System.Drawing.Point(211, 223);
            this.btDetails9.Name = "btDetails9";
            this.btDetails9.Size = new System.Drawing.Size(32, 23);
            this.btDetails9.TabIndex = 17;
            this.btDetails9.Tag = "8";
            this.btDetails9.Text = "...";
            this.btDetails9.UseVisualStyleBackColor = true;
            this.btDetails9.Visible = false;
            this.btDetails9.Click += new System.EventHandler(this.btDetails1_Click);
            // 
            // cmbTrans16
            // 
            this.cmbTrans16.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTrans16.FormattingEnabled = true;
            this.cmbTrans16.Location = new System.Drawing.Point(2, 392);
            this.cmbTrans16.MaxDropDownItems = 16;
            this.cmbTrans16.Name = "cmbTrans16";
            this.cmbTrans16.Size = new System.Drawing.Size(204, 21);
            this.cmbTrans16.TabIndex = 30;
            this.cmbTrans16.Tag = "15";
            this.cmbTrans16.Visible = false;
            this.cmbTrans16.SelectedIndexChanged += new System.EventHandler(this.cmbTrans1_SelectedIndexChanged);
            // 
            // cmbTrans15
            // 
            this.cmbTrans15.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTrans15.FormattingEnabled = true;
            this.cmbTrans15.Location = new System.Drawing.Point(2, 368);
            this.cmbTrans15.MaxDropDownItems = 16;
            this.cmbTrans15.Name = "cmbTrans15";
            this.cmbTrans15.Size = new System.Drawing.Size(204, 21);
            this.cmbTrans15.TabIndex = 28;
            this.cmbTrans15.Tag = "14";
            this.cmbTrans15.Visible = false;
            this.cmbTrans15.SelectedIndexChanged += new System.EventHandler(this.cmbTrans1_SelectedIndexChanged);
            // 
            // cmbTrans14
            // 
            this.cmbTrans14.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTrans14.FormattingEnabled = true;
            this.cmbTrans14.Location = new System.Drawing.Point(2, 344);
            this.cmbTrans14.MaxDropDownItems = 16;
            this.cmbTrans14.Name = "cmbTrans14";
            this.cmbTrans14.Size = new System.Drawing.Size(204, 21);
            this.cmbTrans14.TabIndex = 26;
            this.cmbTrans14.Tag = "13";
            this.cmbTrans14.Visible = false;
            this.cmbTrans14.SelectedIndexChanged += new System.EventHandler(this.cmbTrans1_SelectedIndexChanged);
            // 
            // cmbTrans13
            // 
            this.cmbTrans13.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTrans13.FormattingEnabled = true;
            this.cmbTrans13.Location = new System.Drawing.Point(2, 320);
            this.cmbTrans13.MaxDropDownItems = 16;
            this.cmbTrans13.Name = "cmbTrans13";
            this.cmbTrans13.Size = new System.Drawing.Size(204, 21);
            this.cmbTrans13.TabIndex = 24;
            this.cmbTrans13.Tag = "12";
            this.cmbTrans13.Visible = false;
            this.cmbTrans13.SelectedIndexChanged += new System.EventHandler(this.cmbTrans1_SelectedIndexChanged);
            // 
            // cmbTrans12
            // 
            this.cmbTrans12.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTrans12.FormattingEnabled = true;
            this.cmbTrans12.Location = new System.Drawing.Point(2, 296);
            this.cmbTrans12.MaxDropDownItems = 16;
            this.cmbTrans12.Name = "cmbTrans12";
            this.cmbTrans12.Size = new System.Drawing.Size(204, 21);
            this.cmbTrans12.TabIndex = 22;
            this.cmbTrans12.Tag = "11";
            this.cmbTrans12.Visible = false;
            this.cmbTrans12.SelectedIndexChanged += new System.EventHandler(this.cmbTrans1_SelectedIndexChanged);
            // 
            // cmbTrans11
            // 
            this.cmbTrans11.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTrans11.FormattingEnabled = true;
            this.cmbTrans11.Location = new System.Drawing.Point(2, 272);
            this.cmbTrans11.MaxDropDownItems = 16;
            this.cmbTrans11.Name = "cmbTrans11";
            this.cmbTrans11.Size = new System.Drawing.Size(204, 21);
            this.cmbTrans11.TabIndex = 20;
            this.cmbTrans11.Tag = "10";
            this.cmbTrans11.Visible = false;
            this.cmbTrans11.SelectedIndexChanged += new System.EventHandler(this.cmbTrans1_SelectedIndexChanged);
            // 
            // cmbTrans10
            // 
            this.cmbTrans10.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTrans10.FormattingEnabled = true;
            this.cmbTrans10.Location = new System.Drawing.Point(2, 248);
            this.cmbTrans10.MaxDropDownItems = 16;
            this.cmbTrans10.Name = "cmbTrans10";
            this.cmbTrans10.Size = new System.Drawing.Size(204, 21);
            this.cmbTrans10.TabIndex = 18;
            this.cmbTrans10.Tag = "9";
            this.cmbTrans10.Visible = false;
            this.cmbTrans10.SelectedIndexChanged += new System.EventHandler(this.cmbTrans1_SelectedIndexChanged);
            // 
            // cmbTrans9
            // 
            this.cmbTrans9.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTrans9.FormattingEnabled = true;
            this.cmbTrans9.Location = new System.Drawing.Point(2, 224);
            this.cmbTrans9.MaxDropDownItems = 16;
            this.cmbTrans9.Name = "cmbTrans9";
            this.cmbTrans9.Size = new System.Drawing.Size(204, 21);
            this.cmbTrans9.TabIndex = 16;
            this.cmbTrans9.Tag = "8";
            this.cmbTrans9.Visible = false;
            this.cmbTrans9.SelectedIndexChanged += new System.EventHandler(this.cmbTrans1_SelectedIndexChanged);
            // 
            // btDetails8
            // 
            this.btDetails8.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDetails8.Location = new System.Drawing.Point(211, 199);
            this.btDetails8.Name = "btDetails8";
            this.btDetails8.Size = new System.Drawing.Size(32, 23);
            this.btDetails8.TabIndex = 15;
            this.btDetails8.Tag = "7";
            this.btDetails8.Text = "...";
            this.btDetails8.UseVisualStyleBackColor = true;
            this.btDetails8.Visible = false;
            this.btDetails8.Click += new System.EventHandler(this.btDetails1_Click);
            // 
            // btDetails7
            // 
            this.btDetails7.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDetails7.Location = new System.Drawing.Point(211, 175);
            this.btDetails7.Name = "btDetails7";
            this.btDetails7.Size = new System.Drawing.Size(32, 23);
            this.btDetails7.TabIndex = 13;
            this.btDetails7.Tag = "6";
            this.btDetails7.Text = "...";
            this.btDetails7.UseVisualStyleBackColor = true;
            this.btDetails7.Visible = false;
            this.btDetails7.Click += new System.EventHandler(this.btDetails1_Click);
            // 
            // btDetails6
            // 
            this.btDetails6.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDetails6.Location = new System.Drawing.Point(211, 151);
            this.btDetails6.Name = "btDetails6";
            this.btDetails6.Size = new System.Drawing.Size(32, 23);
            this.btDetails6.TabIndex = 11;
            this.btDetails6.Tag = "5";
            this.btDetails6.Text = "...";
            this.btDetails6.UseVisualStyleBackColor = true;
            this.btDetails6.Visible = false;
            this.btDetails6.Click += new System.EventHandler(this.btDetails1_Click);
            // 
            // btDetails5
            // 
            this.btDetails5.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDetails5.Location = new System.Drawing.Point(211, 127);
            this.btDetails5.Name = "btDetails5";
            this.btDetails5.Size = new System.Drawing.Size(32, 23);
            this.btDetails5.TabIndex = 9;
            this.btDetails5.Tag = "4";
            this.btDetails5.Text = "...";
            this.btDetails5.UseVisualStyleBackColor = true;
            this.btDetails5.Visible = false;
            this.btDetails5.Click += new System.EventHandler(this.btDetails1_Click);
            // 
            // btDetails4
            // 
            this.btDetails4.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDetails4.Location = new System.Drawing.Point(211, 103);
            this.btDetails4.Name = "btDetails4";
            this.btDetails4.Size = new System.Drawing.Size(32, 23);
            this.btDetails4.TabIndex = 7;
            this.btDetails4.Tag = "3";
            this.btDetails4.Text = "...";
            this.btDetails4.UseVisualStyleBackColor = true;
            this.btDetails4.Visible = false;
            this.btDetails4.Click += new System.EventHandler(this.btDetails1_Click);
            // 
            // btDetails3
            // 
            this.btDetails3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDetails3.Location = new System.Drawing.Point(211, 79);
            this.btDetails3.Name = "btDetails3";
            this.btDetails3.Size = new System.Drawing.Size(32, 23);
            this.btDetails3.TabIndex = 5;
            this.btDetails3.Tag = "2";
            this.btDetails3.Text = "...";
            this.btDetails3.UseVisualStyleBackColor = true;
            this.btDetails3.Visible = false;
            this.btDetails3.Click += new System.EventHandler(this.btDetails1_Click);
            // 
            // btDetails2
            // 
            this.btDetails2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDetails2.Location = new System.Drawing.Point(211, 55);
            this.btDetails2.Name = "btDetails2";
            this.btDetails2.Size = new System.Drawing.Size(32, 23);
            this.btDetails2.TabIndex = 3;
            this.btDetails2.Tag = "1";
            this.btDetails2.Text = "...";
            this.btDetails2.UseVisualStyleBackColor = true;
            this.btDetails2.Visible = false;
            this.btDetails2.Click += new System.EventHandler(this.btDetails1_Click);
            // 
            // btDetails1
            // 
            this.btDetails1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDetails1.Location = new System.Drawing.Point(211, 31);
            this.btDetails1.Name = "btDetails1";
            this.btDetails1.Size = new System.Drawing.Size(32, 23);
            this.btDetails1.TabIndex = 1;
            this.btDetails1.Tag = "0";
            this.btDetails1.Text = "...";
            this.btDetails1.UseVisualStyleBackColor = true;
            this.btDetails1.Visible = false;
            this.btDetails1.Click += new System.EventHandler(this.btDetails1_Click);
            // 
            // cmbTrans8
            // 
            this.cmbTrans8.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTrans8.FormattingEnabled = true;
            this.cmbTrans8.Location = new System.Drawing.Point(2, 200);
            this.cmbTrans8.MaxDropDownItems = 16;
            this.cmbTrans8.Name = "cmbTrans8";
            this.cmbTrans8.Size = new System.Drawing.Size(204, 21);
            this.cmbTrans8.TabIndex = 14;
            this.cmbTrans8.Tag = "7";
            this.cmbTrans8.Visible = false;
            this.cmbTrans8.SelectedIndexChanged += new System.EventHandler(this.cmbTrans1_SelectedIndexChanged);
            // 
            // cmbTrans7
            // 
            this.cmbTrans7.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTrans7.FormattingEnabled = true;
            this.cmbTrans7.Location = new System.Drawing.Point(2, 176);
            this.cmbTrans7.MaxDropDownItems = 16;
            this.cmbTrans7.Name = "cmbTrans7";
            this.cmbTrans7.Size = new System.Drawing.Size(204, 21);
            this.cmbTrans7.TabIndex = 12;
            this.cmbTrans7.Tag = "6";
            this.cmbTrans7.Visible = false;
            this.cmbTrans7.SelectedIndexChanged += new System.EventHandler(this.cmbTrans1_SelectedIndexChanged);
            // 
            // cmbTrans6
            // 
            this.cmbTrans6.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTrans6.FormattingEnabled = true;
            this.cmbTrans6.Location = new System.Drawing.Point(2, 152);
            this.cmbTrans6.MaxDropDownItems = 16;
            this.cmbTrans6.Name = "cmbTrans6";
            this.cmbTrans6.Size = new System.Drawing.Size(204, 21);
            this.cmbTrans6.TabIndex = 10;
            this.cmbTrans6.Tag = "5";
            this.cmbTrans6.Visible = false;
            this.cmbTrans6.SelectedIndexChanged += new System.EventHandler(this.cmbTrans1_SelectedIndexChanged);
            // 
            // cmbTrans5
            // 
            this.cmbTrans5.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTrans5.FormattingEnabled = true;
            this.cmbTrans5.Location = new System.Drawing.Point(2, 128);
            this.cmbTrans5.MaxDropDownItems = 16;
            this.cmbTrans5.Name = "cmbTrans5";
            this.cmbTrans5.Size = new System.Drawing.Size(204, 21);
            this.cmbTrans5.TabIndex = 8;
            this.cmbTrans5.Tag = "4";
            this.cmbTrans5.Visible = false;
            this.cmbTrans5.SelectedIndexChanged += new System.EventHandler(this.cmbTrans1_SelectedIndexChanged);
            // 
            // cmbTrans4
            // 
            this.cmbTrans4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTrans4.FormattingEnabled = true;
            this.cmbTrans4.Location = new System.Drawing.Point(2, 104);
            this.cmbTrans4.MaxDropDownItems = 16;
            this.cmbTrans4.Name = "cmbTrans4";
            this.cmbTrans4.Size = new System.Drawing.Size(204, 21);
            this.cmbTrans4.TabIndex = 6;
            this.cmbTrans4.Tag = "3";
            this.cmbTrans4.Visible = false;
            this.cmbTrans4.SelectedIndexChanged += new System.EventHandler(this.cmbTrans1_SelectedIndexChanged);
            // 
            // cmbTrans3
            // 
            this.cmbTrans3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTrans3.FormattingEnabled = true;
            this.cmbTrans3.Location = new System.Drawing.Point(2, 80);
            this.cmbTrans3.MaxDropDownItems = 16;
            this.cmbTrans3.Name = "cmbTrans3";
            this.cmbTrans3.Size = new System.Drawing.Size(204, 21);
            this.cmbTrans3.TabIndex = 4;
            this.cmbTrans3.Tag = "2";
            this.cmbTrans3.Visible = false;
            this.cmbTrans3.SelectedIndexChanged += new System.EventHandler(this.cmbTrans1_SelectedIndexChanged);
            // 
            // cmbTrans2
            // 
            this.cmbTrans2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTrans2.FormattingEnabled = true;
            this.cmbTrans2.Location = new System.Drawing.Point(2, 56);
            this.cmbTrans2.MaxDropDownItems = 16;
            this.cmbTrans2.Name = "cmbTrans2";
            this.cmbTrans2.Size = new System.Drawing.Size(204, 21);
            this.cmbTrans2.TabIndex = 2;
            this.cmbTrans2.Tag = "1";
            this.cmbTrans2.Visible = false;
            this.cmbTrans2.SelectedIndexChanged += new System.EventHandler(this.cmbTrans1_SelectedIndexChanged);
            // 
            // cmbTrans1
            // 
            this.cmbTrans1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTrans1.FormattingEnabled = true;
            this.cmbTrans1.Location = new System.Drawing.Point(2, 32);
            this.cmbTrans1.MaxDropDownItems = 16;
            this.cmbTrans1.Name = "cmbTrans1";
            this.cmbTrans1.Size = new System.Drawing.Size(204, 21);
            this.cmbTrans1.TabIndex = 0;
            this.cmbTrans1.Tag = "0";
            this.cmbTrans1.Visible = false;
            this.cmbTrans1.SelectedIndexChanged += new System.EventHandler(this.cmbTrans1_SelectedIndexChanged);
            // 
            // pgDigitalTransformations
            // 
            this.pgDigitalTransformations.Controls.Add(this.chkNegate16);
            this.pgDigitalTransformations.Controls.Add(this.chkNegate15);
            this.pgDigitalTransformations.Controls.Add(this.chkNegate14);
            this.pgDigitalTransformations.Controls.Add(this.chkNegate13);
            this.pgDigitalTransformations.Controls.Add(this.chkNegate12);
            this.pgDigitalTransformations.Controls.Add(this.chkNegate11);
            this.pgDigitalTransformations.Controls.Add(this.chkNegate10);
            this.pgDigitalTransformations.Controls.Add(this.chkNegate9);
            this.pgDigitalTransformations.Controls.Add(this.chkNegate8);
            this.pgDigitalTransformations.Controls.Add(this.chkNegate7);
            this.pgDigitalTransformations.Controls.Add(this.chkNegate6);
            this.pgDigitalTransformations.Controls.Add(this.chkNegate5);
            this.pgDigitalTransformations.Controls.Add(this.chkNegate4);
            this.pgDigitalTransformations.Controls.Add(this.chkNegate3);
            this.pgDigitalTransformations.Controls.Add(this.chkNegate2);
            this.pgDigitalTransformations.Controls.Add(this.chkNegate1);
            this.pgDigitalTransformations.Location = new System.Drawing.Point(1, 21);
            this.pgDigitalTransformations.Name = "pgDigitalTransformations";
            this.pgDigitalTransformations.Size = new System.Drawing.Size(246, 415);
            this.pgDigitalTransformations.TabStop = true;
            this.pgDigitalTransformations.Text = "Transformations";
            // 
            // chkNegate16
            // 
            this.chkNegate16.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.chkNegate16.BackColor = System.Drawing.Color.Transparent;
            this.chkNegate16.Location = new System.Drawing.Point(16, 392);
            this.chkNegate16.Name = "chkNegate16";
            this.chkNegate16.Size = new System.Drawing.Size(216, 16);
            this.chkNegate16.TabIndex = 16;
            this.chkNegate16.Tag = "0";
            this.chkNegate16.Text = "Negate";
            this.chkNegate16.UseVisualStyleBackColor = false;
            this.chkNegate16.Visible = false;
            // 
            // chkNegate15
            // 
            this.chkNegate15.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.chkNegate15.BackColor = System.Drawing.Color.Transparent;
            this.chkNegate15.Location = new System.Drawing.Point(16, 368);
            this.chkNegate15.Name = "chkNegate15";
            this.chkNegate15.Size = new System.Drawing.Size(216, 16);
            this.chkNegate15.TabIndex = 15;
            this.chkNegate15.Tag = "0";
            this.chkNegate15.Text = "Negate";
            this.chkNegate15.UseVisualStyleBackColor = false;
            this.chkNegate15.Visible = false;
            // 
            // chkNegate14
            // 
            this.chkNegate14.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.chkNegate14.BackColor = System.Drawing.Color.Transparent;
            this.chkNegate14.Location = new System.Drawing.Point(16, 344);
            this.chkNegate14.Name = "chkNegate14";
            this.chkNegate14.Size = new System.Drawing.Size(216, 16);
            this.chkNegate14.TabIndex = 14;
            this.chkNegate14.Tag = "0";
            this.chkNegate14.Text = "Negate";
            this.chkNegate14.UseVisualStyleBackColor = false;
            this.chkNegate14.Visible = false;
            // 
            // chkNegate13
            // 
            this.chkNegate13.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.chkNegate13.BackColor = System.Drawing.Color.Transparent;
            this.chkNegate13.Location = new System.Drawing.Point(16, 320);
            this.chkNegate13.Name = "chkNegate13";
            this.chkNegate13.Size = new System.Drawing.Size(216, 16);
            this.chkNegate13.TabIndex = 13;
            this.chkNegate13.Tag = "0";
            this.chkNegate13.Text = "Negate";
            this.chkNegate13.UseVisualStyleBackColor = false;
            this.chkNegate13.Visible = false;
            // 
            // chkNegate12
            // 
            this.chkNegate12.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.chkNegate12.BackColor = System.Drawing.Color.Transparent;
            this.chkNegate12.Location = new System.Drawing.Point(16, 296);
            this.chkNegate12.Name = "chkNegate12";
            this.chkNegate12.Size = new System.Drawing.Size(216, 16);
            this.chkNegate12.TabIndex = 12;
            this.chkNegate12.Tag = "0";
            this.chkNegate12.Text = "Negate";
            this.chkNegate12.UseVisualStyleBackColor = false;
            this.chkNegate12.Visible = false;
            // 
            // chkNegate11
            // 
            this.chkNegate11.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.chkNegate11.BackColor = System.Drawing.Color.Transparent;
            this.chkNegate11.Location = new System.Drawing.Point(16, 272);
            this.chkNegate11.Name = "chkNegate11";
            this.chkNegate11.Size = new System.Drawing.Size(216, 16);
            this.chkNegate11.TabIndex = 11;
            this.chkNegate11.Tag = "0";
            this.chkNegate11.Text = "Negate";
            this.chkNegate11.UseVisualStyleBackColor = false;
            this.chkNegate11.Visible = false;
            // 
            // chkNegate10
            // 
            this.chkNegate10.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.chkNegate10.BackColor = System.Drawing.Color.Transparent;
            this.chkNegate10.Location = new System.Drawing.Point(16, 248);
            this.chkNegate10.Name = "chkNegate10";
            this.chkNegate10.Size = new System.Drawing.Size(216, 16);
            this.chkNegate10.TabIndex = 10;
            this.chkNegate10.Tag = "0";
            this.chkNegate10.Text = "Negate";
            this.chkNegate10.UseVisualStyleBackColor = false;
            this.chkNegate10.Visible = false;
            // 
            // chkNegate9
            // 
            this.chkNegate9.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.chkNegate9.BackColor = System.Drawing.Color.Transparent;
            this.chkNegate9.Location = new System.Drawing.Point(16, 224);
            this.chkNegate9.Name = "chkNegate9";
            this.chkNegate9.Size = new System.Drawing.Size(216, 16);
            this.chkNegate9.TabIndex = 9;
            this.chkNegate9.Tag = "0";
            this.chkNegate9.Text = "Negate";
            this.chkNegate9.UseVisualStyleBackColor = false;
            this.chkNegate9.Visible = false;
            // 
            // chkNegate8
            // 
            this.chkNegate8.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.chkNegate8.BackColor = System.Drawing.Color.Transparent;
            this.chkNegate8.Location = new System.Drawing.Point(16, 200);
            this.chkNegate8.Name = "chkNegate8";
            this.chkNegate8.Size = new System.Drawing.Size(216, 16);
            this.chkNegate8.TabIndex = 8;
            this.chkNegate8.Tag = "0";
            this.chkNegate8.Text = "Negate";
            this.chkNegate8.UseVisualStyleBackColor = false;
            this.chkNegate8.Visible = false;
            // 
            // chkNegate7
            // 
            this.chkNegate7.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.chkNegate7.BackColor = System.Drawing.Color.Transparent;
            this.chkNegate7.Location = new System.Drawing.Point(16, 176);
            this.chkNegate7.Name = "chkNegate7";
            this.chkNegate7.Size = new System.Drawing.Size(216, 16);
            this.chkNegate7.TabIndex = 7;
            this.chkNegate7.Tag = "0";
            this.chkNegate7.Text = "Negate";
            this.chkNegate7.UseVisualStyleBackColor = false;
            this.chkNegate7.Visible = false;
            // 
            // chkNegate6
            // 
            this.chkNegate6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.chkNegate6.BackColor = System.Drawing.Color.Transparent;
            this.chkNegate6.Location = new System.Drawing.Point(16, 152);
            this.chkNegate6.Name = "chkNegate6";
            this.chkNegate6.Size = new System.Drawing.Size(216, 16);
            this.chkNegate6.TabIndex = 6;
            this.chkNegate6.Tag = "0";
            this.chkNegate6.Text = "Negate";
            this.chkNegate6.UseVisualStyleBackColor = false;
            this.chkNegate6.Visible = false;
            // 
            // chkNegate5
            // 
            this.chkNegate5.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.chkNegate5.BackColor = System.Drawing.Color.Transparent;
            this.chkNegate5.Location = new System.Drawing.Point(16, 128);
            this.chkNegate5.Name = "chkNegate5";
            this.chkNegate5.Size = new System.Drawing.Size(216, 16);
            this.chkNegate5.TabIndex = 5;
            this.chkNegate5.Tag = "0";
            this.chkNegate5.Text = "Negate";
            this.chkNegate5.UseVisualStyleBackColor = false;
            this.chkNegate5.Visible = false;
            // 
            // chkNegate4
            // 
            this.chkNegate4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.chkNegate4.BackColor = System.Drawing.Color.Transparent;
            this.chkNegate4.Location = new System.Drawing.Point(16, 104);
            this.chkNegate4.Name = "chkNegate4";
            this.chkNegate4.Size = new System.Drawing.Size(216, 16);
            this.chkNegate4.TabIndex = 4;
            this.chkNegate4.Tag = "0";
            this.chkNegate4.Text = "Negate";
            this.chkNegate4.UseVisualStyleBackColor = false;
            this.chkNegate4.Visible = false;
            // 
            // chkNegate3
            // 
            this.chkNegate3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.chkNegate3.BackColor = System.Drawing.Color.Transparent;
            this.chkNegate3.Location = new System.Drawing.Point(16, 80);
            this.chkNegate3.Name = "chkNegate3";
            this.chkNegate3.Size = new System.Drawing.Size(216, 16);
            this.chkNegate3.TabIndex = 3;
            this.chkNegate3.Tag = "0";
            this.chkNegate3.Text = "Negate";
            this.chkNegate3.UseVisualStyleBackColor = false;
            this.chkNegate3.Visible = false;
            // 
            // chkNegate2
            // 
            this.chkNegate2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.chkNegate2.BackColor = System.Drawing.Color.Transparent;
            this.chkNegate2.Location = new System.Drawing.Point(16, 56);
            this.chkNegate2.Name = "chkNegate2";
            this.chkNegate2.Size = new System.Drawing.Size(216, 16);
            this.chkNegate2.TabIndex = 2;
            this.chkNegate2.Tag = "0";
            this.chkNegate2.Text = "Negate";
            this.chkNegate2.UseVisualStyleBackColor = false;
            this.chkNegate2.Visible = false;
            // 
            // chkNegate1
            // 
            this.chkNegate1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.chkNegate1.BackColor = System.Drawing.Color.Transparent;
            this.chkNegate1.Location = new System.Drawing.Point(16, 32);
            this.chkNegate1.Name = "chkNegate1";
            this.chkNegate1.Size = new System.Drawing.Size(216, 16);
            this.chkNegate1.TabIndex = 1;
            this.chkNegate1.Tag = "0";
            this.chkNegate1.Text = "Negate";
            this.chkNegate1.UseVisualStyleBackColor = false;
            this.chkNegate1.Visible = false;
            // 
            // ModbusWriteLimitationsAndTransforms
            // 
            this.Controls.Add(this.tbExtraProperties);
            this.Name = "ModbusWriteLimitationsAndTransforms";
            this.Size = new System.Drawing.Size(248, 441);
            ((System.ComponentModel.ISupportInitialize)(this.tbExtraProperties)).EndInit();
            this.tbExtraProperties.ResumeLayout(false);
            this.pgWriteLimitations.ResumeLayout(false);
            this.pgWriteLimitations.PerformLayout();
            this.pgAnalogTransformations.ResumeLayout(false);
            this.pgDigitalTransformations.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Shared handler for all 16 frequency check boxes. The sender's Tag picks the numeric box,
        /// which is enabled only while the box is checked. Unchecking resets the value to 0, so
        /// SetupTransformations then writes a zero TimeSpan. Any exception, for example from a Tag
        /// that is not a number, is swallowed.
        /// </summary>
        private void chkMF1_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                System.Windows.Forms.CheckBox check_box = sender as System.Windows.Forms.CheckBox;
                if (check_box != null)
                {
                    int inputIndex = int.Parse(check_box.Tag.ToString());
                    this.m_nm_frequencies[inputIndex].Enabled = check_box.Checked;
                    if (!check_box.Checked)
                        this.m_nm_frequencies[inputIndex].Value = 0;
                }
            }
            catch { } // ignored
        }

        /// <summary>
        /// Shared handler for the hysteresis check boxes. Unchecking disables the box and resets it
        /// to -1.0, the same value as the designer's initial "-1" text, so an unchecked input
        /// always carries -1.
        /// </summary>
        private void chkWH1_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                System.Windows.Forms.CheckBox check_box = sender as System.Windows.Forms.CheckBox;
                if (check_box != null)
                {
                    int inputIndex = int.Parse(check_box.Tag.ToString());
                    this.m_nm_hysteresies[inputIndex].Enabled = check_box.Checked;
                    if (!check_box.Checked)
                        this.m_nm_hysteresies[inputIndex].Value = -1.0;
                }
            }
            catch { } // ignored
        }

        /// <summary>
        /// Writes one input's settings into the variable. index must lie in 0 to 15 for the array
        /// lookups to succeed.
        /// </summary>
        public void SetupTransformations(IDeviceTool device_tool, CommunicationVariable variable, int index, bool apply_kq)
        {
            // The analog transformation is applied first, through the shared helper, which is
            // given this control to read from. The write limits and the negate flag are set after
            // it.
            CommonFunctions.ApplyAnalogTransformations(device_tool, this, variable, index, apply_kq);
            // The numeric value is read as seconds; for example 2.5 becomes a TimeSpan of 2.5 s,
            // and an unchecked input's 0 becomes TimeSpan.Zero.
            variable.MaximalWriteFrequency = TimeSpan.FromSeconds((double)this.m_nm_frequencies[index].Value);
            variable.WriteHysteresis = (double)this.m_nm_hysteresies[index].Value;
            // The negate box for this index is read whether or not the digital tab is shown.
            variable.BoolNegated = this.m_chk_negate[index].Checked;
        }

        /// <summary>
        /// Opens the modal details dialog for the analog variable at inputIndex. The enabled flag
        /// comes from TransformationIndexChanged. Any exception, for example from a missing
        /// AnalogVariables entry, is swallowed and no dialog is shown.
        /// </summary>
        private void ShowDetails(int inputIndex, bool enabled)
        {
            try
            {
                CommunicationVariable analog_variable = this.mAnalogVariables[inputIndex];
                using (AnalogTransformationsDetails dlg = new AnalogTransformationsDetails(enabled, analog_variable, this.mEditDelegates))
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        // Only an OK result calls GetControls; cancelling the dialog leaves the
                        // variable as it was.
                        dlg.GetControls();
                    }
            }
            catch { } // ignored
        }

        /// <summary>
        /// Sets the details-button flag for one input. It is true only when the selected item is a
        /// TransformationNodeWrapper whose SensorID is null or empty. No selection, an item of
        /// another type, or a non-empty SensorID gives false.
        /// </summary>
        private void TransformationIndexChanged(int index)
        {
            TransformationNodeWrapper selection = this.m_trans_combos[index].SelectedItem as TransformationNodeWrapper;
            this.m_input_buttons_enabled[index] = (selection != null) && ((selection.SensorID == null) || (selection.SensorID == ""));
        }

        private void cmbTrans1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // XmlConvert parses the Tag independently of the current culture; the Tags "0" to "15"
            // map to the array slots.
            int inputIndex = XmlConvert.ToInt32((sender as System.Windows.Forms.Control).Tag.ToString());
            TransformationIndexChanged(inputIndex);
        }

        private void btDetails1_Click(object sender, System.EventArgs e)
        {
            // The button's Tag gives the input index, and the flag stored for that index decides
            // whether the dialog opens enabled.
            int inputIndex = XmlConvert.ToInt32((sender as System.Windows.Forms.Button).Tag.ToString());
            this.ShowDetails(inputIndex, this.m_input_buttons_enabled[inputIndex]);
        }
    }
}
