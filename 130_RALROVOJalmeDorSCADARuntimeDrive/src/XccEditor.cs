/*
 * Lets a user edit Xcc driver settings in dialogs, one for a variable's communication address and
 * one for the driver-wide parameters. Each method creates and attaches its parameter object when
 * absent, then passes that object to a form. The form's GetData or GetControls is called only when
 * the dialog returns OK.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Xcc.Editor
{
	public class XccEditor : IDriverEditor
	{		
		#region Constructors
		public XccEditor()
		{
		}
		#endregion

		#region IDriverEditor implementation
		
		/// <summary>
		/// The editor's identifier is the driver's own GUID.
		/// </summary>
		public Guid EditorGUID { get { return XccDriver.DriverGUID; } }
		
		public bool SetCommunicationParameters(CommunicationVariable comm_params, IDataUpdateChannel channel, IDataUpdatingDriver driver)
		{
			bool pbRes = false;
			XccAddress pPar = comm_params.CommunicationParameters as XccAddress;
			// A missing parameter object, or one of another type, is replaced by a new XccAddress
			// before the dialog opens, so it stays attached even if the user cancels.
			if(pPar == null)
			{
				pPar = new XccAddress();
				comm_params.CommunicationParameters = pPar;
			}
			using(XccAddressEditor  pForm = new XccAddressEditor(pPar))
			{
				if(pForm.ShowDialog() == DialogResult.OK)
				{
					pForm.GetData();
					pbRes = true;
				}
			}
			// True only after OK; cancel or close gives false.
			return pbRes;
		}

		public bool HasDriverParameters { get { return true; }}

		public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation)
		{
			if(driver.DriverParameters == null)
			{
				driver.DriverParameters = new XccDriverParameters();
			}
			// This direct cast throws InvalidCastException if the driver already holds parameters
			// of another type.
			XccDriverParameters pPar = (XccDriverParameters)driver.DriverParameters;
			using(XccDriverParametersForm  pForm = new XccDriverParametersForm(pPar))
			{
				if(pForm.ShowDialog() == DialogResult.OK)
				{
					pForm.GetControls();
				}
			}
		}
		
		#endregion
	}
}
