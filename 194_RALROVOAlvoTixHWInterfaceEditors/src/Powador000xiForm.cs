/*
 * Edits the variable names and the device address for a KACO Powador 000xi device, using three
 * subsystem tabs with nine rows each. SetControls reads a CommunicationVariable array into the
 * tabs. It walks the read-only variable definitions that match this device type and maps each one
 * to three consecutive array entries, one per tab. GetControls uses the same filter and order to
 * write the text back as Name and to copy the device address into every entry's KACOHWAddress.
 * Controls are found by the composite names "tbValue{tab}_{row}" and "lbValue{tab}_{row}", so
 * designer names must keep that pattern. The four buttons add or strip a subsystem postfix or a
 * device-address prefix across all 27 text boxes.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.KACO;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.KACO.Editor;

namespace RALROVO.AlvoTix.HW.Interface.Editors.KACO
{
	public class Powador000xiForm : Form
	{
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Конструктор класса
		/// </summary>
		public Powador000xiForm()
		{
			//
			// Обязательный вызов для поддержки конструктора форм Windows.Forms
			//
			InitializeComponent();
		}

		/// <summary>
		/// Picks tab page subsystemNo - 1 by position, then finds the text box by name on that
		/// page; a missing name gives an empty string instead of failing.
		/// </summary>
		private string GetControlText(int subsystemNo, int variableIndex)
		{
			Control c = this.tcSubsytem.Controls[subsystemNo - 1].Controls[String.Format("tbValue{0}_{1}", subsystemNo, variableIndex)];

			if (c != null)
				return (c.Text);

			return (string.Empty);
		}

		/// <summary>
		/// The controlType argument chooses the "tb" or "lb" name prefix; any type other than
		/// TextBox or Label leaves c null, so nothing changes.
		/// </summary>
		private void SetControlText(int subsystemNo, int variableIndex, Type controlType, string text)
		{
			Control c = null;

			if (controlType == typeof(TextBox))
				c = this.tcSubsytem.Controls[subsystemNo - 1].Controls[String.Format("tbValue{0}_{1}", subsystemNo, variableIndex)];

			if (controlType == typeof(Label))
				c = this.tcSubsytem.Controls[subsystemNo - 1].Controls[String.Format("lbValue{0}_{1}", subsystemNo, variableIndex)];

			if (c != null)
				c.Text = text;
		}

		/// <summary>
		/// Загрузка данных с интерфейса
		/// </summary>
		/// <param name="variables"></param>
		internal void SetControls(CommunicationVariable[] variables)
		{
			// Контроллер
			if (variables[0] != null && variables[0].CommunicationParameters != null)
			{
				// The device address is read only from the first variable, while GetControls
				// writes it to every entry.
				var a = variables[0].CommunicationParameters as KACOHWAddress;
				udDeviceAddress.Value = (decimal)a.DeviceAddress;
			}

			// i is a 1-based count of matching definitions and names the row on each tab.
			int i = 0;

			for (int j = 0; j < KACOConstantsDefinition.VariableArray.Length; j++)
			{
				var p = KACOConstantsDefinition.VariableArray[j];

				// The bitwise test passes only when the definition's device type includes every
				// bit of POWADOR_000xi, and writable variables are skipped.
				if (((int)p.DeviceType & (int)KACODeviceType.POWADOR_000xi) == (int)KACODeviceType.POWADOR_000xi &&
					p.IsWritable == false)
				{
					i++;

					// Each tab has nine rows, so the loop stops at the tenth match.
					if (i > 9)
						break;

					// subsystem #1
					SetControlText(1, i, typeof(Label), p.ValueName);
					// Row i uses entries (i - 1) * 3 + 0..2: row 1 gives 0, 1 and 2, and row 9
					// gives 24, 25 and 26. The array therefore needs three entries per matched
					// row.
					SetControlText(1, i, typeof(TextBox), variables[(i - 1) * 3 + 0].Name);

					// subsystem #2
					SetControlText(2, i, typeof(Label), p.ValueName);
					SetControlText(2, i, typeof(TextBox), variables[(i - 1) * 3 + 1].Name);

					// subsystem #3
					SetControlText(3, i, typeof(Label), p.ValueName);
					SetControlText(3, i, typeof(TextBox), variables[(i - 1) * 3 + 2].Name);
				}
			}
		}

		/// <summary>
		/// Выгрузка данных из интерфеса
		/// </summary>
		/// <param name="variables"></param>
		internal void GetControls(CommunicationVariable[] variables)
		{
			int i = 0;

			for (int j = 0; j < KACOConstantsDefinition.VariableArray.Length; j++)
			{
				var p = KACOConstantsDefinition.VariableArray[j];

				if (((int)p.DeviceType & (int)KACODeviceType.POWADOR_000xi) == (int)KACODeviceType.POWADOR_000xi &&
					p.IsWritable == false)
				{
					// This filter and count must match SetControls exactly, or names would be
					// written back to different entries than they were read from.
					i++;

					if (i > 9)
						break;

					variables[(i - 1) * 3 + 0].Name = GetControlText(1, i);
					variables[(i - 1) * 3 + 1].Name = GetControlText(2, i);
					variables[(i - 1) * 3 + 2].Name = GetControlText(3, i);

					// Контроллер
					if (variables[(i - 1) * 3 + 0].CommunicationParameters != null)
					{
						var a1 = variables[(i - 1) * 3 + 0].CommunicationParameters as KACOHWAddress;
						a1.DeviceAddress = (byte)udDeviceAddress.Value;
					}

					if (variables[(i - 1) * 3 + 1].CommunicationParameters != null)
					{
						var a2 = variables[(i - 1) * 3 + 1].CommunicationParameters as KACOHWAddress;
						a2.DeviceAddress = (byte)udDeviceAddress.Value;
					}

					if (variables[(i - 1) * 3 + 2].CommunicationParameters != null)
					{
						var a3 = variables[(i - 1) * 3 + 2].CommunicationParameters as KACOHWAddress;
						a3.DeviceAddress = (byte)udDeviceAddress.Value;
					}
				}
			}
		}

		private void btAddSubsystemPostfix_Click(object sender, EventArgs e)
		{
			// Runs over all nine rows on all three tabs, including rows that SetControls left
			// untouched.
			for (int i = 1; i <= 9; i++)
			{
				for (int j = 1; j <= 3; j++)
				{
					string s = GetControlText(j, i);
					// Appends the tab number. For example, "Power" on tab 2 becomes "Power_2", and
					// a second click gives "Power_2_2".
					s = String.Format("{0}_{1}", s, j);
					SetControlText(j, i, typeof(TextBox), s);
				}
			}
		}

		private void btRemoveSubsytemPostfix_Click(object sender, EventArgs e)
		{
			for (int i = 1; i <= 9; i++)
			{
				for (int j = 1; j <= 3; j++)
				{
					string s = GetControlText(j, i);
					// Removes one trailing underscore with a single digit, so each click undoes
					// one postfix: "Power_2_2" becomes "Power_2". A name that ends in "_<digit>"
					// on its own is cut the same way.
					s = Regex.Replace(s, @"_\d{1}$", string.Empty);
					SetControlText(j, i, typeof(TextBox), s);
				}
			}
		}

		private void btAddDevicePrefix_Click(object sender, EventArgs e)
		{
			for (int i = 1; i <= 9; i++)
			{
				for (int j = 1; j <= 3; j++)
				{
					string s = GetControlText(j, i);
					// D2 pads the address to at least two digits: address 5 gives "05_Power", and
					// 100 gives "100_Power".
					s = String.Format("{0:D2}_{1}", (int)udDeviceAddress.Value, s);
					SetControlText(j, i, typeof(TextBox), s);
				}
			}
		}

		private void btRemoveDevicePrefix_Click(object sender, EventArgs e)
		{
			for (int i = 1; i <= 9; i++)
			{
				for (int j = 1; j <= 3; j++)
				{
					string s = GetControlText(j, i);
					// Strips one leading run of 1 to 3 digits plus an underscore. This covers
					// every prefix the spinner's range of 0 to 100 can produce, one prefix per
					// click.
					s = Regex.Replace(s, @"^(\d{1,3}_)", string.Empty);
					SetControlText(j, i, typeof(TextBox), s);
				}
			}
		}

		/// <summary>
		/// Disposes the designer's component container before the base form releases its controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tcSubsytem = new System.Windows.Forms.TabControl();
			this.tpSubsystem1 = new System.Windows.Forms.TabPage();
			this.lbValue1_9 = new System.Windows.Forms.Label();
			this.tbValue1_9 = new System.Windows.Forms.TextBox();
			this.tbValue1_3 = new System.Windows.Forms.TextBox();
			this.tbValue1_1 = new System.Windows.Forms.TextBox();
			this.lbValue1_1 = new System.Windows.Forms.Label();
			this.tbValue1_2 = new System.Windows.Forms.TextBox();
			this.lbValue1_2 = new System.Windows.Forms.Label();
			this.lbValue1_3 = new System.Windows.Forms.Label();
			this.tbValue1_4 = new System.Windows.Forms.TextBox();
			this.lbValue1_4 = new System.Windows.Forms.Label();
			this.tbValue1_5 = new System.Windows.Forms.TextBox();
			this.lbValue1_8 = new System.Windows.Forms.Label();
			this.lbValue1_5 = new System.Windows.Forms.Label();
			this.tbValue1_8 = new System.Windows.Forms.TextBox();
			this.tbValue1_6 = new System.Windows.Forms.TextBox();
			this.lbValue1_7 = new System.Windows.Forms.Label();
			this.lbValue1_6 = new System.Windows.Forms.Label();
			this.tbValue1_7 = new System.Windows.Forms.TextBox();
			this.tpSubsystem2 = new System.Windows.Forms.TabPage();
			this.lbValue2_9 = new System.Windows.Forms.Label();
			this.tbValue2_9 = new System.Windows.Forms.TextBox();
			this.tbValue2_3 = new System.Windows.Forms.TextBox();
			this.tbValue2_1 = new System.Windows.Forms.TextBox();
			this.lbValue2_1 = new System.Windows.Forms.Label();
			this.tbValue2_2 = new System.Windows.Forms.TextBox();
			this.lbValue2_2 = new System.Windows.Forms.Label();
			this.lbValue2_3 = new System.Windows.Forms.Label();
			this.tbValue2_4 = new System.Windows.Forms.TextBox();
			this.lbValue2_4 = new System.Windows.Forms.Label();
			this.tbValue2_5 = new System.Windows.Forms.TextBox();
			this.lbValue2_8 = new System.Windows.Forms.Label();
			this.lbValue2_5 = new System.Windows.Forms.Label();
			this.tbValue2_8 = new System.Windows.Forms.TextBox();
			this.tbValue2_6 = new System.Windows.Forms.TextBox();
			this.lbValue2_7 = new System.Windows.Forms.Label();
			this.lbValue2_6 = new System.Windows.Forms.Label();
			this.tbValue2_7 = new System.Windows.Forms.TextBox();
			this.tpSubsystem3 = new System.Windows.Forms.TabPage();
			this.lbValue3_9 = new System.Windows.Forms.Label();
			this.tbValue3_9 = new System.Windows.Forms.TextBox();
			this.tbValue3_3 = new System.Windows.Forms.TextBox();
			this.tbValue3_1 = new System.Windows.Forms.TextBox();
			this.lbValue3_1 = new System.Windows.Forms.Label();
			this.tbValue3_2 = new System.Windows.Forms.TextBox();
			this.lbValue3_2 = new System.Windows.Forms.Label();
			this.lbValue3_3 = new System.Windows.Forms.Label();
			this.tbValue3_4 = new System.Windows.Forms.TextBox();
			this.lbValue3_4 = new System.Windows.Forms.Label();
			this.tbValue3_5 = new System.Windows.Forms.TextBox();
			this.lbValue3_8 = new System.Windows.Forms.Label();
			this.lbValue3_5 = new System.Windows.Forms.Label();
			this.tbValue3_8 = new System.Windows.Forms.TextBox();
			this.tbValue3_6 = new System.Windows.Forms.TextBox();
			this.lbValue3_7 = new System.Windows.Forms.Label();
			this.lbValue3_6 = new System.Windows.Forms.Label();
			this.tbValue3_7 = new System.Windows.Forms.TextBox();
			this.btCancel = new System.Windows.Forms.Button();
			this.btOK = new System.Windows.Forms.Button();
			this.udDeviceAddress = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.btAddSubsystemPostfix = new System.Windows.Forms.Button();
			this.btAddDevicePrefix = new System.Windows.Forms.Button();
			this.btRemoveSubsytemPostfix = new System.Windows.Forms.Button();
			this.btRemoveDevicePrefix = new System.Windows.Forms.Button();
			this.tcSubsytem.SuspendLayout();
			this.tpSubsystem1.SuspendLayout();
			this.tpSubsystem2.SuspendLayout();
			this.tpSubsystem3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.udDeviceAddress)).BeginInit();
			this.SuspendLayout();
			// 
			// tcSubsytem
			// 
			this.tcSubsytem.Controls.Add(this.tpSubsystem1);
			this.tcSubsytem.Controls.Add(this.tpSubsystem2);
			this.tcSubsytem.Controls.Add(this.tpSubsystem3);
			this.tcSubsytem.Location = new System.Drawing.Point(26, 81);
			this.tcSubsytem.Name = "tcSubsytem";
			this.tcSubsytem.SelectedIndex = 0;
			this.tcSubsytem.Size = new System.Drawing.Size(494, 299);
			this.tcSubsytem.TabIndex = 0;
			// 
			// tpSubsystem1
			// 
			this.tpSubsystem1.Controls.Add(this.lbValue1_9);
			this.tpSubsystem1.Controls.Add(this.tbValue1_9);
			this.tpSubsystem1.Controls.Add(this.tbValue1_3);
			this.tpSubsystem1.Controls.Add(this.tbValue1_1);
			this.tpSubsystem1.Controls.Add(this.lbValue1_1);
			this.tpSubsystem1.Controls.Add(this.tbValue1_2);
			this.tpSubsystem1.Controls.Add(this.lbValue1_2);
			this.tpSubsystem1.Controls.Add(this.lbValue1_3);
			this.tpSubsystem1.Controls.Add(this.tbValue1_4);
			this.tpSubsystem1.Controls.Add(this.lbValue1_4);
			this.tpSubsystem1.Controls.Add(this.tbValue1_5);
			this.tpSubsystem1.Controls.Add(this.lbValue1_8);
			this.tpSubsystem1.Controls.Add(this.lbValue1_5);
			this.tpSubsystem1.Controls.Add(this.tbValue1_8);
			this.tpSubsystem1.Controls.Add(this.tbValue1_6);
			this.tpSubsystem1.Controls.Add(this.lbValue1_7);
			this.tpSubsystem1.Controls.Add(this.lbValue1_6);
			this.tpSubsystem1.Controls.Add(this.tbValue1_7);
			this.tpSubsystem1.Location = new System.Drawing.Point(4, 22);
			this.tpSubsystem1.Name = "tpSubsystem1";
			this.tpSubsystem1.Padding = new System.Windows.Forms.Padding(3);
			this.tpSubsystem1.Size = new System.Drawing.Size(486, 273);
			this.tpSubsystem1.TabIndex = 0;
			this.tpSubsystem1.Text = "Subsystem1";
			this.tpSubsystem1.UseVisualStyleBackColor = true;
			// 
			// lbValue1_9
			// 
			this.lbValue1_9.AutoSize = true;
			this.lbValue1_9.Location = new System.Drawing.Point(9, 235);
			this.lbValue1_9.Name = "lbValue1_9";
			this.lbValue1_9.Size = new System.Drawing.Size(43, 13);
			this.lbValue1_9.TabIndex = 61;
			this.lbValue1_9.Text = "Value 9";
			// 
			// tbValue1_9
			// 
			this.tbValue1_9.Location = new System.Drawing.Point(254, 232);
			this.tbValue1_9.Name = "tbValue1_9";
			this.tbValue1_9.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_9.TabIndex = 13;
			// 
			// tbValue1_3
			// 
			this.tbValue1_3.Location = new System.Drawing.Point(254, 76);
			this.tbValue1_3.Name = "tbValue1_3";
			this.tbValue1_3.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_3.TabIndex = 7;
			// 
			// tbValue1_1
			// 
			this.tbValue1_1.Location = new System.Drawing.Point(254, 24);
			this.tbValue1_1.Name = "tbValue1_1";
			this.tbValue1_1.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_1.TabIndex = 5;
			// 
			// lbValue1_1
			// 
			this.lbValue1_1.AutoSize = true;
			this.lbValue1_1.Location = new System.Drawing.Point(9, 27);
			this.lbValue1_1.Name = "lbValue1_1";
			this.lbValue1_1.Size = new System.Drawing.Size(43, 13);
			this.lbValue1_1.TabIndex = 45;
			this.lbValue1_1.Text = "Value 1";
			// 
			// tbValue1_2
			// 
			this.tbValue1_2.Location = new System.Drawing.Point(254, 50);
			this.tbValue1_2.Name = "tbValue1_2";
			this.tbValue1_2.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_2.TabIndex = 6;
			// 
			// lbValue1_2
			// 
			this.lbValue1_2.AutoSize = true;
			this.lbValue1_2.Location = new System.Drawing.Point(9, 53);
			this.lbValue1_2.Name = "lbValue1_2";
			this.lbValue1_2.Size = new System.Drawing.Size(43, 13);
			this.lbValue1_2.TabIndex = 47;
			this.lbValue1_2.Text = "Value 2";
			// 
			// lbValue1_3
			// 
			this.lbValue1_3.AutoSize = true;
			this.lbValue1_3.Location = new System.Drawing.Point(9, 79);
			this.lbValue1_3.Name = "lbValue1_3";
			this.lbValue1_3.Size = new System.Drawing.Size(43, 13);
			this.lbValue1_3.TabIndex = 49;
			this.lbValue1_3.Text = "Value 3";
			// 
			// tbValue1_4
			// 
			this.tbValue1_4.Location = new System.Drawing.Point(254, 102);
			this.tbValue1_4.Name = "tbValue1_4";
			this.tbValue1_4.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_4.TabIndex = 8;
			// 
			// lbValue1_4
			// 
			this.lbValue1_4.AutoSize = true;
			this.lbValue1_4.Location = new System.Drawing.Point(9, 105);
			this.lbValue1_4.Name = "lbValue1_4";
			this.lbValue1_4.Size = new System.Drawing.Size(43, 13);
			this.lbValue1_4.TabIndex = 51;
			this.lbValue1_4.Text = "Value 4";
			// 
			// tbValue1_5
			// 
			this.tbValue1_5.Location = new System.Drawing.Point(254, 128);
			this.tbValue1_5.Name = "tbValue1_5";
			this.tbValue1_5.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_5.TabIndex = 9;
			// 
			// lbValue1_8
			// 
			this.lbValue1_8.AutoSize = true;
			this.lbValue1_8.Location = new System.Drawing.Point(9, 209);
			this.lbValue1_8.Name = "lbValue1_8";
			this.lbValue1_8.Size = new System.Drawing.Size(43, 13);
			this.lbValue1_8.TabIndex = 59;
			this.lbValue1_8.Text = "Value 8";
			// 
			// lbValue1_5
			// 
			this.lbValue1_5.AutoSize = true;
			this.lbValue1_5.Location = new System.Drawing.Point(9, 131);
			this.lbValue1_5.Name = "lbValue1_5";
			this.lbValue1_5.Size = new System.Drawing.Size(43, 13);
			this.lbValue1_5.TabIndex = 53;
			this.lbValue1_5.Text = "Value 5";
			// 
			// tbValue1_8
			// 
			this.tbValue1_8.Location = new System.Drawing.Point(254, 206);
			this.tbValue1_8.Name = "tbValue1_8";
			this.tbValue1_8.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_8.TabIndex = 12;
			// 
			// tbValue1_6
			// 
			this.tbValue1_6.Location = new System.Drawing.Point(254, 154);
			this.tbValue1_6.Name = "tbValue1_6";
			this.tbValue1_6.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_6.TabIndex = 10;
			// 
			// lbValue1_7
			// 
			this.lbValue1_7.AutoSize = true;
			this.lbValue1_7.Location = new System.Drawing.Point(9, 183);
			this.lbValue1_7.Name = "lbValue1_7";
			this.lbValue1_7.Size = new System.Drawing.Size(43, 13);
			this.lbValue1_7.TabIndex = 57;
			this.lbValue1_7.Text = "Value 7";
			// 
			// lbValue1_6
			// 
			this.lbValue1_6.AutoSize = true;
			this.lbValue1_6.Location = new System.Drawing.Point(9, 157);
			this.lbValue1_6.Name = "lbValue1_6";
			this.lbValue1_6.Size = new System.Drawing.Size(43, 13);
			this.lbValue1_6.TabIndex = 55;
			this.lbValue1_6.Text = "Value 6";
			// 
			// tbValue1_7
			// 
			this.tbValue1_7.Location = new System.Drawing.Point(254, 180);
			this.tbValue1_7.Name = "tbValue1_7";
			this.tbValue1_7.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_7.TabIndex = 11;
			// 
			// tpSubsystem2
			// 
			this.tpSubsystem2.Controls.Add(this.lbValue2_9);
			this.tpSubsystem2.Controls.Add(this.tbValue2_9);
			this.tpSubsystem2.Controls.Add(this.tbValue2_3);
			this.tpSubsystem2.Controls.Add(this.tbValue2_1);
			this.tpSubsystem2.Controls.Add(this.lbValue2_1);
			this.tpSubsystem2.Controls.Add(this.tbValue2_2);
			this.tpSubsystem2.Controls.Add(this.lbValue2_2);
			this.tpSubsystem2.Controls.Add(this.lbValue2_3);
			this.tpSubsystem2.Controls.Add(this.tbValue2_4);
			this.tpSubsystem2.Controls.Add(this.lbValue2_4);
			this.tpSubsystem2.Controls.Add(this.tbValue2_5);
			this.tpSubsystem2.Controls.Add(this.lbValue2_8);
			this.tpSubsystem2.Controls.Add(this.lbValue2_5);
			this.tpSubsystem2.Controls.Add(this.tbValue2_8);
			this.tpSubsystem2.Controls.Add(this.tbValue2_6);
			this.tpSubsystem2.Controls.Add(this.lbValue2_7);
			this.tpSubsystem2.Controls.Add(this.lbValue2_6);
			this.tpSubsystem2.Controls.Add(this.tbValue2_7);
			this.tpSubsystem2.Location = new System.Drawing.Point(4, 22);
			this.tpSubsystem2.Name = "tpSubsystem2";
			this.tpSubsystem2.Padding = new System.Windows.Forms.Padding(3);
			this.tpSubsystem2.Size = new System.Drawing.Size(486, 273);
			this.tpSubsystem2.TabIndex = 1;
			this.tpSubsystem2.Text = "Subsystem 2";
			this.tpSubsystem2.UseVisualStyleBackColor = true;
			// 
			// lbValue2_9
			// 
			this.lbValue2_9.AutoSize = true;
			this.lbValue2_9.Location = new System.Drawing.Point(9, 235);
			this.lbValue2_9.Name = "lbValue2_9";
			this.lbValue2_9.Size = new System.Drawing.Size(43, 13);
			this.lbValue2_9.TabIndex = 59;
			this.lbValue2_9.Text = "Value 9";
			// 
			// tbValue2_9
			// 
			this.tbValue2_9.Location = new System.Drawing.Point(254, 232);
			this.tbValue2_9.Name = "tbValue2_9";
			this.tbValue2_9.Size = new System.Drawing.Size(220, 20);
			this.tbValue2_9.TabIndex = 58;
			// 
			// tbValue2_3
			// 
			this.tbValue2_3.Location = new System.Drawing.Point(254, 76);
			this.tbValue2_3.Name = "tbValue2_3";
			this.tbValue2_3.Size = new System.Drawing.Size(220, 20);
			this.tbValue2_3.TabIndex = 46;
			// 
			// tbValue2_1
			// 
			this.tbValue2_1.Location = new System.Drawing.Point(254, 24);
			this.tbValue2_1.Name = "tbValue2_1";
			this.tbValue2_1.Size = new System.Drawing.Size(220, 20);
			this.tbValue2_1.TabIndex = 42;
			// 
			// lbValue2_1
			// 
			this.lbValue2_1.AutoSize = true;
			this.lbValue2_1.Location = new System.Drawing.Point(9, 27);
			this.lbValue2_1.Name = "lbValue2_1";
			this.lbValue2_1.Size = new System.Drawing.Size(43, 13);
			this.lbValue2_1.TabIndex = 43;
			this.lbValue2_1.Text = "Value 1";
			// 
			// tbValue2_2
			// 
			this.tbValue2_2.Location = new System.Drawing.Point(254, 50);
			this.tbValue2_2.Name = "tbValue2_2";
			this.tbValue2_2.Size = new System.Drawing.Size(220, 20);
			this.tbValue2_2.TabIndex = 44;
			// 
			// lbValue2_2
			// 
			this.lbValue2_2.AutoSize = true;
			this.lbValue2_2.Location = new System.Drawing.Point(9, 53);
			this.lbValue2_2.Name = "lbValue2_2";
			this.lbValue2_2.Size = new System.Drawing.Size(43, 13);
			this.lbValue2_2.TabIndex = 45;
			this.lbValue2_2.Text = "Value 2";
			// 
			// lbValue2_3
			// 
			this.lbValue2_3.AutoSize = true;
			this.lbValue2_3.Location = new System.Drawing.Point(9, 79);
			this.lbValue2_3.Name = "lbValue2_3";
			this.lbValue2_3.Size = new System.Drawing.Size(43, 13);
			this.lbValue2_3.TabIndex = 47;
			this.lbValue2_3.Text = "Value 3";
			// 
			// tbValue2_4
			// 
			this.tbValue2_4.Location = new System.Drawing.Point(254, 102);
			this.tbValue2_4.Name = "tbValue2_4";
			this.tbValue2_4.Size = new System.Drawing.Size(220, 20);
			this.tbValue2_4.TabIndex = 48;
			// 
			// lbValue2_4
			// 
			this.lbValue2_4.AutoSize = true;
			this.lbValue2_4.Location = new System.Drawing.Point(9, 105);
			this.lbValue2_4.Name = "lbValue2_4";
			this.lbValue2_4.Size = new System.Drawing.Size(43, 13);
			this.lbValue2_4.TabIndex = 49;
			this.lbValue2_4.Text = "Value 4";
			// 
			// tbValue2_5
			// 
			this.tbValue2_5.Location = new System.Drawing.Point(254, 128);
			this.tbValue2_5.Name = "tbValue2_5";
			this.tbValue2_5.Size = new System.Drawing.Size(220, 20);
			this.tbValue2_5.TabIndex = 50;
			// 
			// lbValue2_8
			// 
			this.lbValue2_8.AutoSize = true;
			this.lbValue2_8.Location = new System.Drawing.Point(9, 209);
			this.lbValue2_8.Name = "lbValue2_8";
			this.lbValue2_8.Size = new System.Drawing.Size(43, 13);
			this.lbValue2_8.TabIndex = 57;
			this.lbValue2_8.Text = "Value 8";
			// 
			// lbValue2_5
			// 
			this.lbValue2_5.AutoSize = true;
			this.lbValue2_5.Location = new System.Drawing.Point(9, 131);
			this.lbValue2_5.Name = "lbValue2_5";
			this.lbValue2_5.Size = new System.Drawing.Size(43, 13);
			this.lbValue2_5.TabIndex = 51;
			this.lbValue2_5.Text = "Value 5";
			// 
			// tbValue2_8
			// 
			this.tbValue2_8.Location = new System.Drawing.Point(254, 206);
			this.tbValue2_8.Name = "tbValue2_8";
			this.tbValue2_8.Size = new System.Drawing.Size(220, 20);
			this.tbValue2_8.TabIndex = 56;
			// 
			// tbValue2_6
			// 
			this.tbValue2_6.Location = new System.Drawing.Point(254, 154);
			this.tbValue2_6.Name = "tbValue2_6";
			this.tbValue2_6.Size = new System.Drawing.Size(220, 20);
			this.tbValue2_6.TabIndex = 52;
			// 
			// lbValue2_7
			// 
			this.lbValue2_7.AutoSize = true;
			this.lbValue2_7.Location = new System.Drawing.Point(9, 183);
			this.lbValue2_7.Name = "lbValue2_7";
			this.lbValue2_7.Size = new System.Drawing.Size(43, 13);
			this.lbValue2_7.TabIndex = 55;
			this.lbValue2_7.Text = "Value 7";
			// 
			// lbValue2_6
			// 
			this.lbValue2_6.AutoSize = true;
			this.lbValue2_6.Location = new System.Drawing.Point(9, 157);
			this.lbValue2_6.Name = "lbValue2_6";
			this.lbValue2_6.Size = new System.Drawing.Size(43, 13);
			this.lbValue2_6.TabIndex = 53;
			this.lbValue2_6.Text = "Value 6";
			// 
			// tbValue2_7
			// 
			this.tbValue2_7.Location = new System.Drawing.Point(254, 180);
			this.tbValue2_7.Name = "tbValue2_7";
			this.tbValue2_7.Size = new System.Drawing.Size(220, 20);
			this.tbValue2_7.TabIndex = 54;
			// 
			// tpSubsystem3
			// 
			this.tpSubsystem3.Controls.Add(this.lbValue3_9);
			this.tpSubsystem3.Controls.Add(this.tbValue3_9);
			this.tpSubsystem3.Controls.Add(this.tbValue3_3);
			this.tpSubsystem3.Controls.Add(this.tbValue3_1);
			this.tpSubsystem3.Controls.Add(this.lbValue3_1);
			this.tpSubsystem3.Controls.Add(this.tbValue3_2);
			this.tpSubsystem3.Controls.Add(this.lbValue3_2);
			this.tpSubsystem3.Controls.Add(this.lbValue3_3);
			this.tpSubsystem3.Controls.Add(this.tbValue3_4);
			this.tpSubsystem3.Controls.Add(this.lbValue3_4);
			this.tpSubsystem3.Controls.Add(this.tbValue3_5);
			this.tpSubsystem3.Controls.Add(this.lbValue3_8);
			this.tpSubsystem3.Controls.Add(this.lbValue3_5);
			this.tpSubsystem3.Controls.Add(this.tbValue3_8);
			this.tpSubsystem3.Controls.Add(this.tbValue3_6);
			this.tpSubsystem3.Controls.Add(this.lbValue3_7);
			this.tpSubsystem3.Controls.Add(this.lbValue3_6);
			this.tpSubsystem3.Controls.Add(this.tbValue3_7);
			this.tpSubsystem3.Location = new System.Drawing.Point(4, 22);
			this.tpSubsystem3.Name = "tpSubsystem3";
			this.tpSubsystem3.Size = new System.Drawing.Size(486, 273);
			this.tpSubsystem3.TabIndex = 2;
			this.tpSubsystem3.Text = "Subsystem 3";
			this.tpSubsystem3.UseVisualStyleBackColor = true;
			// 
			// lbValue3_9
			// 
			this.lbValue3_9.AutoSize = true;
			this.lbValue3_9.Location = new System.Drawing.Point(9, 235);
			this.lbValue3_9.Name = "lbValue3_9";
			this.lbValue3_9.Size = new System.Drawing.Size(43, 13);
			this.lbValue3_9.TabIndex = 59;
			this.lbValue3_9.Text = "Value 9";
			// 
			// tbValue3_9
			// 
			this.tbValue3_9.Location = new System.Drawing.Point(254, 232);
			this.tbValue3_9.Name = "tbValue3_9";
			this.tbValue3_9.Size = new System.Drawing.Size(220, 20);
			this.tbValue3_9.TabIndex = 58;
			// 
			// tbValue3_3
			// 
			this.tbValue3_3.Location = new System.Drawing.Point(254, 76);
			this.tbValue3_3.Name = "tbValue3_3";
			this.tbValue3_3.Size = new System.Drawing.Size(220, 20);
			this.tbValue3_3.TabIndex = 46;
			// 
			// tbValue3_1
			// 
			this.tbValue3_1.Location = new System.Drawing.Point(254, 24);
			this.tbValue3_1.Name = "tbValue3_1";
			this.tbValue3_1.Size = new System.Drawing.Size(220, 20);
			this.tbValue3_1.TabIndex = 42;
			// 
			// lbValue3_1
			// 
			this.lbValue3_1.AutoSize = true;
			this.lbValue3_1.Location = new System.Drawing.Point(9, 27);
			this.lbValue3_1.Name = "lbValue3_1";
			this.lbValue3_1.Size = new System.Drawing.Size(43, 13);
			this.lbValue3_1.TabIndex = 43;
			this.lbValue3_1.Text = "Value 1";
			// 
			// tbValue3_2
			// 
			this.tbValue3_2.Location = new System.Drawing.Point(254, 50);
			this.tbValue3_2.Name = "tbValue3_2";
			this.tbValue3_2.Size = new System.Drawing.Size(220, 20);
			this.tbValue3_2.TabIndex = 44;
			// 
			// lbValue3_2
			// 
			this.lbValue3_2.AutoSize = true;
			this.lbValue3_2.Location = new System.Drawing.Point(9, 53);
			this.lbValue3_2.Name = "lbValue3_2";
			this.lbValue3_2.Size = new System.Drawing.Size(43, 13);
			this.lbValue3_2.TabIndex = 45;
			this.lbValue3_2.Text = "Value 2";
			// 
			// lbValue3_3
			// 
			this.lbValue3_3.AutoSize = true;
			this.lbValue3_3.Location = new System.Drawing.Point(9, 79);
			this.lbValue3_3.Name = "lbValue3_3";
			this.lbValue3_3.Size = new System.Drawing.Size(43, 13);
			this.lbValue3_3.TabIndex = 47;
			this.lbValue3_3.Text = "Value 3";
			// 
			// tbValue3_4
			// 
			this.tbValue3_4.Location = new System.Drawing.Point(254, 102);
			this.tbValue3_4.Name = "tbValue3_4";
			this.tbValue3_4.Size = new System.Drawing.Size(220, 20);
			this.tbValue3_4.TabIndex = 48;
			// 
			// lbValue3_4
			// 
			this.lbValue3_4.AutoSize = true;
			this.lbValue3_4.Location = new System.Drawing.Point(9, 105);
			this.lbValue3_4.Name = "lbValue3_4";
			this.lbValue3_4.Size = new System.Drawing.Size(43, 13);
			this.lbValue3_4.TabIndex = 49;
			this.lbValue3_4.Text = "Value 4";
			// 
			// tbValue3_5
			// 
			this.tbValue3_5.Location = new System.Drawing.Point(254, 128);
			this.tbValue3_5.Name = "tbValue3_5";
			this.tbValue3_5.Size = new System.Drawing.Size(220, 20);
			this.tbValue3_5.TabIndex = 50;
			// 
			// lbValue3_8
			// 
			this.lbValue3_8.AutoSize = true;
			this.lbValue3_8.Location = new System.Drawing.Point(9, 209);
			this.lbValue3_8.Name = "lbValue3_8";
			this.lbValue3_8.Size = new System.Drawing.Size(43, 13);
			this.lbValue3_8.TabIndex = 57;
			this.lbValue3_8.Text = "Value 8";
			// 
			// lbValue3_5
			// 
			this.lbValue3_5.AutoSize = true;
			this.lbValue3_5.Location = new System.Drawing.Point(9, 131);
			this.lbValue3_5.Name = "lbValue3_5";
			this.lbValue3_5.Size = new System.Drawing.Size(43, 13);
			this.lbValue3_5.TabIndex = 51;
			this.lbValue3_5.Text = "Value 5";
			// 
			// tbValue3_8
			// 
			this.tbValue3_8.Location = new System.Drawing.Point(254, 206);
			this.tbValue3_8.Name = "tbValue3_8";
			this.tbValue3_8.Size = new System.Drawing.Size(220, 20);
			this.tbValue3_8.TabIndex = 56;
			// 
			// tbValue3_6
			// 
			this.tbValue3_6.Location = new System.Drawing.Point(254, 154);
			this.tbValue3_6.Name = "tbValue3_6";
			this.tbValue3_6.Size = new System.Drawing.Size(220, 20);
			this.tbValue3_6.TabIndex = 52;
			// 
			// lbValue3_7
			// 
			this.lbValue3_7.AutoSize = true;
			this.lbValue3_7.Location = new System.Drawing.Point(9, 183);
			this.lbValue3_7.Name = "lbValue3_7";
			this.lbValue3_7.Size = new System.Drawing.Size(43, 13);
			this.lbValue3_7.TabIndex = 55;
			this.lbValue3_7.Text = "Value 7";
			// 
			// lbValue3_6
			// 
			this.lbValue3_6.AutoSize = true;
			this.lbValue3_6.Location = new System.Drawing.Point(9, 157);
			this.lbValue3_6.Name = "lbValue3_6";
			this.lbValue3_6.Size = new System.Drawing.Size(43, 13);
			this.lbValue3_6.TabIndex = 53;
			this.lbValue3_6.Text = "Value 6";
			// 
			// tbValue3_7
			// 
			this.tbValue3_7.Location = new System.Drawing.Point(254, 180);
			this.tbValue3_7.Name = "tbValue3_7";
			this.tbValue3_7.Size = new System.Drawing.Size(220, 20);
			this.tbValue3_7.TabIndex = 54;
			// 
			// btCancel
			// 
			this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(445, 398);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(75, 23);
			this.btCancel.TabIndex = 15;
			this.btCancel.Text = "Cancel";
			// 
			// btOK
			// 
			this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btOK.Location = new System.Drawing.Point(361, 398);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(75, 23);
			this.btOK.TabIndex = 14;
			this.btOK.Text = "OK";
			// 
			// udDeviceAddress
			// 
			this.udDeviceAddress.Location = new System.Drawing.Point(132, 15);
			this.udDeviceAddress.Name = "udDeviceAddress";
			this.udDeviceAddress.Size = new System.Drawing.Size(42, 20);
			this.udDeviceAddress.TabIndex = 0;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(44, 17);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(82, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Device Address";
			// 
			// btAddSubsystemPostfix
			// 
			this.btAddSubsystemPostfix.Location = new System.Drawing.Point(193, 13);
			this.btAddSubsystemPostfix.Name = "btAddSubsystemPostfix";
			this.btAddSubsystemPostfix.Size = new System.Drawing.Size(144, 23);
			this.btAddSubsystemPostfix.TabIndex = 1;
			this.btAddSubsystemPostfix.Text = "Add subsytem postfix";
			this.btAddSubsystemPostfix.UseVisualStyleBackColor = true;
			this.btAddSubsystemPostfix.Click += new System.EventHandler(this.btAddSubsystemPostfix_Click);
			// 
			// btAddDevicePrefix
			// 
			this.btAddDevicePrefix.Location = new System.Drawing.Point(193, 42);
			this.btAddDevicePrefix.Name = "btAddDevicePrefix";
			this.btAddDevicePrefix.Size = new System.Drawing.Size(144, 23);
			this.btAddDevicePrefix.TabIndex = 3;
			this.btAddDevicePrefix.Text = "Add device prefix";
			this.btAddDevicePrefix.UseVisualStyleBackColor = true;
			this.btAddDevicePrefix.Click += new System.EventHandler(this.btAddDevicePrefix_Click);
			// 
			// btRemoveSubsytemPostfix
			// 
			this.btRemoveSubsytemPostfix.Location = new System.Drawing.Point(343, 13);
			this.btRemoveSubsytemPostfix.Name = "btRemoveSubsytemPostfix";
			this.btRemoveSubsytemPostfix.Size = new System.Drawing.Size(144, 23);
			this.btRemoveSubsytemPostfix.TabIndex = 2;
			this.btRemoveSubsytemPostfix.Text = "Remove subsytem postfix";
			this.btRemoveSubsytemPostfix.UseVisualStyleBackColor = true;
			this.btRemoveSubsytemPostfix.Click += new System.EventHandler(this.btRemoveSubsytemPostfix_Click);
			// 
			// btRemoveDevicePrefix
			// 
			this.btRemoveDevicePrefix.Location = new System.Drawing.Point(343, 42);
			this.btRemoveDevicePrefix.Name = "btRemoveDevicePrefix";
			this.btRemoveDevicePrefix.Size = new System.Drawing.Size(144, 23);
			this.btRemoveDevicePrefix.TabIndex = 4;
			this.btRemoveDevicePrefix.Text = "Remove device prefix";
			this.btRemoveDevicePrefix.UseVisualStyleBackColor = true;
			this.btRemoveDevicePrefix.Click += new System.EventHandler(this.btRemoveDevicePrefix_Click);
			// 
			// Powador000xiForm
			// 
			this.AcceptButton = this.btOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(536, 433);
			this.Controls.Add(this.btRemoveDevicePrefix);
			this.Controls.Add(this.btRemoveSubsytemPostfix);
			this.Controls.Add(this.btAddDevicePrefix);
			this.Controls.Add(this.btAddSubsystemPostfix);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.udDeviceAddress);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOK);
			this.Controls.Add(this.tcSubsytem);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Powador000xiForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Powador 000xi configuration";
			this.tcSubsytem.ResumeLayout(false);
			this.tpSubsystem1.ResumeLayout(false);
			this.tpSubsystem1.PerformLayout();
			this.tpSubsystem2.ResumeLayout(false);
			this.tpSubsystem2.PerformLayout();
			this.tpSubsystem3.ResumeLayout(false);
			this.tpSubsystem3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.udDeviceAddress)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Subsystem numbers come from the position of each page in this tab control, so
		/// tpSubsystem1, tpSubsystem2 and tpSubsystem3 must stay in that order.
		/// </summary>
		private System.Windows.Forms.TabControl tcSubsytem;
		private System.Windows.Forms.TabPage tpSubsystem1;
		private System.Windows.Forms.TabPage tpSubsystem2;
		private System.Windows.Forms.TabPage tpSubsystem3;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Button btOK;
		/// <summary>
		/// Both GetControls and the device-prefix button read this spinner.
		/// </summary>
		private System.Windows.Forms.NumericUpDown udDeviceAddress;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btAddSubsystemPostfix;
		private System.Windows.Forms.Button btAddDevicePrefix;
		private System.Windows.Forms.Label lbValue1_9;
		private System.Windows.Forms.TextBox tbValue1_9;
		private System.Windows.Forms.TextBox tbValue1_3;
		private System.Windows.Forms.TextBox tbValue1_1;
		private System.Windows.Forms.Label lbValue1_1;
		private System.Windows.Forms.TextBox tbValue1_2;
		private System.Windows.Forms.Label lbValue1_2;
		private System.Windows.Forms.Label lbValue1_3;
		private System.Windows.Forms.TextBox tbValue1_4;
		private System.Windows.Forms.Label lbValue1_4;
		private System.Windows.Forms.TextBox tbValue1_5;
		private System.Windows.Forms.Label lbValue1_8;
		private System.Windows.Forms.Label lbValue1_5;
		private System.Windows.Forms.TextBox tbValue1_8;
		private System.Windows.Forms.TextBox tbValue1_6;
		private System.Windows.Forms.Label lbValue1_7;
		private System.Windows.Forms.Label lbValue1_6;
		private System.Windows.Forms.TextBox tbValue1_7;
		private System.Windows.Forms.Button btRemoveSubsytemPostfix;
		private System.Windows.Forms.Button btRemoveDevicePrefix;
		private System.Windows.Forms.Label lbValue2_9;
		private System.Windows.Forms.TextBox tbValue2_9;
		private System.Windows.Forms.TextBox tbValue2_3;
		private System.Windows.Forms.TextBox tbValue2_1;
		private System.Windows.Forms.Label lbValue2_1;
		private System.Windows.Forms.TextBox tbValue2_2;
		private System.Windows.Forms.Label lbValue2_2;
		private System.Windows.Forms.Label lbValue2_3;
		private System.Windows.Forms.TextBox tbValue2_4;
		private System.Windows.Forms.Label lbValue2_4;
		private System.Windows.Forms.TextBox tbValue2_5;
		private System.Windows.Forms.Label lbValue2_8;
		private System.Windows.Forms.Label lbValue2_5;
		private System.Windows.Forms.TextBox tbValue2_8;
		private System.Windows.Forms.TextBox tbValue2_6;
		private System.Windows.Forms.Label lbValue2_7;
		private System.Windows.Forms.Label lbValue2_6;
		private System.Windows.Forms.TextBox tbValue2_7;
		private System.Windows.Forms.Label lbValue3_9;
		private System.Windows.Forms.TextBox tbValue3_9;
		private System.Windows.Forms.TextBox tbValue3_3;
		private System.Windows.Forms.TextBox tbValue3_1;
		private System.Windows.Forms.Label lbValue3_1;
		private System.Windows.Forms.TextBox tbValue3_2;
		private System.Windows.Forms.Label lbValue3_2;
		private System.Windows.Forms.Label lbValue3_3;
		private System.Windows.Forms.TextBox tbValue3_4;
		private System.Windows.Forms.Label lbValue3_4;
		private System.Windows.Forms.TextBox tbValue3_5;
		private System.Windows.Forms.Label lbValue3_8;
		private System.Windows.Forms.Label lbValue3_5;
		private System.Windows.Forms.TextBox tbValue3_8;
		private System.Windows.Forms.TextBox tbValue3_6;
		private System.Windows.Forms.Label lbValue3_7;
		private System.Windows.Forms.Label lbValue3_6;
		private System.Windows.Forms.TextBox tbValue3_7;
	}
}
