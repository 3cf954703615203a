/*
 * Defines the fixed catalogue of variables a DSC address can point at. Each DscVariableItem pairs
 * display text with an AddressType and an integer parameter. DscVariableDefinition.VarItems holds
 * six such entries in a shared static array.
 */
using System.Windows.Forms;
using System.Xml.Serialization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Dsc.Editor
{
	internal class DscVariableItem
	{
		#region Member Variables
		private string  m_VariableDescription;
                private int m_Parameter;
		private AddressType m_AddressType;

		#endregion
		#region Accessors

		public string VariableDescription
		{
			get {return m_VariableDescription;}
			set {m_VariableDescription=value;}
		}

		public int Parameter
		{
			get {return m_Parameter;}
			set {m_Parameter=value;}
		}

		public AddressType AddressType
    {
			get {return m_AddressType;}
			set {m_AddressType=value;}
		}
		#endregion
		/// <summary>
		/// Returns the description, so a WinForms list or combo box that holds these items without
		/// a DisplayMember shows this text.
		/// </summary>
		public override string ToString()
		{
			return VariableDescription;
		}

		public DscVariableItem(string variableDescription, AddressType addressType, int parameter)
		{
		  this.VariableDescription=variableDescription;
	     this.AddressType=addressType;
			this.Parameter=parameter;
		}


	}

	internal class DscVariableDefinition
	{
		public DscVariableDefinition()
		{
		}
		/// <summary>
		/// Zone and Partition entries carry parameter 0. The four SystemAlarms entries share one
		/// AddressType and differ only by their parameter number, so that number is what tells them
		/// apart.
		/// </summary>
		public static DscVariableItem[] VarItems = {
              new DscVariableItem("Zone",AddressType.Zone,0),
              new DscVariableItem("Partition",AddressType.Partition,0),
              new DscVariableItem("Panel Battery",AddressType.SystemAlarms,800),
              new DscVariableItem("Panel AC",AddressType.SystemAlarms,802),
              new DscVariableItem("System Bell",AddressType.SystemAlarms,806),
              new DscVariableItem("Trouble LED",AddressType.SystemAlarms,840),
                                        };
	}
}
