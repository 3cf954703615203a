/*
 * Dialog for editing a UserText: a keyword plus a text in which matches of UserText.RegexPattern
 * stand for variables. The n-th match in the text belongs to the n-th entry of
 * mUserText.Variables, and the list box mirrors that list in the same order. Typing pads the list
 * with empty definitions, double-clicking an entry opens a variable selector to define it, and the
 * arrow and X buttons reorder or trim the list. On OK the text is cut into text and variable parts
 * and the keyword is checked. A failed check sets canClose, which makes FormClosing keep the
 * dialog open once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Application.Shared.Projects;
using RALROVO.AlvoTix.AlarmsRepository.Configuration;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;
using System.Text.RegularExpressions;
using RALROVO.JalmeDor.SCADA.Prototype.Dialogs;
using RALROVO.JalmeDor.SCADA.Prototype.GALDAVELMenu;

namespace RALROVO.JalmeDor.SCADA.Prototype.Dialogs
{
    public class UserTextDefinition : Form
    {
        private IContainer components;
        private TextBox tbUserText;
        private Label label1;
        private Button btTest;
        private Label label2;
        private Label label3;
        internal TextBox tbKeyword;
        private Button buttonCancel;
        private Button buttonOK;
        private GroupBox gbVariables;
        private Button btDel;
        private Button btDown;
        private Button btUp;
        private ListBox lbVariables;

        /// <summary>
        /// The text being edited; the list box and the text box are both views of it, and every
        /// button changes its Variables list directly.
        /// </summary>
        UserText mUserText;
        /// <summary>
        /// Used only to reach the variable selector's connection tree when a variable is edited.
        /// </summary>
        TouchEditProject mProject;
        /// <summary>
        /// The existing user texts, used on OK to test that the keyword is unique; when null, that
        /// test is skipped.
        /// </summary>
        UserTexts mUserTexts;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tbUserText = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btTest = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.tbKeyword = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.gbVariables = new System.Windows.Forms.GroupBox();
            this.btDel = new System.Windows.Forms.Button();
            this.btDown = new System.Windows.Forms.Button();
            this.btUp = new System.Windows.Forms.Button();
            this.lbVariables = new System.Windows.Forms.ListBox();
            this.gbVariables.SuspendLayout();
            this.SuspendLayout();
            // 
            // tbUserText
            // 
            this.tbUserText.AcceptsReturn = true;
            this.tbUserText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.tbUserText.HideSelection = false;
            this.tbUserText.Location = new System.Drawing.Point(12, 66);
            this.tbUserText.Multiline = true;
            this.tbUserText.Name = "tbUserText";
            this.tbUserText.Size = new System.Drawing.Size(293, 142);
            this.tbUserText.TabIndex = 1;
            this.tbUserText.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tbUserText_KeyUp);
            this.tbUserText.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tbUserText_MouseUp);
            this.tbUserText.TextChanged += new System.EventHandler(this.tbUserText_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 211);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(59, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "no variable";
            this.label1.Visible = false;
            // 
            // btTest
            // 
            this.btTest.Location = new System.Drawing.Point(15, 228);
            this.btTest.Name = "btTest";
            this.btTest.Size = new System.Drawing.Size(75, 23);
            this.btTest.TabIndex = 4;
            this.btTest.Text = "Testing...";
            this.btTest.UseVisualStyleBackColor = true;
            this.btTest.Click += new System.EventHandler(this.btTest_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 50);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(28, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Text";
            // 
            // tbKeyword
            // 
            this.tbKeyword.Location = new System.Drawing.Point(12, 24);
            this.tbKeyword.Name = "tbKeyword";
            this.tbKeyword.Size = new System.Drawing.Size(293, 20);
            this.tbKeyword.TabIndex = 0;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(9, 8);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(48, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Keyword";
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(627, 227);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 14;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(542, 227);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 13;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // gbVariables
            // 
            this.gbVariables.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.gbVariables.Controls.Add(this.btDel);
            this.gbVariables.Controls.Add(this.btDown);
            this.gbVariables.Controls.Add(this.btUp);
            this.gbVariables.Controls.Add(this.lbVariables);
            this.gbVariables.Location = new System.Drawing.Point(311, 12);
            this.gbVariables.Name = "gbVariables";
            this.gbVariables.Size = new System.Drawing.Size(391, 202);
            this.gbVariables.TabIndex = 15;
            this.gbVariables.TabStop = false;
            this.gbVariables.Text = "Variables";
            // 
            // btDel
            // 
            this.btDel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btDel.Enabled = false;
            this.btDel.Location = new System.Drawing.Point(310, 173);
            this.btDel.Name = "btDel";
            this.btDel.Size = new System.Drawing.Size(75, 23);
            this.btDel.TabIndex = 5;
            this.btDel.Text = "X";
            this.btDel.UseVisualStyleBackColor = true;
            this.btDel.Click += new System.EventHandler(this.btDel_Click);
            // 
            // btDown
            // 
            this.btDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btDown.Enabled = false;
            this.btDown.Location = new System.Drawing.Point(87, 173);
            this.btDown.Name = "btDown";
            this.btDown.Size = new System.Drawing.Size(75, 23);
            this.btDown.TabIndex = 4;
            this.btDown.Text = "\\/";
            this.btDown.UseVisualStyleBackColor = true;
            this.btDown.Click += new System.EventHandler(this.btDown_Click);
            // 
            // btUp
            // 
            this.btUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btUp.Enabled = false;
            this.btUp.Location = new System.Drawing.Point(6, 173);
            this.btUp.Name = "btUp";
            this.btUp.Size = new System.Drawing.Size(75, 23);
            this.btUp.TabIndex = 3;
            this.btUp.Text = "/\\";
            this.btUp.UseVisualStyleBackColor = true;
            this.btUp.Click += new System.EventHandler(this.btUp_Click);
            // 
            // lbVariables
            // 
            this.lbVariables.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbVariables.FormattingEnabled = true;
            this.lbVariables.Location = new System.Drawing.Point(6, 17);
            this.lbVariables.Name = "lbVariables";
            this.lbVariables.Size = new System.Drawing.Size(379, 147);
            this.lbVariables.TabIndex = 2;
            this.lbVariables.DoubleClick += new System.EventHandler(this.lbVariables_DoubleClick);
            this.lbVariables.SelectedValueChanged += new System.EventHandler(this.lbVariables_SelectedValueChanged);
            // 
            // UserTextDefinition
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(714, 262);
            this.Controls.Add(this.gbVariables);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.tbKeyword);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btTest);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tbUserText);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "UserTextDefinition";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "UserTextDefinition";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UserTextDefinition_FormClosing);
            this.gbVariables.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public UserText EditedUserText
        {
            get { return mUserText; }
            // Loads a user text into the controls. Its parts are appended to the text box in
            // order. Each append fires tbUserText_TextChanged, which adds empty definitions to
            // Variables while the text holds more matches than it has variables. The list box is
            // refilled afterwards.
            set
            {
                mUserText = value;
                tbKeyword.Text = mUserText.Keyword;
                foreach(UserTextPart utp in mUserText.TextParts)
                    tbUserText.Text += utp.Text;
                lbVariables.Items.Clear();
                foreach (VariableDefinition vd in mUserText.Variables)
                    lbVariables.Items.Add(vd);
            }
        }
        /// <summary>
        /// Cleared by a failed check in buttonOK_Click and read by FormClosing, which cancels one
        /// close and then sets it back to true.
        /// </summary>
        bool canClose = true;

        public UserTextDefinition(TouchEditProject project, UserTexts userTexts)
        {
            InitializeComponent();
            mProject = project;
            mUserTexts = userTexts;
            // Starts with an empty user text, so the dialog also serves to create a new one when
            // EditedUserText is never set.
            mUserText = new UserText();
            // Hidden, so btTest_Click can only run if the button is made visible elsewhere.
            btTest.Visible = false;
        }

        private void tbUserText_KeyUp(object sender, KeyEventArgs e)
        {
            TextSelected();
        }

        /// <summary>
        /// Runs after each key or mouse release. It finds the match under the caret and selects the
        /// matching list entry. A caret at the very end of the text clears the label instead.
        /// </summary>
        private void TextSelected()
        {
            if (tbUserText.SelectionStart < tbUserText.Text.Length)
            {
                int index = GetVariableIndex(tbUserText.Text, tbUserText.SelectionStart);

                if (index > -1)
                {
                    label1.Text = index + ". variable";
                    // Setting SelectedIndex raises SelectedValueChanged, which in turn selects the
                    // whole match in the text box.
                    lbVariables.SelectedIndex = index;
                }
                else
                {
                    label1.Text = "no variable";
                }
            }
            else
            {
                label1.Text = "";
            }
        }

        private void tbUserText_MouseUp(object sender, MouseEventArgs e)
        {
            TextSelected();
        }

        /// <summary>
        /// Returns the zero-based number of the match covering position, counting from the start of
        /// text. For example, with a match at Index 4 and Length 5, positions 4 to 8 give its
        /// number and position 9 does not. Returns -1 when no match covers the position.
        /// </summary>
        private int GetVariableIndex(string text, int position)
        {
            Regex reg = new Regex(UserText.RegexPattern);

            int i = 0;
            foreach (Match m in reg.Matches(text))
            {
                if (position >= m.Index &&
                    position < (m.Index + m.Length))
                {
                    return i;
                }
                i++;
            }
            return -1;
        }

        private void tbUserText_TextChanged(object sender, EventArgs e)
        {
            // Adds empty definitions until there is one per match. It never removes any, so
            // deleting a match from the text leaves surplus entries that only btDel removes.
            while (mUserText.Variables.Count < Regex.Matches(tbUserText.Text, UserText.RegexPattern).Count)
            {
                mUserText.Variables.Add(new VariableDefinition("", "", Guid.Empty, VariableDefinition.VariableRepresentation.Basic));
                // Rebuilt after every added entry so the list box matches Variables at once.
                InvalidateVariablesList();
            }
        }

        /// <summary>
        /// Rebuilding the list box clears its selection, so callers that move or delete entries set
        /// SelectedIndex again afterwards.
        /// </summary>
        private void InvalidateVariablesList()
        {
            lbVariables.Items.Clear();
            foreach (VariableDefinition vd in mUserText.Variables)
            {
                lbVariables.Items.Add(vd);
            }
        }

        
        private void lbVariables_DoubleClick(object sender, EventArgs e)
        {
            // The using block disposes the selector whether or not the user confirms it.
            using (BasicVariablesSelector bvs = new BasicVariablesSelector())
            {
                VariableDefinition vd = lbVariables.SelectedItem as VariableDefinition;
                if (vd != null)
                {
                    bvs.FillTreeView(mProject.VariableSelectorDialog.VariablesConnectionsContainer);
                    bvs.SelectVariable(vd);

                    // The combo box index and the VariableRepresentation value are cast into each
                    // other, so the combo's item order must follow the enum's order.
                    bvs.cmbType.SelectedIndex = (int)vd.Representation;

                    //mapped values
                    bvs.IntegerMask.Clear();
                    foreach (VariableDefinition.StateMask sm in vd.StateMappings)
                    {
                        bvs.IntegerMask.Add(new IntegerMask(sm.Value, sm.Text));
                    }

                    //Edit variable definition
                    if (bvs.ShowDialog() == DialogResult.OK)
                    {
                        VariableDescriptor vardesc = bvs.GetSelectedVariable();
                        if (vardesc != null)
                        {

                            // The new definition replaces the old one at the same index, so it
                            // stays tied to the same match. Its representation and state mappings
                            // come from the dialog, not from the old definition.
                            VariableDefinition new_vd = new VariableDefinition(vardesc.ConnectionString, vardesc.Name, vardesc.GUID, VariableDefinition.VariableRepresentation.Basic);
                            new_vd.StateMappings.Clear();
                            foreach (IntegerMask im in bvs.IntegerMask)
                            {
                                new_vd.StateMappings.Add(new VariableDefinition.StateMask(im.Value, im.Text));
                            }
                            new_vd.Representation = (VariableDefinition.VariableRepresentation)bvs.cmbType.SelectedIndex;

                            mUserText.Variables.RemoveAt(lbVariables.SelectedIndex);
                            mUserText.Variables.Insert(lbVariables.SelectedIndex, new_vd);
                            InvalidateVariablesList();
                        }
                    }
                }
            }
        }
        private void lbVariables_SelectedValueChanged(object sender, EventArgs e)
        {
            // An entry whose index is at or beyond the number of matches has no place in the text
            // and is the only kind X can delete. An entry that does have a match highlights it in
            // the text box instead. With 2 matches and 3 entries, for example, only index 2
            // enables X.
            MatchCollection mc = Regex.Matches(tbUserText.Text, UserText.RegexPattern);
            if (lbVariables.SelectedIndex > -1 &&
                lbVariables.SelectedIndex >= mc.Count)
            {
                btDel.Enabled = true;
            }
            else
            {
                btDel.Enabled = false;

                if (lbVariables.SelectedIndex > -1)
                {
                    Match m = mc[lbVariables.SelectedIndex];
                    if (m != null)
                    {
                        tbUserText.SelectionStart = m.Index;
                        tbUserText.SelectionLength = m.Length;
                    }
                }
            }

            // Up needs an entry above the selection and Down one below it.
            btUp.Enabled = lbVariables.SelectedIndex > 0;
            btDown.Enabled = lbVariables.SelectedIndex < lbVariables.Items.Count - 1;
        }
        private void btDel_Click(object sender, EventArgs e)
        {
            if (lbVariables.SelectedIndex > -1)
            {
                mUserText.Variables.RemoveAt(lbVariables.SelectedIndex);
                InvalidateVariablesList();
                // Selects the new last entry; on an empty list this is -1, which clears the
                // selection.
                lbVariables.SelectedIndex = lbVariables.Items.Count - 1;
            }
        }
        private void btUp_Click(object sender, EventArgs e)
        {
            VariableDefinition vd = lbVariables.SelectedItem as VariableDefinition;
            if (vd != null)
            {
                int index = lbVariables.SelectedIndex - 1;

                if (index >= 0)
                {
                    // Moves the entry one place earlier by taking it out and inserting it again.
                    // Reselecting it afterwards refreshes the button states.
                    mUserText.Variables.Remove(vd);
                    mUserText.Variables.Insert(index, vd);
                    InvalidateVariablesList();
                    lbVariables.SelectedIndex = index;
                }
            }
        }
        private void btDown_Click(object sender, EventArgs e)
        {
            VariableDefinition vd = lbVariables.SelectedItem as VariableDefinition;
            if (vd != null)
            {
                int index = lbVariables.SelectedIndex + 1;

                if (index < lbVariables.Items.Count)
                {
                    // Inserting at index after Remove moves the entry one place later, since
                    // removal shifts the following entries down: in [a,b,c], moving a gives [b,c]
                    // and then [b,a,c].
                    mUserText.Variables.Remove(vd);
                    mUserText.Variables.Insert(index, vd);
                    InvalidateVariablesList();
                    lbVariables.SelectedIndex = index;
                }
            }
        }

        /// <summary>
        /// Rebuilds TextParts from the text box. Each run of text between matches becomes an
        /// AutoText part, and each match becomes a Variable part carrying the format strings
        /// FormattingStringConfig derives from it. For example, a 20-character text with one match
        /// at Index 5 and Length 6 gives AutoText for characters 0–4, the Variable part, then
        /// AutoText for characters 11–19.
        /// </summary>
        private void ParseUserText()
        {
            MatchCollection mc = Regex.Matches(tbUserText.Text, UserText.RegexPattern);
            mUserText.TextParts.Clear();
            int position = 0;
            foreach (Match m in mc)
            {
                if (position < m.Index)
                {
                    mUserText.TextParts.Add(new UserTextPart(UserTextPart.PartType.AutoText, tbUserText.Text.Substring(position, m.Index - position), "", ""));
                    position = m.Index;
                }

                FormattingStringConfig fsc = new FormattingStringConfig(m.Value);
                mUserText.TextParts.Add(new UserTextPart(UserTextPart.PartType.Variable, m.Value, fsc.FormattingString, fsc.Resulting_C_FormattingString));

                position = m.Index + m.Length;
            }

            // Holds the text after the last match, or the whole text when there is no match.
            if (position < tbUserText.Text.Length)
            {
                mUserText.TextParts.Add(new UserTextPart(UserTextPart.PartType.AutoText, tbUserText.Text.Substring(position, tbUserText.Text.Length - position), "", ""));
            }
        }

        /// <summary>
        /// Any character above 0x7F, that is anything outside ASCII, counts here, so every
        /// non-ASCII keyword is refused, not just accented letters.
        /// </summary>
        private bool ContainsDiacritics(string text)
        {
            foreach (char ch in text.ToCharArray())
            {
                if (ch > 0x007F) // diacritics are out of this range
                    return true;
            }

            return false;
        }

        private void btTest_Click(object sender, EventArgs e)
        {//test
            // Lists every parsed part with its text, type and both format strings in one message
            // box.
            string report = "";
            ParseUserText();
            foreach (UserTextPart utp in mUserText.TextParts)
            {
                report += string.Format("|{0}| {1}| {2}| {3}\r\n", utp.Text, utp.TextPartType, utp.CSFormattingString, utp.CPPFormattingString);
            }
            MessageBox.Show(report);
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            ParseUserText();

            // The keyword counts as taken only when a different UserText holds it; finding the
            // edited text itself is allowed.
            if (mUserTexts != null && mUserTexts[tbKeyword.Text] != null && mUserTexts[tbKeyword.Text] != mUserText)
            {
                MessageBox.Show("Keyword is not unique, you have to change it.", "User text edit", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                canClose = false;
            }

            // All three checks run, so one OK click can show several warnings.
            if (ContainsDiacritics(tbKeyword.Text) == true)
            {
                MessageBox.Show("Keyword must not contain diacritical marks.", "User text edit", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                canClose = false;
            }

            // Trim ignores leading and trailing spaces, so only spaces inside the keyword are
            // refused.
            if (tbKeyword.Text.Trim().Contains(" "))
            {
                MessageBox.Show("Keyword must not contain spaces.", "User text edit", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                canClose = false;
            }

            // The keyword is stored only when every check passed; the parsed TextParts are kept in
            // either case.
            if (canClose == true)
            {
                mUserText.Keyword = tbKeyword.Text;
            }
        }

        /// <summary>
        /// buttonOK carries DialogResult.OK, so the form starts closing after its Click. A failed
        /// check cancels this one close and resets the flag, so Cancel or a later valid OK can
        /// close the form.
        /// </summary>
        private void UserTextDefinition_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (canClose == false)
            {
                e.Cancel = true;//return back to editing
                this.canClose = true;
            }
        }
    }
}
