using System;
using System.Collections;
using System.Reflection;
using System.Resources; //for resource manager
using RALROVO.EvaluationEngine.FBD;

namespace RALROVO.AlvoTix.FBDHVAC
{
	/// <summary>
	/// Library for HVAC FBD boxes.
	/// </summary>
	public class LibraryManipulation : IFBDLibraryAccessor, IEnumerable
	{
		/// <summary>
		/// Static and fixed so every instance reports the same library identity, which diagrams use
		/// to refer back to this library.
		/// </summary>
		private static Guid m_library_guid = new System.Guid("2BB319EE-3702-41eb-8A46-901978A1227B");
		private const string HVAC_GROUP = "HVAC";
		/// <summary>
		/// Falls back to the key itself when there is no resource manager or no string for the key
		/// in the current UI culture, so a description is never null.
		/// </summary>
		private string GetResourceString(ResourceManager res_man, string key)
		{
			if( res_man == null )
			{
				return key;
			}
			string s = res_man.GetString(key);
			if( s != null )
			{
				return s;
			}
			return key;
		}

		private ArrayList m_available_boxes;

		public LibraryManipulation()
		{
			// Strings are looked up by the embedded resource base name in this assembly; a missing
			// resource surfaces when GetString is first called, not here.
			ResourceManager res_man = new ResourceManager("RALROVO.AlvoTix.FBDHVAC.Resources.Strings", Assembly.GetExecutingAssembly());
			m_available_boxes = new ArrayList();
			// boxes
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Heating Curve (T1)", this.GetResourceString(res_man, "T1_DESC"), "T1", new T1_EquithermalCurveNode(Guid.Empty)));
			// Entries that carry a NodeActivation share one node type across several catalogue
			// items; the activation's mode selects the subfunction, as T14 and T15 both use the
			// bit rotation node with different modes.
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Valve Controls\\Three Point Control (T2)", this.GetResourceString(res_man, "T2_DESC"),
				"T2", new NodeActivation(new object[] { T2_to_T3_ThreePointControlNode.ModeType.normal }), new T2_to_T3_ThreePointControlNode(Guid.Empty)));
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Valve Controls\\Pulse Three Point Control (T4)", this.GetResourceString(res_man, "T4_DESC"),
				"T4", new NodeActivation(new object[] { T6_to_T7_PulseThreePointControlNode.ModeType.normal }), new T6_to_T7_PulseThreePointControlNode(Guid.Empty)));
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Valve Controls\\Three Point Control With Feedback (T6)", this.GetResourceString(res_man, "T6_DESC"),
				"T6", new T4_ThreePointControlWithFeedbackNode(Guid.Empty)));
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Valve Controls\\Three Point Controller (T8)", this.GetResourceString(res_man, "T8_DESC"),
				"T8", new NodeActivation(new object[] { T8_to_T9_ThreePointControllerNode.ModeType.normal }), new T8_to_T9_ThreePointControllerNode(Guid.Empty)));
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Boiler Shifts\\Boiler Shifts (T14)", this.GetResourceString(res_man, "T14_DESC"),
				"T14", new NodeActivation(new object[] { T14_to_T15_BitRotationNode.ModeType.normal }), new T14_to_T15_BitRotationNode(Guid.Empty)));
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Boiler Shifts\\Timed Boiler Shifts (T15)", this.GetResourceString(res_man, "T15_DESC"),
				"T15", new NodeActivation(new object[] { T14_to_T15_BitRotationNode.ModeType.totalising }), new T14_to_T15_BitRotationNode(Guid.Empty)));
			// This entry takes its description from the T17_DESC key, so it shows the same text as
			// the Bool Scheduler.
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Time program\\OLD Universal Scheduler (T16)", this.GetResourceString(res_man, "T17_DESC"), "T16", new T10_TPGNode(Guid.Empty)));
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Time program\\Bool Scheduler (T17)", this.GetResourceString(res_man, "T17_DESC"), "T17", new T17_BoolTPGNode(Guid.Empty)));
#if HVAC_T18_DOUBLETPGNODE // T18_DoubleTPGNode: left out of the build (see the project file)
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Time program\\Double Scheduler (T18)", this.GetResourceString(res_man, "T18_DESC"), "T18", new T18_DoubleTPGNode(Guid.Empty)));
#endif
#if HVAC_T19_INTEGERTPGNODE // T19_IntegerTPGNode: never came
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Time program\\Integer Scheduler (T19)", this.GetResourceString(res_man, "T19_DESC"), "T19", new T19_IntegerTPGNode(Guid.Empty)));
#endif
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Time program\\Optimal Start Stop Control (T20)", this.GetResourceString(res_man, "T20_DESC"), "T20", new T20_OSSCNode(Guid.Empty)));
#if HVAC_T21_DYNAMICSIDENTIFICATION // T21_DynamicsIdentification: left out of the build (see the project file)
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Time program\\Dynamics Identification (T21)", this.GetResourceString(res_man, "T21_DESC"), "T21", new T21_DynamicsIdentification(Guid.Empty)));
#endif
#if HVAC_T28_DEWPOINTNODE // T28_DewPointNode: left out of the build (see the project file)
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Physics\\Dew Point (T28)", this.GetResourceString(res_man, "T28_DESC"), "T28", new T28_DewPointNode(Guid.Empty)));
#endif
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Physics\\Enthalpy (T29)", this.GetResourceString(res_man, "T29_DESC"), "T29", new T29_EnthalpyNode(Guid.Empty)));
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Physics\\Solar Calculator (T40)", this.GetResourceString(res_man, "T40_DESC"), "T40", new T40_SolarCalculatorNode(Guid.Empty)));
			// The OLD entries keep older node types registered under distinct names (T32_OLD,
			// T33_OLD), so diagrams built with them can still be resolved while the new types sit
			// alongside under the plain names.
