using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.Text;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;

using RALROVO.AlvoTix.FBDBoxes;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.CustomDialogs
{
    public class BD100Dialog : Form
    {
        private BD100_GenericLogicalOperation m_Node;
        private CustomEditorExtendedParams m_ExtendedParams;
        private List<InputTerminalConfiguration> m_InputConfiguration;
        private List<OutputTerminalConfiguration> m_OutputConfiguration;

        private IContainer components = null;

        public BD100Dialog( BD100_GenericLogicalOperation node, CustomEditorExtendedParams extended_params )
        {
            InitializeComponent();

            // Copiamos los parámetros extendidos
            m_ExtendedParams = extended_params;
            // Mantenemos una copia local del nodo
            m_Node = node;

            m_InputConfiguration = new List<InputTerminalConfiguration>();
            m_OutputConfiguration = new List<OutputTerminalConfiguration>();
            // This must run before SetControls, which binds the controls to these lists.
            FillUpTerminalConfiguration();

            Text = SetCaptionText( node, extended_params );
            SetControls();
        }

        /// <summary>
        /// Falls back to the bare node name when no description is available.
        /// </summary>
        internal static string SetCaptionText( FunctionNode node, CustomEditorExtendedParams extended_params )
        {
            if ( extended_params.NodeDescription != null )
            {
                return String.Format( "{0} - {1}", node.NodeName, extended_params.NodeDescription.Name );
            }
            else
            {
                return node.NodeName;
            }
        }

        private void SetControls()
        {
            StringBuilder sb = new StringBuilder( 32 );
            StringBuilder ss = new StringBuilder( 16 );

            // The default TextBox limit of 32767 characters would cut long tables. Each row here
            // takes about 60 characters.
            tbStateTable.MaxLength = Int32.MaxValue;

            // Each row is "index | result", with the index in 12 bits and the result in 16.
            for ( int i = 0; i < m_Node.Results.Length; i++ )
            {
                // ss is reused for every call because GetBinaryString empties it first.
                GetBinaryString( ss, i, 12 );
                sb.Append( ss );
                sb.Append( " | " );
                GetBinaryString( ss, m_Node.Results[ i ], 16 );
                sb.Append( ss );
                sb.AppendLine();
            }

            tbStateTable.Text = sb.ToString();


            // The check boxes are bound to the same list object as the combo's DataSource. They
            // share its position and so always show the selected terminal.
            cbOutputTermSelection.DataSource = m_OutputConfiguration;
            cbOutputTermSelection.DisplayMember = "Name";

            chkOutputOutside.DataBindings.Add( "Checked", m_OutputConfiguration, "Status", true, DataSourceUpdateMode.OnPropertyChanged );
            chkOutOPCVisible.DataBindings.Add( "Checked", m_OutputConfiguration, "OPCVisible", true, DataSourceUpdateMode.OnPropertyChanged );
            chkOutputManual.DataBindings.Add( "Checked", m_OutputConfiguration, "Manual", true, DataSourceUpdateMode.OnPropertyChanged );
            // Item 0 is "False" and item 1 is "True", so the index is the ManualValue itself.
            cbOutputDefaultValue.DataBindings.Add( "SelectedIndex", m_OutputConfiguration, "ManualValue", true, DataSourceUpdateMode.OnPropertyChanged );

            cbInputTermSelection.DataSource = m_InputConfiguration;
            cbInputTermSelection.DisplayMember = "Name";
            chkInputOutside.DataBindings.Add( "Checked", m_InputConfiguration, "Status", true, DataSourceUpdateMode.OnPropertyChanged );
            chkInputNOTed.DataBindings.Add( "Checked", m_InputConfiguration, "NOTed", true, DataSourceUpdateMode.OnPropertyChanged );
        }

        /// <summary>
        /// Writes the low bitCount bits, most significant first, separated by spaces. For example,
        /// value 5 with 4 bits gives "0 1 0 1". Higher bits are not shown, and since OK re-reads
        /// the text, they are not kept.
        /// </summary>
        private void GetBinaryString( StringBuilder sb, int value, int bitCount )
        {
            sb.Remove( 0, sb.Length );

            for ( int i = 0; i < bitCount; i++ )
            {
                if ( i > 0 )
                    sb.Insert( 0, " " );

                sb.Insert( 0, ( value & ( 1 << i ) ) > 0 ? "1" : "0" );
            }
        }

        private void btOK_Click( object sender, EventArgs e )
        {
            // Rows missing from the text end up as 0 because the table is cleared first. A
            // repeated input index keeps the value of its last line, and an index at or beyond
            // Results.Length is dropped.
            Array.Clear( m_Node.Results, 0, m_Node.Results.Length );

            int input, output;
            foreach ( string line in tbStateTable.Lines )
            {
                if ( ParseLine( line, out input, out output ) )
                {
                    if ( input < m_Node.Results.Length )
                    {
                        m_Node.Results[ input ] = output;
                    }
                }
            }

            // This runs before the form closes with OK. Cancel leaves the node untouched, because
            // the edits live only in the configuration lists.
            foreach ( OutputTerminalConfiguration tc in m_OutputConfiguration )
                ApplyOutputTerminalConfiguration( tc );

            foreach ( InputTerminalConfiguration tc in m_InputConfiguration )
                ApplyInputTerminalConfiguration( tc );
        }

        private bool ParseLine( string line, out int input, out int output )
        {
            input = 0;
            output = 0;

            // A line with no '|' is rejected. Any text after a second '|' is ignored.
            string[] parts = line.Split( '|' );

            if ( parts != null && parts.Length > 1 )
            {
                return ReadNumber( parts[ 0 ], out input ) && ReadNumber( parts[ 1 ], out output );
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Any character other than '0' or '1' is skipped, so the spaces written by GetBinaryString
        /// read back. A non-null string always returns true, and an empty or digit-free part gives
        /// 0. Past 32 digits the high bits shift out without notice.
        /// </summary>
        private bool ReadNumber( string binaryCodedNumber, out int result )
        {
            result = 0;

            if ( binaryCodedNumber != null )
            {
                for ( int i = 0; i < binaryCodedNumber.Length; i++ )
                {
                    char b = binaryCodedNumber[ i ];

                    if ( b == '0' ) result = ( result << 1 );
                    if ( b == '1' )
                    {
                        result = ( result << 1 );
                        result = ( result | 1 );
                    }
                }

                return true;
            }

            return false;
        }

        private void FillUpTerminalConfiguration()
        {
            InputTerminal in_term;
            InputTerminalConfiguration in_conf;

            foreach ( Terminal term in m_Node.Inputs.TerminalsList )
            {
                in_term = Terminal.SafeTypeCastToInputTerminal( term );

                if ( in_term != null )
                {
                    in_conf = new InputTerminalConfiguration();

                    GetTerminalParameters( in_term, in_conf );
                    GetInputTerminalConfiguration( in_term, in_conf );

                    m_InputConfiguration.Add( in_conf );
                }
            }

            OutputTerminal out_term;
            OutputTerminalConfiguration out_conf;

            foreach ( Terminal term in m_Node.Outputs.TerminalsList )
            {
                out_term = Terminal.SafeTypeCastToOutputTerminal( term );

                if ( out_term != null )
                {
                    out_conf = new OutputTerminalConfiguration();

                    GetTerminalParameters( out_term, out_conf );
                    GetOutputTerminalConfiguration( out_term, out_conf );

                    m_OutputConfiguration.Add( out_conf );
                }
            }
        }

        private void GetTerminalParameters( Terminal term, TerminalConfiguration tc )
        {
            tc.Name = term.Name;
            tc.Status = ( term.Status == TerminalStatus.OUTSIDE );
        }

        private void GetOutputTerminalConfiguration( OutputTerminal out_term, OutputTerminalConfiguration otc )
        {
            // Any mode above 0 is shown as manual.
            otc.Manual = ( out_term.OutputMode.GetInt64Value() > 0 ) ;
            otc.ManualValue = out_term.DefaultValue.GetBoolValue() ? 1 : 0;
            
            // A terminal counts as OPC visible when either its mode or its default-value variable
            // is. A variable missing from Eval.Variables is skipped.
            VariableItem otm_vitem = m_ExtendedParams.Eval.Variables[ out_term.OutputMode.GUID ];
            VariableItem dv_vitem = m_ExtendedParams.Eval.Variables[ out_term.DefaultValue.GUID ];

            otc.OPCVisible = false;

            if ( otm_vitem != null )
                otc.OPCVisible |= otm_vitem.OPCVisible;

            if ( dv_vitem != null )
                otc.OPCVisible |= dv_vitem.OPCVisible;
        }

        private void GetInputTerminalConfiguration( InputTerminal in_term, InputTerminalConfiguration itc )
        {
            itc.NOTed = in_term.Negated;
        }

        private void ApplyOutputTerminalConfiguration( OutputTerminalConfiguration tc )
        {
            // Terminals are found again by name. A name that no longer resolves to an output
            // terminal is skipped.
            OutputTerminal out_term = Terminal.SafeTypeCastToOutputTerminal( m_Node.Outputs[ tc.Name ] );

            if ( out_term != null )
            {
                out_term.Status = tc.Status ? TerminalStatus.OUTSIDE : TerminalStatus.INSIDE ;

                m_ExtendedParams.SetValue( out_term.OutputMode, tc.Manual ? 1 : 0, false );
                m_ExtendedParams.SetValue( out_term.DefaultValue, tc.ManualValue == 0 ? false : true, false );

                // On save, the mode, default-value and terminal variables all take the one
                // OPCVisible flag.
                VariableItem otm_vitem = m_ExtendedParams.Eval.Variables[ out_term.OutputMode.GUID ];
                VariableItem dv_vitem = m_ExtendedParams.Eval.Variables[ out_term.DefaultValue.GUID ];
                VariableItem ecv_vitem = m_ExtendedParams.Eval.Variables[ out_term.Variable.GUID ];

                if ( otm_vitem != null )
                    otm_vitem.OPCVisible = tc.OPCVisible;

                if ( dv_vitem != null )
                    dv_vitem.OPCVisible = tc.OPCVisible;
                
                if ( ecv_vitem != null )
                    ecv_vitem.OPCVisible = tc.OPCVisible;
            }
        }

        private void ApplyInputTerminalConfiguration( InputTerminalConfiguration tc )
        {
            InputTerminal in_term = Terminal.SafeTypeCastToInputTerminal( m_Node.Inputs[ tc.Name ] );

            if ( in_term != null )
            {
                in_term.Status = tc.Status ? TerminalStatus.OUTSIDE : TerminalStatus.INSIDE;
                in_term.Negated = tc.NOTed;
            }
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.btOK = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.tbStateTable = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.cbOutputTermSelection = new System.Windows.Forms.ComboBox();
            this.chkOutputOutside = new System.Windows.Forms.CheckBox();
            this.chkOutOPCVisible = new System.Windows.Forms.CheckBox();
            this.cbOutputDefaultValue = new System.Windows.Forms.ComboBox();
            this.chkOutputManual = new System.Windows.Forms.CheckBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.chkInputOutside = new System.Windows.Forms.CheckBox();
            this.cbInputTermSelection = new System.Windows.Forms.ComboBox();
            this.chkInputNOTed = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // btOK
            // 
            this.btOK.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.Location = new System.Drawing.Point( 229, 464 );
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size( 75, 23 );
            this.btOK.TabIndex = 0;
            this.btOK.Text = "OK";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new System.EventHandler( this.btOK_Click );
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point( 310, 464 );
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size( 75, 23 );
            this.btCancel.TabIndex = 1;
            this.btCancel.Text = "Cancel";
            this.btCancel.UseVisualStyleBackColor = true;
            // 
            // tbStateTable
            // 
            this.tbStateTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbStateTable.Location = new System.Drawing.Point( 3, 16 );
            this.tbStateTable.Multiline = true;
            this.tbStateTable.Name = "tbStateTable";
            this.tbStateTable.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbStateTable.Size = new System.Drawing.Size( 376, 303 );
            this.tbStateTable.TabIndex = 2;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add( this.tbStateTable );
            this.groupBox1.Location = new System.Drawing.Point( 12, 12 );
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size( 382, 322 );
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Truth table";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add( this.cbOutputTermSelection );
            this.groupBox2.Controls.Add( this.chkOutputOutside );
            this.groupBox2.Controls.Add( this.chkOutOPCVisible );
            this.groupBox2.Controls.Add( this.cbOutputDefaultValue );
            this.groupBox2.Controls.Add( this.chkOutputManual );
            this.groupBox2.Location = new System.Drawing.Point( 15, 340 );
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size( 379, 55 );
            this.groupBox2.TabIndex = 4;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Output settings";
            // 
            // cbOutputTermSelection
            // 
            this.cbOutputTermSelection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbOutputTermSelection.FormattingEnabled = true;
            this.cbOutputTermSelection.Items.AddRange( new object[] {
            "False",
            "True"} );
            this.cbOutputTermSelection.Location = new System.Drawing.Point( 9, 19 );
            this.cbOutputTermSelection.Name = "cbOutputTermSelection";
            this.cbOutputTermSelection.Size = new System.Drawing.Size( 57, 21 );
            this.cbOutputTermSelection.TabIndex = 10;
            // 
            // chkOutputOutside
            // 
            this.chkOutputOutside.AutoSize = true;
            this.chkOutputOutside.Location = new System.Drawing.Point( 173, 23 );
            this.chkOutputOutside.Name = "chkOutputOutside";
            this.chkOutputOutside.Size = new System.Drawing.Size( 62, 17 );
            this.chkOutputOutside.TabIndex = 6;
            this.chkOutputOutside.Text = "Outside";
            this.chkOutputOutside.UseVisualStyleBackColor = true;
            // 
            // chkOutOPCVisible
            // 
            this.chkOutOPCVisible.AutoSize = true;
            this.chkOutOPCVisible.Location = new System.Drawing.Point( 86, 23 );
            this.chkOutOPCVisible.Name = "chkOutOPCVisible";
            this.chkOutOPCVisible.Size = new System.Drawing.Size( 81, 17 );
            this.chkOutOPCVisible.TabIndex = 5;
            this.chkOutOPCVisible.Text = "OPC Visible";
            this.chkOutOPCVisible.UseVisualStyleBackColor = true;
            // 
            // cbOutputDefaultValue
            // 
            this.cbOutputDefaultValue.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbOutputDefaultValue.FormattingEnabled = true;
            this.cbOutputDefaultValue.Items.AddRange( new object[] {
            "False",
            "True"} );
            this.cbOutputDefaultValue.Location = new System.Drawing.Point( 308, 19 );
            this.cbOutputDefaultValue.Name = "cbOutputDefaultValue";
            this.cbOutputDefaultValue.Size = new System.Drawing.Size( 65, 21 );
            this.cbOutputDefaultValue.TabIndex = 9;
            // 
            // chkOutputManual
            // 
            this.chkOutputManual.AutoSize = true;
            this.chkOutputManual.Location = new System.Drawing.Point( 241, 23 );
            this.chkOutputManual.Name = "chkOutputManual";
            this.chkOutputManual.Size = new System.Drawing.Size( 61, 17 );
            this.chkOutputManual.TabIndex = 7;
            this.chkOutputManual.Text = "Manual";
            this.chkOutputManual.UseVisualStyleBackColor = true;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add( this.chkInputOutside );
            this.groupBox4.Controls.Add( this.cbInputTermSelection );
            this.groupBox4.Controls.Add( this.chkInputNOTed );
            this.groupBox4.Location = new System.Drawing.Point( 15, 401 );
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size( 379, 55 );
            this.groupBox4.TabIndex = 11;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Input settings";
            // 
            // chkInputOutside
            // 
            this.chkInputOutside.AutoSize = true;
            this.chkInputOutside.Location = new System.Drawing.Point( 173, 21 );
            this.chkInputOutside.Name = "chkInputOutside";
            this.chkInputOutside.Size = new System.Drawing.Size( 62, 17 );
            this.chkInputOutside.TabIndex = 11;
            this.chkInputOutside.Text = "Outside";
            this.chkInputOutside.UseVisualStyleBackColor = true;
            // 
            // cbInputTermSelection
            // 
            this.cbInputTermSelection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbInputTermSelection.FormattingEnabled = true;
            this.cbInputTermSelection.Items.AddRange( new object[] {
            "False",
            "True"} );
            this.cbInputTermSelection.Location = new System.Drawing.Point( 9, 19 );
            this.cbInputTermSelection.Name = "cbInputTermSelection";
            this.cbInputTermSelection.Size = new System.Drawing.Size( 57, 21 );
            this.cbInputTermSelection.TabIndex = 10;
            // 
            // chkInputNOTed
            // 
            this.chkInputNOTed.AutoSize = true;
            this.chkInputNOTed.Location = new System.Drawing.Point( 86, 21 );
            this.chkInputNOTed.Name = "chkInputNOTed";
            this.chkInputNOTed.Size = new System.Drawing.Size( 61, 17 );
            this.chkInputNOTed.TabIndex = 7;
            this.chkInputNOTed.Text = "NOTed";
            this.chkInputNOTed.UseVisualStyleBackColor = true;
            // 
            // BD100Dialog
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size( 397, 499 );
            this.ControlBox = false;
            this.Controls.Add( this.groupBox4 );
            this.Controls.Add( this.groupBox2 );
            this.Controls.Add( this.groupBox1 );
            this.Controls.Add( this.btCancel );
            this.Controls.Add( this.btOK );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "BD100Dialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "BD100";
            this.groupBox1.ResumeLayout( false );
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout( false );
            this.groupBox2.PerformLayout();
            this.groupBox4.ResumeLayout( false );
            this.groupBox4.PerformLayout();
            this.ResumeLayout( false );

        }

        private Button btOK;
        private Button btCancel;
        internal TextBox tbStateTable;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private CheckBox chkOutputOutside;
        private CheckBox chkOutOPCVisible;
        private ComboBox cbOutputDefaultValue;
        private CheckBox chkOutputManual;
        private ComboBox cbOutputTermSelection;
        private GroupBox groupBox4;
        private ComboBox cbInputTermSelection;
        private CheckBox chkInputNOTed;
        private CheckBox chkInputOutside;

    }
}
