using System;
using System.Windows.Forms;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Editor
{
	/// <summary>
	/// The places of fmBacnetDriverEditor's controls: its designer kept them in its resources, which
	/// did not come with it (its texts are in fmBacnetDriverEditor.resx).
	/// </summary>
	public partial class fmBacnetDriverEditor
	{
		protected override void OnLoad(EventArgs e)
		{
			Control[] controls = { label1, cmbVariables, label2, gdDevices, btAddDevice, btEdit, btDeleteDevice, btImport, label3, udVariableCount,
				cbAckFault, label4, udCOVTime, cbQuickUpdate, label5, udSleep, btOK, btCancel };
			int[,] bounds = { { 12, 12, 170, 20 }, { 185, 9, 320, 21 }, { 12, 40, 170, 20 }, { 12, 60, 493, 160 }, { 12, 226, 80, 23 },
				{ 97, 226, 80, 23 }, { 182, 226, 80, 23 }, { 267, 226, 80, 23 }, { 12, 262, 170, 20 }, { 185, 260, 80, 20 },
				{ 285, 260, 220, 20 }, { 12, 288, 170, 20 }, { 185, 286, 80, 20 }, { 285, 286, 220, 20 }, { 12, 314, 170, 20 },
				{ 185, 312, 80, 20 }, { 344, 348, 75, 23 }, { 430, 348, 75, 23 } };
			for (int i = 0; i < controls.Length; i++)
				controls[i].SetBounds(bounds[i, 0], bounds[i, 1], bounds[i, 2], bounds[i, 3]);
			ClientSize = new System.Drawing.Size(517, 383);
			base.OnLoad(e);
		}
	}
}
