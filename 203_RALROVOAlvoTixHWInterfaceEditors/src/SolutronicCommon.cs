/*
 * Holds the per-model parameter tables for Solutronic inverters and turns them into runtime
 * communication variables. Each SolplusVariableDefinition row gives a parameter number, display
 * name, unit, scaling factor, category, position within that category and an optional block
 * status. CreateVariables walks a table in order and calls CreateVariable for each row.
 * CreateVariable builds a DoubleCommunicationVariable whose SolutronicHWAddress combines the
 * device address with the row's parameter number. GetDescription reads that address back from the
 * first variable to build the bracketed prefix that the device tools place before their model
 * name.
 */
using System;
using System.Collections.Generic;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Solutronic;


namespace RALROVO.AlvoTix.HW.Interface.Editors.Solutronic
    {
    /// <summary>
    /// Members are numbered from 1, so default(SolplusCategory), which is 0, matches none of them.
    /// </summary>
    public enum SolplusCategory
        {
        AC_OUTPUT=1,
        DC_INPUT=2,
        OTHERS=3
        }

    /// <summary>
    /// One row of a model table; CreateVariable copies every field except Category and ValueOrder
    /// onto the variable it builds.
    /// </summary>
    internal class SolplusVariableDefinition
        {
        #region Properties
        private string m_Unit;
        public string Unit
            {
            get { return m_Unit; }
            set { m_Unit = value; }
            }

        private string m_VarName;
        public string VarName
            {
            get { return m_VarName; }
            set { m_VarName = value; }
            }

        /// <summary>
        /// Scaling factor passed unchanged to the variable's KTransform: for example 0.001 for rows
        /// in kW or kWh, 0.1 for most voltages in the larger table, and 1 for counters and codes.
        /// </summary>
        private double m_K;
        public double KTransform
            {
            get { return m_K; }
            set { m_K = value; }
            }

        private ushort m_ParameterNo;
        public ushort ParameterNo
            {
            get { return m_ParameterNo; }
            set { m_ParameterNo = value; }
            }

        private SolplusCategory m_Category;
        public SolplusCategory Category
            {
            get { return m_Category; }
            set { m_Category = value; }
            }

        /// <summary>
        /// Position within the row's category; in both tables it restarts at 0 for each category
        /// and rises by one per row.
        /// </summary>
        private int m_ValueOrder;
        public int ValueOrder
            {
            get { return m_ValueOrder; }
            set { m_ValueOrder = value; }
            }

        /// <summary>
        /// Stays Undefined unless the seven-argument constructor supplies a status; CreateVariable
        /// uses it as the variable's CommunicationBlock.
        /// </summary>
        private CommunicationBlockStatus m_BlockSatus;
        public CommunicationBlockStatus BlockStatus
            {
            get { return m_BlockSatus; }
            set { m_BlockSatus = value; }
            }
        #endregion

        #region Constructor
        public SolplusVariableDefinition(ushort parameterNo, string variableName, string unit, double K, SolplusCategory solplusCategory, int valueOrder)
            {
            ParameterNo     = parameterNo;
            VarName         = variableName;
            Unit            = unit;
            KTransform      = K;
            Category        = solplusCategory;
            ValueOrder      = valueOrder;
            // Default for rows that name no block status.
            BlockStatus      = CommunicationBlockStatus.Undefined;
            }

        public SolplusVariableDefinition(ushort parameterNo, string variableName, string unit, double K, SolplusCategory solplusCategory, int valueOrder, CommunicationBlockStatus blockStatus)
            :this(parameterNo,variableName,unit,K,solplusCategory,valueOrder)
            {
            // Runs after the chained constructor and replaces its Undefined default.
            BlockStatus = blockStatus;
            }
        #endregion
        }

    /// <summary>
    /// Common implementation base for all types of Solutronic tool implementations
    /// </summary>
    abstract class SolutronicCommon
        {
        /// <summary>
        /// Table for the Solplus80_120 tool with 38 rows: 21 AC output, 9 DC input and 8 others,
        /// where the L1 to L3 and 1 to 3 rows repeat one quantity. Only the last two rows, power
        /// limitation and cos phi setting, carry CommunicationBlockStatus.ReadWrite; the rest stay
        /// Undefined. Every Solplus80_120 tool reads this one shared array, so editing a row
        /// changes every variable set created afterwards.
        /// </summary>
        public static SolplusVariableDefinition[] Solplus80_120 =
			{
			new SolplusVariableDefinition(		1	,	"Power L1"								,	"kW"	,	0.001		,	SolplusCategory.AC_OUTPUT,0),
			new SolplusVariableDefinition(		2	,	"Power L2"								,	"kW"	,	0.001		,	SolplusCategory.AC_OUTPUT,1),
			new SolplusVariableDefinition(		3	,	"Power L3"								,	"kW"	,	0.001		,	SolplusCategory.AC_OUTPUT,2),
			new SolplusVariableDefinition(		13	,	"Grid voltage L1"						,	"V"		,	0.1			,	SolplusCategory.AC_OUTPUT,3),
			new SolplusVariableDefinition(		14	,	"Grid voltage L2"						,	"V"		,	0.1			,	SolplusCategory.AC_OUTPUT,4),
			new SolplusVariableDefinition(		15	,	"Grid voltage L3"						,	"V"		,	0.1			,	SolplusCategory.AC_OUTPUT,5),
			new SolplusVariableDefinition(		77	,	"Frequency L1"							,	"Hz"	,	0.01		,	SolplusCategory.AC_OUTPUT,6),
			new SolplusVariableDefinition(		78	,	"Frequency L2"							,	"Hz"	,	0.01		,	SolplusCategory.AC_OUTPUT,7),
			new SolplusVariableDefinition(		79	,	"Frequency L3"							,	"Hz"	,	0.01		,	SolplusCategory.AC_OUTPUT,8),
			new SolplusVariableDefinition(		211	,	"Energy today Inv1"						,	"kWh"	,	0.001		,	SolplusCategory.AC_OUTPUT,9),
			new SolplusVariableDefinition(		212	,	"Energy today Inv2"						,	"kWh"	,	0.001		,	SolplusCategory.AC_OUTPUT,10),
			new SolplusVariableDefinition(		213	,	"Energy today Inv3"						,	"kWh"	,	0.001		,	SolplusCategory.AC_OUTPUT,11),
			new SolplusVariableDefinition(		389	,	"Cos Phi L1"							,	""		,	0.001		,	SolplusCategory.AC_OUTPUT,12),
			new SolplusVariableDefinition(		390	,	"Cos Phi L2"							,	""		,	0.001		,	SolplusCategory.AC_OUTPUT,13),
			new SolplusVariableDefinition(		391	,	"Cos Phi L3"							,	""		,	0.001		,	SolplusCategory.AC_OUTPUT,14),
			new SolplusVariableDefinition(		412	,	"Active power L1"						,	"kW"	,	0.001		,	SolplusCategory.AC_OUTPUT,15),
			new SolplusVariableDefinition(		413	,	"Active power L2"						,	"kW"	,	0.001		,	SolplusCategory.AC_OUTPUT,16),
			new SolplusVariableDefinition(		414	,	"Active power L3"						,	"kW"	,	0.001		,	SolplusCategory.AC_OUTPUT,17),
			new SolplusVariableDefinition(		415	,	"Reactive power L1"						,	"kVAr"	,	0.001		,	SolplusCategory.AC_OUTPUT,18),
			new SolplusVariableDefinition(		416	,	"Reactive power L2"						,	"kVAr"	,	0.001		,	SolplusCategory.AC_OUTPUT,19),
			new SolplusVariableDefinition(		417	,	"Reactive power L3"						,	"kVAr"	,	0.001		,	SolplusCategory.AC_OUTPUT,20),

			new SolplusVariableDefinition(		231	,	"DC voltage 1"							,	"V"		,	0.1			,	SolplusCategory.DC_INPUT,0),
			new SolplusVariableDefinition(		232	,	"DC voltage 2"							,	"V"		,	0.1			,	SolplusCategory.DC_INPUT,1),
			new SolplusVariableDefinition(		233	,	"DC voltage 3"							,	"V"		,	0.1			,	SolplusCategory.DC_INPUT,2),
			new SolplusVariableDefinition(		234	,	"DC current 1"							,	"A"		,	0.01		,	SolplusCategory.DC_INPUT,3),
			new SolplusVariableDefinition(		235	,	"DC current 2"							,	"A"		,	0.01		,	SolplusCategory.DC_INPUT,4),
			new SolplusVariableDefinition(		236	,	"DC current 3"							,	"A"		,	0.01		,	SolplusCategory.DC_INPUT,5),
			new SolplusVariableDefinition(		245	,	"DC power 1"							,	"kW"	,	0.001		,	SolplusCategory.DC_INPUT,6),
			new SolplusVariableDefinition(		246	,	"DC power 2"							,	"kW"	,	0.001		,	SolplusCategory.DC_INPUT,7),
			new SolplusVariableDefinition(		247	,	"DC power 3"							,	"kW"	,	0.001		,	SolplusCategory.DC_INPUT,8),

			new SolplusVariableDefinition(		12	,	"Energy total"							,	"kWh"	,	1			,	SolplusCategory.OTHERS,0),
			new SolplusVariableDefinition(		49	,	"Inverter temperature"					,	"°C"	,	1			,	SolplusCategory.OTHERS,1),
			new SolplusVariableDefinition(		155	,	"Warning"								,	""		,	1			,	SolplusCategory.OTHERS,2),
			new SolplusVariableDefinition(		237	,	"Error code Inv1"						,	""		,	1			,	SolplusCategory.OTHERS,3),
			new SolplusVariableDefinition(		238	,	"Error code Inv2"						,	""		,	1			,	SolplusCategory.OTHERS,4),
			new SolplusVariableDefinition(		239	,	"Error code Inv3"						,	""		,	1			,	SolplusCategory.OTHERS,5),
			new SolplusVariableDefinition(		84	,	"Power limitation - Read"				,	"%"		,	1			,	SolplusCategory.OTHERS,6	,	CommunicationBlockStatus.ReadWrite),
			new SolplusVariableDefinition(		388	,	"Cos Phi setting - Read"				,	""		,	1			,	SolplusCategory.OTHERS,7	,	CommunicationBlockStatus.ReadWrite)
			};

        /// <summary>
        /// Table for the Solplus25_55 tool with 16 rows: 7 AC output, 3 DC input and 6 others.
        /// Several quantities use different parameter numbers than the larger table (frequency is
        /// 15 here but 77 to 79 there), while 12, 155, 84 and 388 match. Voltages here scale by 1
        /// rather than 0.1.
        /// </summary>
        public static SolplusVariableDefinition[] Solplus25_55 =
			{
			new SolplusVariableDefinition(		5	,	"Power AC"								,	"kW"	,	0.001		,	SolplusCategory.AC_OUTPUT,0),
			new SolplusVariableDefinition(		1	,	"Grid voltage AC"						,	"V"		,	1			,	SolplusCategory.AC_OUTPUT,1),
			new SolplusVariableDefinition(		15	,	"Frequency"								,	"Hz"	,	0.01		,	SolplusCategory.AC_OUTPUT,2),
			new SolplusVariableDefinition(		8	,	"Energy today"							,	"kWh"	,	0.001		,	SolplusCategory.AC_OUTPUT,3),
			new SolplusVariableDefinition(		13	,	"Cos Phi"								,	""		,	0.001		,	SolplusCategory.AC_OUTPUT,4),
			new SolplusVariableDefinition(		71	,	"Apparent power"						,	"kVA"	,	0.001		,	SolplusCategory.AC_OUTPUT,5),
			new SolplusVariableDefinition(		72	,	"Reactive power"						,	"kVAr"	,	0.001		,	SolplusCategory.AC_OUTPUT,6),

			new SolplusVariableDefinition(		2	,	"DC voltage"							,	"V"		,	1			,	SolplusCategory.DC_INPUT,0),
			new SolplusVariableDefinition(		4	,	"DC current"							,	"A"		,	0.01		,	SolplusCategory.DC_INPUT,1),
			new SolplusVariableDefinition(		6	,	"DC power"								,	"kW"	,	0.001		,	SolplusCategory.DC_INPUT,2),

			new SolplusVariableDefinition(		12	,	"Energy total"							,	"kWh"	,	1			,	SolplusCategory.OTHERS,0),
			new SolplusVariableDefinition(		16	,	"Inverter temperature"					,	"°C"	,	1			,	SolplusCategory.OTHERS,1),
			new SolplusVariableDefinition(		155	,	"Warning"								,	""		,	1			,	SolplusCategory.OTHERS,2),
			new SolplusVariableDefinition(		146	,	"Error code"							,	""		,	1			,	SolplusCategory.OTHERS,3),
			new SolplusVariableDefinition(		84	,	"Power limitation - Read"				,	"%"		,	1			,	SolplusCategory.OTHERS,4	,	CommunicationBlockStatus.ReadWrite),
			new SolplusVariableDefinition(		388	,	"Cos Phi setting - Read"				,	""		,	1			,	SolplusCategory.OTHERS,5	,	CommunicationBlockStatus.ReadWrite)
			};
        
        /// <summary>
        /// varDefArray must not be null, because its Length is read at once; an empty table yields
        /// an empty array. Output order follows table order, so element i of the result comes from
        /// row i.
        /// </summary>
        public static CommunicationVariable[] CreateVariables(ushort address, SolplusVariableDefinition[] varDefArray)
            {
            List<CommunicationVariable> comVar = new List<CommunicationVariable>();
            for (int i = 0; i < varDefArray.Length; i++)
                {
                comVar.Add(CreateVariable(address, varDefArray[i]));
                }
            return comVar.ToArray();
            }

        /// <summary>
        /// The custom format pads the address with zeros to at least five digits: 7 becomes
        /// "[00007] " and 12345 stays "[12345] ". The trailing space separates the prefix from the
        /// name the caller appends.
        /// </summary>
        public static string GetDescription(CommunicationVariable[] variables)
            {
            if (variables != null && variables.Length > 0)
                {
                // Only the first variable is inspected, so the others have no effect on the
                // result.
                CommunicationVariable variable = variables[0];
                // The as cast yields null when the parameters are missing or of another type,
                // which leads to the empty prefix.
                SolutronicHWAddress solutronic_hw_address = variable.CommunicationParameters as SolutronicHWAddress;
                if (solutronic_hw_address != null)
                    return string.Format("[{0}] ", solutronic_hw_address.Address.ToString("#####00000"));
                }
            // Fallback for null, empty or non-Solutronic input.
            return "[] ";
            }

        public static CommunicationVariable CreateVariable(ushort address, SolplusVariableDefinition variableDefinition)
            {
            // Every variable starts at 0.0 with ReadWrite value access and a fresh Guid, whatever
            // the row's block status.
            DoubleCommunicationVariable dcv = new DoubleCommunicationVariable(variableDefinition.VarName, variableDefinition.Unit, ValueAccess.ReadWrite, 0.0, Guid.NewGuid());
            // A new address object is created per call, so no two variables share one instance.
            SolutronicHWAddress hw_address = new SolutronicHWAddress();
            hw_address.Address = address;
            hw_address.ParameterNo = variableDefinition.ParameterNo;
            dcv.CommunicationParameters = hw_address;
            dcv.KTransform = variableDefinition.KTransform;
            // Rows built with the six-argument constructor pass Undefined here.
            dcv.CommunicationBlock = variableDefinition.BlockStatus;
            return dcv;
            }
        }
    }