#if HVAC_T18_OPERATINGHOURSNODE // T18_OperatingHoursNode: never came
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Others\\OLD Operating Hours (T32)", this.GetResourceString(res_man, "T32_DESC"), "T32_OLD", new T18_OperatingHoursNode(Guid.Empty)));
#endif
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Others\\Operating Hours (T32)", this.GetResourceString(res_man, "T32_DESC"), "T32", new T18_NEWOperatingHoursNode(Guid.Empty)));
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Others\\OLD Min/Max Controller (T33)", this.GetResourceString(res_man, "T33_DESC"), "T33_OLD", new T23_MinMaxControllerNode(Guid.Empty)));
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Others\\Min/Max Controller (T33)", this.GetResourceString(res_man, "T33_DESC"), "T33", new T23_NEWMinMaxControllerNode(Guid.Empty)));
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Others\\Emax (T34)", this.GetResourceString(res_man, "T34_DESC"), "T34", new T24_EmaxNode(Guid.Empty)));
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Others\\Pump Switch (T35)", this.GetResourceString(res_man, "T35_DESC"), "T35", new T35_PumpSwitchNode(Guid.Empty)));
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Others\\Power Meter (T36)", this.GetResourceString(res_man, "T36_DESC"), "T36", new T36_PowerMeterNode(Guid.Empty)));
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Others\\Recuperation (T39)", this.GetResourceString(res_man, "T39_DESC"), "T39", new T39_RecuperationNode(Guid.Empty)));
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Others\\Generic consumption meter (T41)", this.GetResourceString(res_man, "T41_DESC"), "T41", new T41_GenericConsumptionMeterNode(Guid.Empty)));
			m_available_boxes.Add(new AlvoTixHVACBoxesDescription(HVAC_GROUP, "Others\\Electricity meter (T42)", this.GetResourceString(res_man, "T42_DESC"), "T42", new T42_ElectricityMeterNode(Guid.Empty)));
		}

		#region IFBDLibraryAccessor Members

		public Guid LibraryGUID
		{
			get	{ return m_library_guid; }	
		}

		public string LibraryName
		{
			get	{ return "HVAC blocks"; }	
		}

		public FBDDescription  GetFBD(string group, string name)
		{
			// Linear scan in registration order; the first entry whose name and group both match
			// is returned, and null when none does.
			foreach(FBDDescription  fbdd in m_available_boxes)
			{
				if( fbdd.Name==name && fbdd.Group==group)
					return fbdd;
			}
			return null;
		}

		public FBDDescription GetFBD(FunctionNode node)
		{
			foreach(FBDDescription  fbdd in m_available_boxes)
			{
				// Matching is by node type, so the first registered entry of a shared type wins;
				// for T14 and T15 this lookup returns the T14 entry whatever mode the node runs
				// in.
				if( fbdd.TypeEquals(node) )
					return fbdd;
			}
			return null;
		}
		

		public FunctionNode CreateNode(string type_name, Guid guid)
		{
			// Type.GetType resolves only assembly-qualified names or types in the calling assembly
			// or mscorlib; an unknown name returns null, which CreateInstance rejects with an
			// exception rather than returning null.
			FunctionNode node = System.Activator.CreateInstance(System.Type.GetType(type_name)) as FunctionNode;
			// Guid.Empty means keep whatever GUID the parameterless constructor assigned; any
			// other value overwrites it so a loaded diagram keeps its saved identity.
			if( node!=null && guid!=Guid.Empty)
			{
				node.GUID = guid;
			}
			return node;
		}
		public FunctionNode XCreateNode(string type_name, Guid guid, NodeActivation node_activation)
		{
			FunctionNode node = CreateNode(type_name, guid);
			if( node != null )
			{
				// Runs only after the node, and any supplied GUID, has been set, so the
				// subfunction is chosen on the final instance.
				node.ActivateSubfunction(node_activation);
			}
			return node;
		}
		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Enumerates the description entries in registration order, which is the order the
		/// constructor adds them.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_available_boxes.GetEnumerator();
		}

		#endregion
	}
}
