using System;
using RALROVO.EvaluationEngine.FBD.UI;
using System.Windows.Forms;
using System.Drawing;

namespace RALROVO.AlvoTix.FBDHVAC.Interface.WinForms
{

	/// <summary>
	/// Registers the HVAC blocks with the FBD editor, creates one editor per block type and
	/// supplies the icons of the HVAC group folders.
	/// </summary>
	public class EditorAccess : IFBDEditorAccess
	{
		private Image m_image_T14;
		private Image m_image_ValveControl;
		private Image m_image_HVAC;
		private Image m_image_TPG;
		private Image m_image_T24;
		private Image m_image_T28;

		/// <summary>
		/// Constructor
		/// </summary>
		public EditorAccess()
		{
			// All group icons load in one try block, so the first failure leaves it and every icon
			// after it null. For example, if the HVAC icon is missing, the T24, T28 and time
			// program icons are also null, while the T14 and valve icons stay loaded.
			try
			{
				m_image_T14 = RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.ResourceAccess.GetImageResource("SMALL_T14_to_T15_BitRotationNodenormal.gif");
				m_image_ValveControl = RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.ResourceAccess.GetImageResource("SMALL_ValveControls.gif");
				m_image_HVAC = RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.ResourceAccess.GetImageResource("SMALL_HVAC.gif");
				m_image_T24 = RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.ResourceAccess.GetImageResource("SMALL_T24_EmaxNode.gif");
				m_image_T28 = RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.ResourceAccess.GetImageResource("SMALL_T28_DewPointNode.gif");
				m_image_TPG = RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.ResourceAccess.GetImageResource("SMALL_T17_BoolTPGNode.gif");
			}
			catch
			{
			}
		}


		/// <summary>
		/// Return all types that are implemented in this editor assembly. Each type should represent
		/// a (Box-)Block that this editor is able to show in the FBD editor.
		/// </summary>
		public System.Type[] ImplementedTypes
		{
			get
			{
				// The array length must match the number of assignments below. A type added here
				// also needs a branch in GetEditor, or the editor receives null for it.
				System.Type[] retval = new System.Type[22];
				retval[0] = typeof(RALROVO.AlvoTix.FBDHVAC.T1_EquithermalCurveNode);	
				retval[1] = typeof(RALROVO.AlvoTix.FBDHVAC.T2_to_T3_ThreePointControlNode);	
				retval[2] = typeof(RALROVO.AlvoTix.FBDHVAC.T4_ThreePointControlWithFeedbackNode);	
				retval[3] = typeof(RALROVO.AlvoTix.FBDHVAC.T6_to_T7_PulseThreePointControlNode);	
				retval[4] = typeof(RALROVO.AlvoTix.FBDHVAC.T8_to_T9_ThreePointControllerNode);	
				retval[5] = typeof(RALROVO.AlvoTix.FBDHVAC.T10_TPGNode);	
				retval[6] = typeof(RALROVO.AlvoTix.FBDHVAC.T14_to_T15_BitRotationNode);	
				retval[7] = typeof(RALROVO.AlvoTix.FBDHVAC.T17_BoolTPGNode);	
#if HVAC_T18_DOUBLETPGNODE // T18_DoubleTPGNode: left out of 180's build (see its project file)
				retval[8] = typeof(RALROVO.AlvoTix.FBDHVAC.T18_DoubleTPGNode);	
#endif
#if HVAC_T19_INTEGERTPGNODE // T19_IntegerTPGNode: never came (180)
				retval[9] = typeof(RALROVO.AlvoTix.FBDHVAC.T19_IntegerTPGNode);	
#endif
				retval[10] = typeof(RALROVO.AlvoTix.FBDHVAC.T18_NEWOperatingHoursNode);	
#if HVAC_T18_OPERATINGHOURSNODE // T18_OperatingHoursNode: never came (180)
				retval[11] = typeof(RALROVO.AlvoTix.FBDHVAC.T18_OperatingHoursNode);	
#endif
				retval[12] = typeof(RALROVO.AlvoTix.FBDHVAC.T23_MinMaxControllerNode);	
				retval[13] = typeof(RALROVO.AlvoTix.FBDHVAC.T23_NEWMinMaxControllerNode);	
				retval[14] = typeof(RALROVO.AlvoTix.FBDHVAC.T24_EmaxNode);	
#if HVAC_T28_DEWPOINTNODE // T28_DewPointNode: left out of 180's build (see its project file)
				retval[15] = typeof(RALROVO.AlvoTix.FBDHVAC.T28_DewPointNode);	
#endif
				retval[16] = typeof(RALROVO.AlvoTix.FBDHVAC.T29_EnthalpyNode);	
				retval[17] = typeof(RALROVO.AlvoTix.FBDHVAC.T35_PumpSwitchNode);	
				retval[18] = typeof(RALROVO.AlvoTix.FBDHVAC.T36_PowerMeterNode);	
				retval[19] = typeof(RALROVO.AlvoTix.FBDHVAC.T39_RecuperationNode);	
				retval[20] = typeof(RALROVO.AlvoTix.FBDHVAC.T20_OSSCNode);	
#if HVAC_T21_DYNAMICSIDENTIFICATION // T21_DynamicsIdentification: left out of 180's build (see its project file)
				retval[21] = typeof(RALROVO.AlvoTix.FBDHVAC.T21_DynamicsIdentification);	
#endif
				return retval;
			}
		}


