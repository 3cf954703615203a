/*
 * Sequences the transfer of PID parameter sets for three tanks onto one shared set of outputs, one
 * tank at a time, as a function block of the evaluation engine. A rising edge on a tank's write
 * request input queues that tank's number. Evaluate then takes the oldest request and copies that
 * tank's parameters to the shared outputs. After a pause of more than five seconds it raises a
 * strobe, waits for const_reg_flag to acknowledge, and raises the tank's reg flag. Before taking
 * the next request it waits for the tank's request to fall and then for const_reg_flag to fall. A
 * watchdog, counted in minutes from when a request is taken, moves the sequence into a recovery
 * state that raises reg_comm_error. All progress lives in private fields between calls, so
 * Initialize must run before the first Evaluate.
 */
using System;
using System.IO;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using FunctionNode = RALROVO.EvaluationEngine.FBD.FunctionNode;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDAdvancedControl
{
    /// <summary>
    /// Function block that handles one write sequence at a time, driven by the integer state field
    /// and the request queue. Every terminal is reached by its string name, so the names built in
    /// CreateTerminals must match the names read in Initialize and Evaluate.
    /// </summary>
    public class C202_TORRIRENTankSelectionNode : FunctionNode
    {
        private string definitionPath = string.Empty;
        private string tankDescription = string.Empty;

        /// <summary>
        /// Inputs, outputs and parameters terminals.
        /// </summary>
        private TerminalCollection m_inputs;

        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;

        /// <summary>
        /// Previous value of the input.
        /// </summary>
        private BoolVariableMemory mem_write_1;
        private BoolVariableMemory mem_write_2;
        private BoolVariableMemory mem_write_3;
        private BoolVariableMemory mem_reg;

        /// <summary>
        /// Creates the node terminals.
        /// </summary>
        private void CreateTerminals()
        {
            // Builds all terminals and edge memories, and is called from the constructor. Every
            // Inputs[...], Outputs[...] and Parameters[...] lookup later in the class depends on
            // the exact names registered here.
            m_inputs = new TerminalCollection();
            m_outputs = new TerminalCollection();
            m_parameters = new TerminalCollection();
            mem_write_1 = new BoolVariableMemory();
            mem_write_2 = new BoolVariableMemory();
            mem_write_3 = new BoolVariableMemory();
            mem_reg = new BoolVariableMemory();

            #region Inputs

            // A rising edge on one of the three write flags queues that tank. A falling edge on
            // the same flag acknowledges the tank in state 3 and releases its reg flag in state 5.
            BoolVariable write_to_reg_1_flag_var = new BoolVariable("write_to_reg_1_flag", string.Empty, false, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "write_to_reg_1_flag", write_to_reg_1_flag_var, IVariable.CreateVariable(write_to_reg_1_flag_var, "write_to_reg_1_flag_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(BoolVariable), typeof(Int64Variable) })));

            BoolVariable write_to_reg_2_flag_var = new BoolVariable("write_to_reg_2_flag", string.Empty, false, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "write_to_reg_2_flag", write_to_reg_2_flag_var, IVariable.CreateVariable(write_to_reg_2_flag_var, "write_to_reg_2_flag_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(BoolVariable), typeof(Int64Variable) })));

            BoolVariable write_to_reg_3_flag_var = new BoolVariable("write_to_reg_3_flag", string.Empty, false, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "write_to_reg_3_flag", write_to_reg_3_flag_var, IVariable.CreateVariable(write_to_reg_3_flag_var, "write_to_reg_3_flag_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(BoolVariable), typeof(Int64Variable) })));

            // The handshake input from the receiving side. State 2 waits for it to go high, and
            // state 4 waits for it to go low before the sequence completes. Unlike the write flags
            // it is registered as OptionalForSolution.
            BoolVariable const_reg_flag_var = new BoolVariable("const_reg_flag", string.Empty, false, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "const_reg_flag", const_reg_flag_var, IVariable.CreateVariable(const_reg_flag_var, "const_reg_flag_default"), TerminalStatus.OptionalForSolution, TerminalPresence.Mandatory, new Type[] { typeof(BoolVariable), typeof(Int64Variable) })));


            //Tank1
            DoubleVariable tank_KP_1_var = new DoubleVariable("tank_KP_1", string.Empty, 0, this);
            // Tank inputs follow the pattern tank_<param>_<n>, with n from 1 to 3. State 0
            // rebuilds these names from the TORRIRENTankPIDParams enum names and active_input, so
            // renaming one of these terminals breaks that lookup at run time.
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tank_KP_1", null, IVariable.CreateVariable(tank_KP_1_var, "tank_KP_1_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_TI_1_var = new DoubleVariable("tank_TI_1", string.Empty, 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tank_TI_1", null, IVariable.CreateVariable(tank_TI_1_var, "tank_TI_1_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_TS_1_var = new DoubleVariable("tank_TS_1", string.Empty, 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tank_TS_1", null, IVariable.CreateVariable(tank_TS_1_var, "tank_TS_1_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_ALFA_1_var = new DoubleVariable("tank_ALFA_1", string.Empty, 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tank_ALFA_1", null, IVariable.CreateVariable(tank_ALFA_1_var, "tank_ALFA_1_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_MVHL_1_var = new DoubleVariable("tank_MVHL_1", string.Empty, 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tank_MVHL_1", null, IVariable.CreateVariable(tank_MVHL_1_var, "tank_MVHL_1_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_DMVL_1_var = new DoubleVariable("tank_DMVL_1", string.Empty, 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tank_DMVL_1", null, IVariable.CreateVariable(tank_DMVL_1_var, "tank_DMVL_1_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_REG_CIS_1_var = new DoubleVariable("tank_REG_CIS_1", string.Empty, 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tank_REG_CIS_1", null, IVariable.CreateVariable(tank_REG_CIS_1_var, "tank_REG_CIS_1_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));


            //Tank2
            DoubleVariable tank_KP_2_var = new DoubleVariable("tank_KP_2", string.Empty, 0, this);
            // Tank 2 uses the same parameter names with suffix 2. It is selected when active_input
            // is 2.
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tank_KP_2", null, IVariable.CreateVariable(tank_KP_2_var, "tank_KP_2_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_TI_2_var = new DoubleVariable("tank_TI_2", string.Empty, 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tank_TI_2", null, IVariable.CreateVariable(tank_TI_2_var, "tank_TI_2_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_TS_2_var = new DoubleVariable("tank_TS_2", string.Empty, 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tank_TS_2", null, IVariable.CreateVariable(tank_TS_2_var, "tank_TS_2_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_ALFA_2_var = new DoubleVariable("tank_ALFA_2", string.Empty, 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tank_ALFA_2", null, IVariable.CreateVariable(tank_ALFA_2_var, "tank_ALFA_2_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_MVHL_2_var = new DoubleVariable("tank_MVHL_2", string.Empty, 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tank_MVHL_2", null, IVariable.CreateVariable(tank_MVHL_2_var, "tank_MVHL_2_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_DMVL_2_var = new DoubleVariable("tank_DMVL_2", string.Empty, 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tank_DMVL_2", null, IVariable.CreateVariable(tank_DMVL_2_var, "tank_DMVL_2_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_REG_CIS_2_var = new DoubleVariable("tank_REG_CIS_2", string.Empty, 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tank_REG_CIS_2", null, IVariable.CreateVariable(tank_REG_CIS_2_var, "tank_REG_CIS_2_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));


            //Tank3
            DoubleVariable tank_KP_3_var = new DoubleVariable("tank_KP_3", string.Empty, 0, this);
            // Tank 3 uses the same parameter names with suffix 3. It is selected when active_input
            // is 3.
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tank_KP_3", null, IVariable.CreateVariable(tank_KP_3_var, "tank_KP_3_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_TI_3_var = new DoubleVariable("tank_TI_3", string.Empty, 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tank_TI_3", null, IVariable.CreateVariable(tank_TI_3_var, "tank_TI_3_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_TS_3_var = new DoubleVariable("tank_TS_3", string.Empty, 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tank_TS_3", null, IVariable.CreateVariable(tank_TS_3_var, "tank_TS_3_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_ALFA_3_var = new DoubleVariable("tank_ALFA_3", string.Empty, 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tank_ALFA_3", null, IVariable.CreateVariable(tank_ALFA_3_var, "tank_ALFA_3_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_MVHL_3_var = new DoubleVariable("tank_MVHL_3", string.Empty, 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tank_MVHL_3", null, IVariable.CreateVariable(tank_MVHL_3_var, "tank_MVHL_3_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_DMVL_3_var = new DoubleVariable("tank_DMVL_3", string.Empty, 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tank_DMVL_3", null, IVariable.CreateVariable(tank_DMVL_3_var, "tank_DMVL_3_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_REG_CIS_3_var = new DoubleVariable("tank_REG_CIS_3", string.Empty, 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tank_REG_CIS_3", null, IVariable.CreateVariable(tank_REG_CIS_3_var, "tank_REG_CIS_3_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            #endregion Inputs

            #region Outputs

            // Shared outputs named tank_<param>_out. State 0 overwrites them with the values of
            // whichever tank is active, so the outputs themselves don't say which tank they belong
            // to. Only the tank_reg_<n>_flag outputs tell the tanks apart.
            DoubleVariable tank_KP_out_var = new DoubleVariable("tank_KP_out", string.Empty, 9, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tank_KP_out", tank_KP_out_var, IVariable.CreateVariable(tank_KP_out_var, "tank_KP_out_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Optional, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_TI_out_var = new DoubleVariable("tank_TI_out", string.Empty, 11, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tank_TI_out", tank_TI_out_var, IVariable.CreateVariable(tank_TI_out_var, "tank_TI_out_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Optional, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_TS_out_var = new DoubleVariable("tank_TS_out", string.Empty, 13, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tank_TS_out", tank_TS_out_var, IVariable.CreateVariable(tank_TS_out_var, "tank_TS_out_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Optional, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_ALFA_out_var = new DoubleVariable("tank_ALFA_out", string.Empty, 15, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tank_ALFA_out", tank_ALFA_out_var, IVariable.CreateVariable(tank_ALFA_out_var, "tank_ALFA_out_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Optional, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_MVHL_out_var = new DoubleVariable("tank_MVHL_out", string.Empty, 17, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tank_MVHL_out", tank_MVHL_out_var, IVariable.CreateVariable(tank_MVHL_out_var, "tank_MVHL_out_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Optional, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            DoubleVariable tank_DMVL_out_var = new DoubleVariable("tank_DMVL_out", string.Empty, 19, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tank_DMVL_out", tank_DMVL_out_var, IVariable.CreateVariable(tank_DMVL_out_var, "tank_DMVL_out_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Optional, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            // The strobe that tells the receiving side the parameters are in place. It is set in
            // state 1 after the pause, and cleared in state 2 on acknowledgment, on watchdog
            // abort, and by Initialize.
            BoolVariable tank_const_ber_flag_out_var = new BoolVariable("tank_const_ber_flag_out", string.Empty, false, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tank_const_ber_flag_out", tank_const_ber_flag_out_var, IVariable.CreateVariable(tank_const_ber_flag_out_var, "tank_const_ber_flag_out_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Optional, new Type[] { typeof(BoolVariable), typeof(Int64Variable) })));

            // Like every _out terminal, this is written in state 0 only if the enum has a matching
            // name.
            DoubleVariable tank_REG_CIS_out_var = new DoubleVariable("tank_REG_CIS_out", string.Empty, 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tank_REG_CIS_out", tank_REG_CIS_out_var, IVariable.CreateVariable(tank_REG_CIS_out_var, "tank_REG_CIS_out_default"), TerminalStatus.NecessaryToSolve, TerminalPresence.Optional, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            // One flag per tank, raised in state 2 once const_reg_flag acknowledges (or by the
            // watchdog), and dropped on the falling edge of that tank's write flag in state 3 or
            // state 5. The name tank_reg_<n>_flag is also built by string.Format in Evaluate.
            BoolVariable tank_reg_1_flag_var = new BoolVariable("tank_reg_1_flag", string.Empty, false, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tank_reg_1_flag", tank_reg_1_flag_var, IVariable.CreateVariable(tank_reg_1_flag_var, "tank_reg_1_flag_default"), TerminalStatus.OptionalForSolution, TerminalPresence.Mandatory, new Type[] { typeof(BoolVariable), typeof(Int64Variable) })));

            BoolVariable tank_reg_2_flag_var = new BoolVariable("tank_reg_2_flag", string.Empty, false, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tank_reg_2_flag", tank_reg_2_flag_var, IVariable.CreateVariable(tank_reg_2_flag_var, "tank_reg_2_flag_default"), TerminalStatus.OptionalForSolution, TerminalPresence.Mandatory, new Type[] { typeof(BoolVariable), typeof(Int64Variable) })));

            BoolVariable tank_reg_3_flag_var = new BoolVariable("tank_reg_3_flag", string.Empty, false, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tank_reg_3_flag", tank_reg_3_flag_var, IVariable.CreateVariable(tank_reg_3_flag_var, "tank_reg_3_flag_default"), TerminalStatus.OptionalForSolution, TerminalPresence.Mandatory, new Type[] { typeof(BoolVariable), typeof(Int64Variable) })));

            #endregion Outputs

            #region Parameters

            // Path of the append-mode log file opened by Initialize and WriteLogMessage. It is
            // only used when log_enabled is true.
            StringVariable status_log_var = new StringVariable("status_log", string.Empty, false, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "status_log", status_log_var, IVariable.CreateVariable(status_log_var, "status_log_default"), TerminalStatus.OptionalForSolution, TerminalPresence.Mandatory, typeof(StringVariable))));

            BoolVariable log_enabled_var = new BoolVariable("log_enabled", string.Empty, false, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "log_enabled", log_enabled_var, IVariable.CreateVariable(log_enabled_var, "log_enabled_default"), TerminalStatus.OptionalForSolution, TerminalPresence.Mandatory, typeof(BoolVariable))));

            // Watchdog limit in minutes, default 5. Evaluate compares it with TotalMinutes using a
            // strict greater-than, so a limit of 5 trips only after more than five minutes.
            Int64Variable watchdog_timeout_var = new Int64Variable("watchdog_timeout", string.Empty, 5, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "watchdog_timeout", watchdog_timeout_var, IVariable.CreateVariable(watchdog_timeout_var, "watchdog_timeout_default"), TerminalStatus.OptionalForSolution, TerminalPresence.Mandatory, typeof(Int64Variable))));

            // Although it is created in the parameters region, this terminal is added to m_outputs
            // and is therefore read and written through Outputs. It is set on watchdog abort and
            // cleared by Initialize and at normal completion in state 4.
            BoolVariable reg_comm_error_var = new BoolVariable("reg_comm_error", string.Empty, false, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "reg_comm_error", reg_comm_error_var, IVariable.CreateVariable(reg_comm_error_var, "reg_comm_error_default"), TerminalStatus.OptionalForSolution, TerminalPresence.Mandatory, new Type[] { typeof(BoolVariable), typeof(Int64Variable) })));
            #endregion Parameters
        }

        /// <summary>
        /// Number of the tank being served, from 1 to 3, or 0 for none. It is set when a request is
        /// taken from the queue, and cleared in state 3 on acknowledgment and in the state 5
        /// release.
        /// </summary>
        private int active_input = 0;
        /// <summary>
        /// Step of the write sequence, from 0 to 5; 5 is the recovery state entered on watchdog
        /// abort. It is reset to 0 whenever a new request is taken.
        /// </summary>
        private int state = 0;
        /// <summary>
        /// True from the moment a request is taken until state 4 completes or state 5 releases.
        /// While it is true the queue is not consumed.
        /// </summary>
        private bool write_in_progress = false;
        /// <summary>
        /// Log writer, opened lazily in append mode with AutoFlush and kept open across calls. It
        /// stays null if logging is off or opening failed.
        /// </summary>
        private StreamWriter sw;

        /// <summary>
        /// FIFO of tank numbers waiting to be served, with the oldest at index 0. Duplicates are
        /// allowed: if tank 2's flag rises twice before being served, the queue holds [2, 2] and
        /// tank 2 is processed twice.
        /// </summary>
        private System.Collections.Generic.List<int> writeRequestQueue = new System.Collections.Generic.List<int>();

        /// <summary>
        /// Environment time at which the current request was taken. The watchdog measures from
        /// here.
        /// </summary>
        private DateTime watch_dog;
        /// <summary>
        /// Start of the pause after the parameters are copied. It is taken from DateTime.UtcNow and
        /// then compared in state 1 against environment.CurrentUtcTime.
        /// </summary>
        private DateTime ber_pause;


        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="guid">Function node identifier.</param>
        public C202_TORRIRENTankSelectionNode(Guid guid) : base(guid)
        {
            // Terminals must exist before Initialize, Evaluate or CopyTerminals touch them.
            CreateTerminals();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public C202_TORRIRENTankSelectionNode() : this(Guid.Empty)
        {
        }

        #endregion Constructors

        #region FunctionNode methods

        /// <summary>
        /// Initializes the function node.
        /// </summary>
        /// <param name="environment">Environment evaluation parameters.</param>
        /// <param name="reason">Set to true to cause a reinitialization.</param>
        public override void Initialize(Environment environment, InitializationReason reason)
        {
            // Seeds each edge memory with the input's present value before Evaluate starts
            // sampling it on every call.
            mem_write_1.Initialize(Inputs["write_to_reg_1_flag"].Variable.GetBoolValue());
            mem_write_2.Initialize(Inputs["write_to_reg_2_flag"].Variable.GetBoolValue());
            mem_write_3.Initialize(Inputs["write_to_reg_3_flag"].Variable.GetBoolValue());
            mem_reg.Initialize(Inputs["const_reg_flag"].Variable.GetBoolValue());

            // Drops any sequence in progress. The state field is left as it is, but it is reset to
            // 0 when the next request is taken, because write_in_progress is now false.
            active_input = 0;
            write_in_progress = false;

            // Clears the strobe and all reg flags and commits them, so downstream blocks start
            // from false.
            Outputs["tank_const_ber_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["tank_const_ber_flag_out"].Variable.CommitValue(true, true);

            Outputs["tank_reg_1_flag"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["tank_reg_1_flag"].Variable.CommitValue(true, true);

            Outputs["tank_reg_2_flag"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["tank_reg_2_flag"].Variable.CommitValue(true, true);

            Outputs["tank_reg_3_flag"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["tank_reg_3_flag"].Variable.CommitValue(true, true);

            Outputs["reg_comm_error"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);


            // Opens the log only if none is open yet. An IOException is swallowed, so
            // initialization continues without a log, and WriteLogMessage tries to open it again
            // later.
            if (Parameters["log_enabled"].Variable.GetBoolValue())
            {
                try
                {
                    if (sw == null)
                    {
                        sw = new StreamWriter(Parameters["status_log"].Variable.GetStringValue(""), true);
                        sw.AutoFlush = true;
                    }
                }
                catch (IOException)
                {
                }
            }
            // Requests queued before reinitialization are discarded.
            writeRequestQueue.Clear();
        }

        /// <summary>
        /// Inputs terminals collection.
        /// </summary>
        public override TerminalCollection Inputs
        {
            get { return m_inputs; }
        }

        /// <summary>
        /// Outputs terminals collection.
        /// </summary>
        public override TerminalCollection Outputs
        {
            get { return m_outputs; }
        }

        /// <summary>
        /// Parameters terminals collection.
        /// </summary>
        public override TerminalCollection Parameters
        {
            get { return m_parameters; }
        }

        /// <summary>
        /// Appends one line to the status log, and does nothing when log_enabled is false. It opens
        /// the writer if needed. If the open file's name differs from the current status_log value,
        /// it closes and reopens, so a changed path takes effect. IOException is swallowed, so a
        /// logging failure never interrupts Evaluate.
        /// </summary>
        public void WriteLogMessage(string message)
        {
            if (Parameters["log_enabled"].Variable.GetBoolValue())
            {
                try
                {
                    if (sw == null)
                    {
                        sw = new StreamWriter(Parameters["status_log"].Variable.GetStringValue(""), true);
                        sw.AutoFlush = true;
                    }
                    // The name check applies only when the writer sits on a FileStream; other
                    // streams are used as they are.
                    if (sw.BaseStream is FileStream && ((FileStream)sw.BaseStream).Name != this.Parameters["status_log"].Variable.GetStringValue(""))
                    {
                        sw.Close();
                        sw = null;
                        sw = new StreamWriter(Parameters["status_log"].Variable.GetStringValue(""), true);
                        sw.AutoFlush = true;
                    }
                    sw.WriteLine(message);
                }
                catch (IOException)
                {
                }
            }

        }

        /// <summary>
        /// Evaluates the function node.
        /// </summary>
        /// <param name="environment">Environment evaluation parameters.</param>
        public override void Evaluate(Environment environment)
        {
            // All four inputs are sampled at the start of every call, before any edge test, so the
            // edge checks below and in the state machine refer to this call's sample.
            mem_write_1.Val = Inputs["write_to_reg_1_flag"].Variable.GetBoolValue();
            mem_write_2.Val = Inputs["write_to_reg_2_flag"].Variable.GetBoolValue();
            mem_write_3.Val = Inputs["write_to_reg_3_flag"].Variable.GetBoolValue();
            mem_reg.Val = Inputs["const_reg_flag"].Variable.GetBoolValue();

            // Checks run in tank order, so requests that rise in the same call are queued 1, then
            // 2, then 3. For example, if 3 and 2 rise together while idle, the queue becomes [2,
            // 3] and tank 2 is served first.
            if (mem_write_1.IsRisingEdge)
                writeRequestQueue.Add(1);
            if (mem_write_2.IsRisingEdge)
                writeRequestQueue.Add(2);
            if (mem_write_3.IsRisingEdge)
                writeRequestQueue.Add(3);

            #region FSA

            // A new request is taken only when idle. write_in_progress becomes true here, so the
            // switch below runs state 0 in this same call and copies the parameters at once.
            if (write_in_progress == false)
            {
                if (writeRequestQueue.Count > 0)
                {
                    active_input = writeRequestQueue[0];
                    write_in_progress = true;
                    writeRequestQueue.RemoveAt(0);
                    state = 0;
                    watch_dog = environment.CurrentUtcTime;
                }
                // In practice active_input is nonzero here only right after a request was taken.
                // Every path that clears write_in_progress leaves active_input at 0, because state
                // 3 clears it before state 4 and the state 5 release clears it itself.
                if (active_input != 0)
                {
                    WriteLogMessage("\n\n" + DateTime.Now.ToString() + " PID write sequence started -> removed form requestQueue : Input = " + active_input);
                }
            }
            else if (state != 5)
            {
                // The watchdog runs only while a request is in progress and not already aborted,
                // and it counts from the time the request was taken. With a limit of 5, a request
                // taken at time t trips on the first Evaluate after more than five minutes;
                // exactly 5.0 minutes does not trip.
                DateTime current_time = environment.CurrentUtcTime;
                TimeSpan interval = current_time.Subtract(watch_dog);
                if (interval.TotalMinutes > Parameters["watchdog_timeout"].Variable.GetInt64Value())
                {
                    // In state 2 the active tank's reg flag has not been raised yet, so it is
                    // raised here together with every queued tank's flag. In other states only the
                    // queued tanks' flags are raised. State 5 then drops each flag as its write
                    // flag falls.
                    if (state == 2)
                    {
                        var varname = string.Format("tank_reg_{0}_flag", active_input);
                        Outputs[varname].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                        foreach (int i in writeRequestQueue)
                        {
                            varname = string.Format("tank_reg_{0}_flag", i);
                            Outputs[varname].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                        }
                    }
                    else
                    {
                        foreach (int i in writeRequestQueue)
                        {
                            var varname = string.Format("tank_reg_{0}_flag", i);
                            Outputs[varname].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                        }
                    }

                    // The abort clears the strobe, raises the error, empties the queue and enters
                    // state 5. Because the switch follows, case 5 runs in this same call.
                    Outputs["tank_const_ber_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                    Outputs["reg_comm_error"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    writeRequestQueue.Clear();
                    state = 5;
                }
            }

            if (write_in_progress == true)
            {
                switch (state)
                {
                    // The parameters are copied unconditionally and the pause starts, so this
                    // state lasts exactly one call.
                    case 0:
                        {
                            //Zapisi vsechny parametry PID
                            var tank_parameters = Enum.GetNames(typeof(TORRIRENTankPIDParams));
                            WriteLogMessage(DateTime.Now.ToString() + "    ---- PID params transmisson:");
                            foreach (var parameter_name in tank_parameters)
                            {
                                // The parameter names come from the TORRIRENTankPIDParams enum
                                // names. Each name must have a matching input "tank_<name>_<1..3>"
                                // and output "tank_<name>_out", or the terminal lookup fails. For
                                // example, KP with tank 2 reads tank_KP_2 and writes tank_KP_out.
                                var varname = string.Format("tank_{0}_{1}", parameter_name, active_input); //tank_TIxx_y
                                var outvarname = string.Format("tank_{0}_out", parameter_name); //tank_TIxx_out
                                Outputs[outvarname].Variable.SetDoubleValue(Inputs[varname].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
                                WriteLogMessage("\t\t" + outvarname + " = " + Inputs[varname].Variable.GetDoubleValue());
                            }
                            // State 1 measures the pause from here.
                            ber_pause = DateTime.UtcNow;
                            state = 1;
                        }
                        break;
                    // The strobe rises on the first call where more than five seconds have passed
                    // since the copy; exactly 5.0 seconds keeps waiting. The strobe never rises in
                    // the same call as the copy.
                    case 1:
                        {
                            state = 1;
                            if (environment.CurrentUtcTime.Subtract(ber_pause).TotalSeconds > 5)
                            {
                                Outputs["tank_const_ber_flag_out"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                                WriteLogMessage(DateTime.Now.ToString() + "input transmitted to output (const_ber_out = true) :  ActiveInput = " + active_input);
                                state = 2;
                            }
                        }
                        break;
                    // Advances only while the strobe is still high and const_reg_flag is high. It
                    // then raises the active tank's reg flag and drops the strobe. At most one of
                    // the three branches can match, because active_input holds a single tank
                    // number.
                    case 2:
                        if (active_input == 1 &&
                            Outputs["tank_const_ber_flag_out"].Variable.GetBoolValue() &&
                            Inputs["const_reg_flag"].Variable.GetBoolValue())
                        {
                            
                            state = 3;
                            Outputs["tank_reg_1_flag"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                            Outputs["tank_const_ber_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                            WriteLogMessage(DateTime.Now.ToString() + "  reg signal from MelseC :  Input = " + active_input);
                        }
                        if (active_input == 2 &&
                            Outputs["tank_const_ber_flag_out"].Variable.GetBoolValue() &&
                            Inputs["const_reg_flag"].Variable.GetBoolValue())
                        {
                            state = 3;
                            Outputs["tank_reg_2_flag"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                            Outputs["tank_const_ber_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                            WriteLogMessage(DateTime.Now.ToString() + "reg signal from MelseC :  ActiveInput = " + active_input);
                        }
                        if (active_input == 3 &&
                            Outputs["tank_const_ber_flag_out"].Variable.GetBoolValue() &&
                            Inputs["const_reg_flag"].Variable.GetBoolValue())
                        {
                            state = 3;
                            Outputs["tank_reg_3_flag"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                            Outputs["tank_const_ber_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                            WriteLogMessage(DateTime.Now.ToString() + "  reg signal from MelseC :  Input = " + active_input);
                        }
                        break;
                    // Waits for the falling edge of the active tank's own write flag, and then
                    // drops that tank's reg flag. active_input is cleared here, so once state 4
                    // finishes the idle branch sees 0.
                    case 3:
                        if (active_input == 1 && mem_write_1.IsFallingEdge)
                        {
                            state = 4;
                            active_input = 0;
                           Outputs["tank_reg_1_flag"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                            WriteLogMessage(DateTime.Now.ToString() + " Tank ACK (tank_reg_falling) :  Input = " + active_input);
                        }
                        if (active_input == 2 && mem_write_2.IsFallingEdge)
                        {
                            state = 4;
                            active_input = 0;
                            Outputs["tank_reg_2_flag"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                            WriteLogMessage(DateTime.Now.ToString() + " Tank ACK (tank_reg_falling) :  Input = " + active_input);
                        }
                        if (active_input == 3 && mem_write_3.IsFallingEdge)
                        {
                            state = 4;
                            active_input = 0;
                            Outputs["tank_reg_3_flag"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                            WriteLogMessage(DateTime.Now.ToString() + " Tank ACK (tank_reg_falling) :  Input = " + active_input);
                        }
                        break;
                    // Completes once const_reg_flag is low, and clears reg_comm_error. The next
                    // queued request is taken at the start of the following call, because
                    // dequeueing happens before this switch.
                    case 4:
                        if (Inputs["const_reg_flag"].Variable.GetBoolValue() == false)
                        {
                            state = 0;
                            write_in_progress = false;
                            WriteLogMessage(DateTime.Now.ToString() + "  reg signal from MelseC -> falling edge PID Written :  Input = " + active_input);
                            Outputs["reg_comm_error"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                        }
                        break;
                    // Recovery after a watchdog abort. Each reg flag raised by the abort is
                    // dropped when its tank's write flag falls. Rising edges during this state
                    // still add to the now-emptied queue, and those requests are served after the
                    // release.
                    case 5: //LEAVE
                        if (mem_write_1.IsFallingEdge)
                        {
                            Outputs["tank_reg_1_flag"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                            WriteLogMessage(DateTime.Now.ToString() + "Fake Tank ACK (tank_reg_falling) :  Input = " + active_input);
                        }
                        if (mem_write_2.IsFallingEdge)
                        {
                            Outputs["tank_reg_2_flag"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                            WriteLogMessage(DateTime.Now.ToString() + "Fake Tank ACK (tank_reg_falling) :  Input = " + active_input);
                        }
                        if (mem_write_3.IsFallingEdge)
                        {
                            Outputs["tank_reg_3_flag"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                            WriteLogMessage(DateTime.Now.ToString() + "Fake Tank ACK (tank_reg_falling) :  Input = " + active_input);
                        }
                        // The sequence returns to idle only when all three write flags are low at
                        // the same time, whatever edges were seen.
                        bool is_still_writing = Inputs["write_to_reg_3_flag"].Variable.GetBoolValue();
                        is_still_writing |= (Inputs["write_to_reg_2_flag"].Variable.GetBoolValue());
                        is_still_writing |= (Inputs["write_to_reg_1_flag"].Variable.GetBoolValue());
                        if (!is_still_writing)
                        {
                            state = 0;
                            active_input = 0;
                            write_in_progress = false;
                        }
                        break;
                    default:
                        break;
                }
            }

            #endregion FSA
        }

        

        /// <summary>
        /// Creates a node with the given identifier and copies the terminals onto it. The runtime
        /// fields (queue, state, timers and log writer) are not copied here, so the clone starts
        /// with the values its constructor gives them.
        /// </summary>
        public override FunctionNode VirtualClone(Guid guid)
        {
            C202_TORRIRENTankSelectionNode fn = new C202_TORRIRENTankSelectionNode(guid);
            base.CopyTerminals(fn);
            return fn;
        }
        #endregion FunctionNode methods
    }
}