		/// <summary>
		/// Return an instance of an IFBDEditor that is capable
		/// to manage the block of the indicated type.
		/// </summary>
		/// <param name="box_type">The type of the block instance</param>
		public IFBDEditor GetEditor (Type box_type)
		{
			// Types are compared exactly, so a subclass of a listed block type gets no editor.
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T1_EquithermalCurveNode))
			{
				return new T1_EquithermalCurveNodeEditor(this);
			}
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T2_to_T3_ThreePointControlNode))
			{
				return new T2_to_T3_ThreePointControlNodeEditor(this);
			}
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T4_ThreePointControlWithFeedbackNode))
			{
				return new T4_ThreePointControlWithFeedbackNodeEditor(this);
			}
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T6_to_T7_PulseThreePointControlNode))
			{
				return new T6_to_T7_PulseThreePointControlNodeEditor(this);
			}
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T8_to_T9_ThreePointControllerNode))
			{
				return new T8_to_T9_ThreePointControllerNodeEditor(this);
			}
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T10_TPGNode))
			{
				// Every call creates a new editor, which reloads its images and resources.
				return new T10_TPGNodeEditor(this);
			}
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T14_to_T15_BitRotationNode))
			{
				return new T14_to_T15_BitRotationNodeEditor(this);
			}		
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T17_BoolTPGNode))
			{
				return new T17_BoolTPGNodeEditor(this);
			}
#if HVAC_T18_DOUBLETPGNODE // T18_DoubleTPGNode: left out of 180's build (see its project file)
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T18_DoubleTPGNode))
			{
				return new T18_DoubleTPGNodeEditor(this);
			}
#endif
#if HVAC_T19_INTEGERTPGNODE // T19_IntegerTPGNode: never came (180)
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T19_IntegerTPGNode))
			{
				return new T19_IntegerTPGNodeEditor(this);
			}
#endif
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T18_NEWOperatingHoursNode))
			{
				return new T18_NEWOperatingHoursNodeEditor(this);
			}
#if HVAC_T18_OPERATINGHOURSNODE // T18_OperatingHoursNode: never came (180)
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T18_OperatingHoursNode))
			{
				return new T18_OperatingHoursNodeEditor(this);
			}
#endif
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T20_OSSCNode))
			{
				return new T20_OSSCNodeEditor(this);
			}
#if HVAC_T21_DYNAMICSIDENTIFICATION // T21_DynamicsIdentification: left out of 180's build (see its project file)
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T21_DynamicsIdentification))
			{
				return new T21_DynamicsIdentificationNodeEditor(this);
			}
#endif
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T23_MinMaxControllerNode))
			{
				return new T23_MinMaxControllerNodeEditor(this);
			}
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T23_NEWMinMaxControllerNode))
			{
				return new T23_NEWMinMaxControllerNodeEditor(this);
			}
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T24_EmaxNode))
			{
				return new T24_EmaxNodeEditor(this);
			}
#if HVAC_T28_DEWPOINTNODE // T28_DewPointNode: left out of 180's build (see its project file)
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T28_DewPointNode))
			{
				return new T28_DewPointNodeEditor(this);
			}
#endif
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T29_EnthalpyNode))
			{
				return new T29_EnthalpyNodeEditor(this);
			}
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T35_PumpSwitchNode))
			{
				return new T35_PumpSwitchNodeEditor(this);
			}
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T36_PowerMeterNode))
			{
				return new T36_PowerMeterNodeEditor(this);
			}
			if (box_type == typeof(RALROVO.AlvoTix.FBDHVAC.T39_RecuperationNode))
			{
				return new T39_RecuperationNodeEditor(this);
			}
			// Reached for any type not listed in ImplementedTypes.
			return null;
		}			



		/// <summary>
		/// Return the image to use for the indicated group (or subgroup).
		/// The value returned is either null or object of type <see cref="System.Drawing.Image"/>.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public object GetGroupImage(string name)
		{
			// Names are compared case-sensitively and must end with a backslash. "HVAC" without
			// the trailing backslash returns null.
			if (name == @"HVAC\")
			{
				return m_image_HVAC;
			}
			else if (name == @"HVAC\Valve Controls\")
			{
				return m_image_ValveControl;
			}
			else if (name == @"HVAC\Boiler Shifts\")
			{
				// The Boiler Shifts group reuses the T14 bit rotation block icon, Others reuses
				// the T24 icon, and Physics reuses the T28 icon.
				return m_image_T14;
			}
			else if (name == @"HVAC\Time program\")
			{
				// The Time program group uses the T17 bool time program icon.
				return m_image_TPG;
			}
			else if (name == @"HVAC\Others\")
			{
				return m_image_T24;
			}
			else if (name == @"HVAC\Physics\")
			{
				return m_image_T28;
			}
			// Unknown groups, and groups whose icon failed to load, return null.
			return null;
		}

	}
}
