/*
 * Builds every terminal of C200_TORRIRENTankControlNode in one pass and stores them in three fresh
 * collections: inputs in m_inputs, outputs in m_outputs and parameters in m_parameters. Each
 * terminal comes from TerminalParameters.CreateParameters with this node as owner, a name, a
 * datalink, a variable made by IVariable.CreateVariable, a TerminalStatus, a TerminalPresence and
 * one or two accepted variable types. Inputs pass a null datalink and build their variable inline.
 * Outputs and parameters first create a local variable and pass that same object both as datalink
 * and into CreateVariable. The three fields are reassigned rather than extended, so calling the
 * method again replaces every terminal and variable built before.
 */
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Terminal = RALROVO.EvaluationEngine.FBD.Terminals.Terminal;


namespace RALROVO.AlvoTix.FBDAdvancedControl
{
	public partial class C200_TORRIRENTankControlNode : FunctionNode
	{
		#region Private methods

		/// <summary>
		/// Takes no arguments and returns nothing; its whole effect is the three collections it
		/// assigns. Terminals go into each collection one AddTerminal call at a time, in the order
		/// the blocks are written. Each block builds a new variable object owned by this node, so
		/// no two terminals share a variable instance.
		/// </summary>
		private void CreateTerminals()
		{
			// Assigning a new TerminalCollection discards whatever m_inputs held before, so inputs
			// from an earlier call are dropped rather than merged with the ones added below.
			m_inputs = new TerminalCollection();
			// Every input block has the same shape: owner, name, a null datalink, a variable
			// created inline from a new typed variable plus a second name string, then status,
			// presence and the accepted types. The name string appears both as the terminal name
			// and as the first constructor argument of the variable, so a rename has to change
			// both. tank_cislo_faze is built on Int64Variable but lists DoubleVariable as a second
			// accepted type, a pairing repeated only by tank_ster_filtru_rc at the end of the
			// inputs.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_cislo_faze",												// name
				null,															// datalink
				IVariable.CreateVariable(new Int64Variable("tank_cislo_faze", "", 0,this), "tank_cislo_faze_default"),								// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.MANDATORY,										// presence
				typeof(Int64Variable),
				typeof(DoubleVariable))));
			// tank_ster_filtru_cteni is built on Int64Variable and lists Int64Variable alone as
			// its accepted type, unlike tank_cislo_faze just above, which lists both integer and
			// double.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_ster_filtru_cteni",										// name
				null,															// datalink
				IVariable.CreateVariable(new Int64Variable("tank_ster_filtru_cteni", "", 0,this), "tank_ster_filtru_cteni_default"),								// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.MANDATORY,										// presence
				typeof(Int64Variable))));
			// tank_t_ster is a DoubleVariable input that accepts only DoubleVariable. Like every
			// input from tank_cislo_faze through tank_fic_pv, it is created ENABLE and MANDATORY.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_t_ster",													// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_t_ster", "", 0,this), "tank_t_puda_default"),								// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.MANDATORY,										// presence
				typeof(DoubleVariable))));
			// tank_ster_cas2 is built on DoubleVariable and lists Int64Variable as a second
			// accepted type. tank_ster_cas3, tank_ster_cas4 and tank_ster_cas1 below use the same
			// pair in the same order, so a change to one of these type lists leaves the four with
			// different lists unless all are edited together.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_ster_cas2",												// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_ster_cas2", "", 0,this), "tank_ster_cas2_default"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.MANDATORY,										// presence
				typeof(DoubleVariable),
				typeof(Int64Variable))));
			// tank_t_puda is created in the same way as tank_t_ster: a DoubleVariable with a
			// single accepted type, ENABLE and MANDATORY.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_t_puda",													// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_t_puda", "", 0,this),"tank_t_puda_default"),										// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.MANDATORY,										// presence
				typeof(DoubleVariable))));
			// tank_ster_cas3 repeats the DoubleVariable-then-Int64Variable type list of
			// tank_ster_cas2. Its second CreateVariable argument follows the usual input pattern
			// of the name plus _default, here tank_ster_cas3_default.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_ster_cas3",												// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_ster_cas3", "", 0,this), "tank_ster_cas3_default"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.MANDATORY,										// presence
				typeof(DoubleVariable),
				typeof(Int64Variable))));
			// tank_tis_pv starts a run of four inputs, tank_tis_pv, tank_tic_pv, tank_pic_pv and
			// tank_fic_pv. The blocks are identical apart from the name strings: each is a
			// DoubleVariable, accepts only DoubleVariable, and is ENABLE and MANDATORY.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_tis_pv",													// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_tis_pv", "", 0,this), "tank_tis_pv_default"),								// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.MANDATORY,										// presence
				typeof(DoubleVariable))));
			// tank_tic_pv follows the same shape; its CreateVariable name is derived from the
			// terminal name, tank_tic_pv giving tank_tic_pv_default.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_tic_pv",													// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_tic_pv", "", 0,this), "tank_tic_pv_default"),									// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.MANDATORY,										// presence
				typeof(DoubleVariable))));
			// tank_pic_pv is the third of the four process-value inputs and is built exactly like
			// tank_tic_pv.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_pic_pv",													// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_pic_pv", "", 0,this), "tank_pic_pv_default"),									// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.MANDATORY,										// presence
				typeof(DoubleVariable))));
			// tank_fic_pv ends the run of MANDATORY DoubleVariable inputs before the first
			// CONDITIONAL input.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_fic_pv",													// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_fic_pv", "", 0,this), "tank_fic_pv_default"),									// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.MANDATORY,										// presence
				typeof(DoubleVariable))));
			// tank_o2_pv is the first input whose presence is CONDITIONAL instead of MANDATORY.
			// tank_ph_pv right after it uses the same setting, and the inputs from
			// tank_povoleni_otevreni_vody to tank_ster_cas1 return to MANDATORY.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_o2_pv",													// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_o2_pv", "", 0,this), "tank_o2_pv_default"),									// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable))));
			// tank_ph_pv matches tank_o2_pv in type, accepted type and presence; only the name
			// strings differ, tank_ph_pv and tank_ph_pv_default.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_ph_pv",													// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_ph_pv", "", 0,this), "tank_ph_pv_default"),									// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable))));
			// tank_povoleni_otevreni_vody is an Int64Variable input with a single accepted type.
			// Its second CreateVariable argument is the terminal name itself, with no _default
			// suffix, so here that argument and the variable's own name are the same string.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_povoleni_otevreni_vody",									// name
				null,															// datalink
				IVariable.CreateVariable(new Int64Variable("tank_povoleni_otevreni_vody", "", 0,this), "tank_povoleni_otevreni_vody"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.MANDATORY,										// presence
				typeof(Int64Variable))));
			// tank_prep_t_1, tank_prep_t_2 and tank_prep_t_3 are three consecutive MANDATORY
			// DoubleVariable inputs built identically apart from their names. Each second
			// CreateVariable argument is the name plus _default.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_prep_t_1",												// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_prep_t_1", "", 0,this), "tank_prep_t_1_default"),								// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.MANDATORY,										// presence
				typeof(DoubleVariable))));
			// tank_prep_t_2 is the middle entry of the prep_t run and has the same type, status
			// and presence as its neighbours.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_prep_t_2",												// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_prep_t_2", "", 0,this), "tank_prep_t_2_default"),								// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.MANDATORY,										// presence
				typeof(DoubleVariable))));
			// tank_prep_t_3 closes the prep_t run and is still a MANDATORY DoubleVariable input.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_prep_t_3",												// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_prep_t_3", "", 0,this), "tank_prep_t_3_default"),								// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.MANDATORY,										// presence
				typeof(DoubleVariable))));
			// tank_povoleni_zap_reg_pretlaku is an Int64Variable input with Int64Variable as its
			// only accepted type. Its name ends with the same zap_reg_pretlaku as the output
			// tank_zap_reg_pretlaku further down.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_povoleni_zap_reg_pretlaku",								// name
				null,															// datalink
				IVariable.CreateVariable(new Int64Variable("tank_povoleni_zap_reg_pretlaku", "", 0,this),"tank_povoleni_zap_reg_pretlaku_default"),// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.MANDATORY,										// presence
				typeof(Int64Variable))));
			// tank_zakaz_TSV is the first BoolVariable input. It accepts only BoolVariable and is
			// MANDATORY, unlike the later BoolVariable inputs, from tank_start_faze_loaded on,
			// which are all CONDITIONAL.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_zakaz_TSV",												// name
				null,															// datalink
				IVariable.CreateVariable(new BoolVariable("tank_zakaz_TSV", "", 0,this), "tank_zakaz_TSV_default"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.MANDATORY,										// presence
				typeof(BoolVariable))));
			// tank_zakaz_FSV mirrors tank_zakaz_TSV; only the TSV/FSV part of the two name strings
			// differs.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_zakaz_FSV",												// name
				null,															// datalink
				IVariable.CreateVariable(new BoolVariable("tank_zakaz_FSV", "", 0,this), "tank_zakaz_FSV_default"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.MANDATORY,										// presence
				typeof(BoolVariable))));
			// tank_t_likvidace is a MANDATORY DoubleVariable input. Its name shares t_likvidace
			// with the outputs tank_t_likvidace_pokles_max and tank_nizka_t_likvidace.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_t_likvidace",												// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_t_likvidace", "", 0,this), "tank_t_likvidace_default"),						// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.MANDATORY,										// presence
				typeof(DoubleVariable))));
			// tank_ster_cas4 uses the same DoubleVariable-then-Int64Variable type list as
			// tank_ster_cas2 and tank_ster_cas3. It comes before tank_ster_cas1, so the four
			// ster_cas inputs are added in the order cas2, cas3, cas4, cas1, not in numeric order.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_ster_cas4",												// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_ster_cas4", "", 0,this), "tank_ster_cas4_default"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.MANDATORY,										// presence
				typeof(DoubleVariable),
				typeof(Int64Variable))));
			// tank_t_vyvareni is a MANDATORY DoubleVariable input whose name shares t_vyvareni
			// with the outputs tank_t_vyvareni_pokles_max and tank_nizka_t_vyvareni.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_t_vyvareni",												// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_t_vyvareni", "", 0,this), "tank_t_vyvareni_default"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.MANDATORY,										// presence
				typeof(DoubleVariable))));
			// tank_ster_cas1 is the last ster_cas input and the last MANDATORY input of the
			// collection. It is added after cas4, and its type list matches the other three.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_ster_cas1",												// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_ster_cas1", "", 0,this), "tank_ster_cas1_default"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.MANDATORY,										// presence
				typeof(DoubleVariable),
				typeof(Int64Variable))));
			// tank_start_faze_loaded begins the tail of the inputs, and every input from here to
			// tank_ster_filtru_rc is CONDITIONAL. It is a BoolVariable with one accepted type; its
			// name pairs with the output tank_load_start_faze.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_start_faze_loaded",										// name
				null,															// datalink
				IVariable.CreateVariable(new BoolVariable("tank_start_faze_loaded", "", 0,this), "tank_start_faze_loaded_default"),				// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_params_loaded is a CONDITIONAL BoolVariable input; its name pairs with the
			// output tank_load_params added near the end of the outputs.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_params_loaded",											// name
				null,															// datalink
				IVariable.CreateVariable(new BoolVariable("tank_params_loaded", "", 0,this), "tank_params_loaded_default"),						// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_start_faze_internal is the only input built on DateTimeVariable, and it accepts
			// DateTimeVariable alone. The only other DateTimeVariable in the method is the output
			// tank_start_faze.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_start_faze_internal",										// name
				null,															// datalink
				IVariable.CreateVariable(new DateTimeVariable("tank_start_faze_internal", "", 0,this), "tank_start_faze_internal_default"),		// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DateTimeVariable))));
			// tank_start_faze_saved is a CONDITIONAL BoolVariable input whose name pairs with the
			// output tank_save_start_faze.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_start_faze_saved",										// name
				null,															// datalink
				IVariable.CreateVariable(new BoolVariable("tank_start_faze_saved", "", 0,this), "tank_start_faze_saved_default"),				// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_tic_man_in, tank_fic_man_in and tank_pic_man_in are BoolVariable inputs added
			// in tic, fic, pic order. The outputs tank_tic_man, tank_fic_man and tank_pic_man
			// carry the same names without _in and the same type.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_tic_man_in",												// name
				null,															// datalink
				IVariable.CreateVariable(new BoolVariable("tank_tic_man_in", "", 0,this), "tank_tic_man_in_default"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_fic_man_in is the second of the man_in group and is built exactly like
			// tank_tic_man_in.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_fic_man_in",												// name
				null,															// datalink
				IVariable.CreateVariable(new BoolVariable("tank_fic_man_in", "", 0,this), "tank_fic_man_in_default"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_pic_man_in closes the man_in group; as in the other two, its CreateVariable
			// name is the terminal name plus _default.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_pic_man_in",												// name
				null,															// datalink
				IVariable.CreateVariable(new BoolVariable("tank_pic_man_in", "", 0,this), "tank_pic_man_in_default"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_tic_mvm_in, tank_fic_mvm_in and tank_pic_mvm_in are DoubleVariable inputs that
			// also list Int64Variable. The matching outputs tank_tic_mvm, tank_fic_mvm and
			// tank_pic_mvm list DoubleVariable alone, so the output side accepts a narrower set of
			// types than the inputs.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_tic_mvm_in",												// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_tic_mvm_in", "", 0,this), "tank_tic_mvm_in_default"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable),
				typeof(Int64Variable))));
			// tank_fic_mvm_in has the same two accepted types and CONDITIONAL presence as
			// tank_tic_mvm_in.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_fic_mvm_in",												// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_fic_mvm_in", "", 0,this), "tank_fic_mvm_in_default"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable),
				typeof(Int64Variable))));
			// tank_pic_mvm_in ends the mvm_in group and keeps the
			// DoubleVariable-then-Int64Variable order.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_pic_mvm_in",												// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_pic_mvm_in", "", 0,this), "tank_pic_mvm_in_default"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable),
				typeof(Int64Variable))));
			// tank_tic_sv_in, tank_fic_sv_in and tank_pic_sv_in follow the same pattern as the
			// mvm_in group: a DoubleVariable that also accepts Int64Variable. The outputs
			// tank_tic_sv, tank_fic_sv and tank_pic_sv accept DoubleVariable only.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_tic_sv_in",												// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_tic_sv_in", "", 0,this), "tank_tic_sv_in_default"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable),
				typeof(Int64Variable))));
			// tank_fic_sv_in is the middle entry of the sv_in group and is built like its
			// neighbours.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_fic_sv_in",												// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_fic_sv_in", "", 0,this), "tank_fic_sv_in_default"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable),
				typeof(Int64Variable))));
			// tank_pic_sv_in closes the sv_in group; CreateVariable gets tank_pic_sv_in_default.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_pic_sv_in",												// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_pic_sv_in", "", 0,this), "tank_pic_sv_in_default"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable),
				typeof(Int64Variable))));
			// tank_pid_wrote is a CONDITIONAL BoolVariable input. Its name shares pid with the
			// Bool output tank_write_pid_to_reg and the Int64 output tank_active_pid_set.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_pid_wrote",												// name
				null,															// datalink
				IVariable.CreateVariable(new BoolVariable("tank_pid_wrote", "", 0,this),"tank_pid_wrote_default"),									// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_VI_PV starts five inputs, tank_VI_PV, tank_CPI_PV, tank_REG_MVHL_PIC_S0,
			// tank_REG_MVHL_FIC_S0 and tank_FIC_MV, whose second CreateVariable argument is the
			// terminal name unchanged instead of the name plus _default. All five are
			// DoubleVariable inputs that also accept Int64Variable.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_VI_PV",													// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_VI_PV", "", 0,this), "tank_VI_PV"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable),
				typeof(Int64Variable))));
			// tank_CPI_PV is built exactly like tank_VI_PV, with the terminal name reused as the
			// CreateVariable name.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_CPI_PV",													// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_CPI_PV", "", 0,this), "tank_CPI_PV"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable),
				typeof(Int64Variable))));
			// tank_REG_MVHL_PIC_S0 and tank_REG_MVHL_FIC_S0 share the REG_MVHL prefix with the
			// outputs tank_REG_MVHL_COUNTED_PIC and tank_REG_MVHL_COUNTED_FIC. The inputs accept
			// both numeric types; the outputs accept only DoubleVariable.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_REG_MVHL_PIC_S0",											// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_REG_MVHL_PIC_S0", "", 0,this), "tank_REG_MVHL_PIC_S0"),				// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable),
				typeof(Int64Variable))));
			// tank_REG_MVHL_FIC_S0 differs from the PIC entry above only in the PIC/FIC part of
			// its name strings.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_REG_MVHL_FIC_S0",											// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_REG_MVHL_FIC_S0", "", 0,this), "tank_REG_MVHL_FIC_S0"),				// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable),
				typeof(Int64Variable))));
			// tank_FIC_MV is the last of the five inputs that reuse their own name as the
			// CreateVariable argument.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_FIC_MV",													// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_FIC_MV", "", 0,this), "tank_FIC_MV"),						// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable),
				typeof(Int64Variable))));
			// tank_konst_ber is a CONDITIONAL BoolVariable input and, unlike the readflag inputs
			// after it, is created ENABLE.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_konst_ber",												// name
				null,															// datalink
				IVariable.CreateVariable(new BoolVariable("tank_konst_ber", "", 0,this), "tank_konst_ber_default"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_tic_man_readflag is the first input created with TerminalStatus.DISABLE. The
			// nine readflag inputs from here to tank_fic_sv_readflag, plus
			// tank_ster_filtru_readflag, are all DISABLE; every other input in the collection is
			// ENABLE.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_tic_man_readflag",										// name
				null,															// datalink
				IVariable.CreateVariable(new BoolVariable("tank_tic_man_readflag", "", 0,this), "tank_tic_man_readflag_default"),				// variable
				TerminalStatus.DISABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// Within each readflag triple the order is tic, pic, fic. That differs from the tic,
			// fic, pic order of the man_in, mvm_in and sv_in inputs, so code that pairs them by
			// position would mismatch the pic and fic entries.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_pic_man_readflag",										// name
				null,															// datalink
				IVariable.CreateVariable(new BoolVariable("tank_pic_man_readflag", "", 0,this), "tank_pic_man_readflag_default"),				// variable
				TerminalStatus.DISABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_fic_man_readflag completes the man triple of readflags; like the others it is a
			// DISABLE, CONDITIONAL BoolVariable.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_fic_man_readflag",										// name
				null,															// datalink
				IVariable.CreateVariable(new BoolVariable("tank_fic_man_readflag", "", 0,this), "tank_fic_man_readflag_default"),				// variable
				TerminalStatus.DISABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_tic_mvm_readflag starts the mvm triple of readflags, again in tic, pic, fic
			// order.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_tic_mvm_readflag",										// name
				null,															// datalink
				IVariable.CreateVariable(new BoolVariable("tank_tic_mvm_readflag", "", 0,this), "tank_tic_mvm_readflag_default"),				// variable
				TerminalStatus.DISABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_pic_mvm_readflag is the second mvm readflag and is built like the rest.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_pic_mvm_readflag",										// name
				null,															// datalink
				IVariable.CreateVariable(new BoolVariable("tank_pic_mvm_readflag", "", 0,this), "tank_pic_mvm_readflag_default"),				// variable
				TerminalStatus.DISABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_fic_mvm_readflag closes the mvm triple.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_fic_mvm_readflag",										// name
				null,															// datalink
				IVariable.CreateVariable(new BoolVariable("tank_fic_mvm_readflag", "", 0,this), "tank_fic_mvm_readflag_default"),				// variable
				TerminalStatus.DISABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_tic_sv_readflag starts the sv triple of readflags.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_tic_sv_readflag",											// name
				null,															// datalink
				IVariable.CreateVariable(new BoolVariable("tank_tic_sv_readflag", "", 0,this), "tank_tic_sv_readflag_default"),					// variable
				TerminalStatus.DISABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_pic_sv_readflag is the middle entry of the sv triple.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_pic_sv_readflag",											// name
				null,															// datalink
				IVariable.CreateVariable(new BoolVariable("tank_pic_sv_readflag", "", 0,this), "tank_pic_sv_readflag_default"),					// variable
				TerminalStatus.DISABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_fic_sv_readflag closes the nine consecutive readflag inputs; the next inputs
			// return to ENABLE.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_fic_sv_readflag",											// name
				null,															// datalink
				IVariable.CreateVariable(new BoolVariable("tank_fic_sv_readflag", "", 0,this), "tank_fic_sv_readflag_default"),					// variable
				TerminalStatus.DISABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_tic_mv_in, tank_fic_mv_in and tank_pic_mv_in are ENABLE, CONDITIONAL
			// DoubleVariable inputs that also accept Int64Variable, added in tic, fic, pic order
			// like the other _in groups.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_tic_mv_in",												// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_tic_mv_in", "", 0,this), "tank_tic_mv_in_default"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable),
				typeof(Int64Variable))));
			// tank_fic_mv_in has the same type list and status as tank_tic_mv_in.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_fic_mv_in",												// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_fic_mv_in", "", 0,this), "tank_fic_mv_in_default"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable),
				typeof(Int64Variable))));
			// tank_pic_mv_in is the last of the mv_in group.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_pic_mv_in",												// name
				null,															// datalink
				IVariable.CreateVariable(new DoubleVariable("tank_pic_mv_in", "", 0,this), "tank_pic_mv_in_default"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable),
				typeof(Int64Variable))));
			// tank_ster_filtru_readflag is DISABLE like the other readflags but is added here,
			// after the mv_in group, rather than beside them. Its name shares ster_filtru with the
			// inputs tank_ster_filtru_cteni and tank_ster_filtru_rc and with the output
			// tank_ster_filtru_zapis.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_ster_filtru_readflag",									// name
				null,															// datalink
				IVariable.CreateVariable(new BoolVariable("tank_ster_filtru_readflag", "", 0,this), "tank_ster_filtru_readflag_default"),		// variable
				TerminalStatus.DISABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_ster_filtru_rc is built on Int64Variable and lists DoubleVariable second, the
			// same order as tank_cislo_faze. It is the last input; the output
			// tank_ster_filtru_zapis accepts Int64Variable only.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_ster_filtru_rc",											// name
				null,															// datalink
				IVariable.CreateVariable(new Int64Variable("tank_ster_filtru_rc", "", 0,this), "tank_ster_filtru_rc_default"),					// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(Int64Variable),
				typeof(DoubleVariable))));
			// m_outputs is replaced by a new collection, just as m_inputs was. Outputs differ from
			// inputs in one respect: a named local variable is made first and passed as the
			// datalink instead of null.
			m_outputs = new TerminalCollection();
			// The local tankSubFaze holds the Int64Variable so the same reference can go into both
			// the datalink slot and CreateVariable; it is not used again after the AddTerminal
			// call. tank_sub_faze accepts Int64Variable only.
			Int64Variable tankSubFaze = new Int64Variable("tank_sub_faze", "", false,this);
			// For outputs the second CreateVariable argument is the terminal name plus _man_val,
			// for example tank_sub_faze giving tank_sub_faze_man_val, instead of the _default
			// suffix most inputs use. All outputs are CONDITIONAL.
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_sub_faze",												// name
				tankSubFaze,													// datalink
				IVariable.CreateVariable(tankSubFaze, "tank_sub_faze_man_val"),						// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(Int64Variable))));
			// tank_faze_ukoncena is a BoolVariable output built with the same local-then-terminal
			// pattern as tank_sub_faze.
			BoolVariable tankFazeUkoncena = new BoolVariable("tank_faze_ukoncena", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_faze_ukoncena",											// name
				tankFazeUkoncena,												// datalink
				IVariable.CreateVariable(tankFazeUkoncena, "tank_faze_ukoncena_man_val"),					// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_doba_faze is a DoubleVariable output; its local is passed as datalink and into
			// CreateVariable with the name tank_doba_faze_man_val.
			DoubleVariable tankDobaFaze = new DoubleVariable("tank_doba_faze", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_doba_faze",												// name
				tankDobaFaze,													// datalink
				IVariable.CreateVariable(tankDobaFaze, "tank_doba_faze_man_val"),						// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable))));
			// tank_start_faze is the only DateTimeVariable output. Its name matches the start_faze
			// part of the inputs tank_start_faze_internal, tank_start_faze_loaded and
			// tank_start_faze_saved.
			DateTimeVariable tankStartFaze = new DateTimeVariable("tank_start_faze", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_start_faze",												// name
				tankStartFaze,													// datalink
				IVariable.CreateVariable(tankStartFaze, "tank_start_faze_man_val"),					// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DateTimeVariable))));
			// tank_ster_filtru_zapis is an Int64Variable output with a single accepted type; the
			// related input tank_ster_filtru_rc accepts Double as well.
			Int64Variable tankSterFiltruZapis = new Int64Variable("tank_ster_filtru_zapis", "", 0,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_ster_filtru_zapis",										// name
				tankSterFiltruZapis,											// datalink
				IVariable.CreateVariable(tankSterFiltruZapis, "tank_ster_filtru_zapis_man_val"),			// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(Int64Variable))));
			// tank_ot_unipres is a BoolVariable output built like the others.
			BoolVariable tankOtUnipres = new BoolVariable("tank_ot_unipres", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_ot_unipres",												// name
				tankOtUnipres,													// datalink
				IVariable.CreateVariable(tankOtUnipres, "tank_ot_unipres_man_val"),						// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_tic_man, tank_fic_man and tank_pic_man are BoolVariable outputs in tic, fic,
			// pic order, matching the order of the man_in inputs.
			BoolVariable tankTicMan = new BoolVariable("tank_tic_man", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_tic_man",													// name
				tankTicMan,														// datalink
				IVariable.CreateVariable(tankTicMan, "tank_tic_man_man_val"),								// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_fic_man uses the local tankFicMan as both datalink and CreateVariable source.
			BoolVariable tankFicMan = new BoolVariable("tank_fic_man", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_fic_man",													// name
				tankFicMan,														// datalink
				IVariable.CreateVariable(tankFicMan, "tank_fic_man_man_val"),								// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_pic_man closes the man outputs.
			BoolVariable tankPicMan = new BoolVariable("tank_pic_man", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_pic_man",													// name
				tankPicMan,														// datalink
				IVariable.CreateVariable(tankPicMan, "tank_pic_man_man_val"),								// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// The mvm and sv outputs are interleaved: tank_tic_mvm, tank_tic_sv, tank_fic_sv,
			// tank_pic_sv, tank_fic_mvm, tank_pic_mvm. The inputs keep each group together
			// instead, so the output positions do not line up with the input order.
			DoubleVariable tankTicMvm = new DoubleVariable("tank_tic_mvm", "", 0,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_tic_mvm",													// name
				tankTicMvm,														// datalink
				IVariable.CreateVariable(tankTicMvm, "tank_tic_mvm_man_val"),								// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable))));
			// tank_tic_sv is a DoubleVariable output that accepts only DoubleVariable, although
			// the input tank_tic_sv_in also accepts Int64Variable.
			DoubleVariable tankTicSv = new DoubleVariable("tank_tic_sv", "", 0,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_tic_sv",													// name
				tankTicSv,														// datalink
				IVariable.CreateVariable(tankTicSv, "tank_tic_sv_man_val"),								// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable))));
			// tank_fic_sv comes before tank_pic_sv and uses the same DoubleVariable pattern.
			DoubleVariable tankFicSv = new DoubleVariable("tank_fic_sv", "", 0,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_fic_sv",													// name
				tankFicSv,														// datalink
				IVariable.CreateVariable(tankFicSv, "tank_fic_sv_man_val"),								// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable))));
			// tank_pic_sv ends the sv outputs; tank_fic_mvm and tank_pic_mvm follow.
			DoubleVariable tankPicSv = new DoubleVariable("tank_pic_sv", "", 0,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_pic_sv",													// name
				tankPicSv,														// datalink
				IVariable.CreateVariable(tankPicSv, "tank_pic_sv_man_val"),								// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable))));
			// tank_fic_mvm is placed after the sv outputs, apart from tank_tic_mvm.
			DoubleVariable tankFicMvm = new DoubleVariable("tank_fic_mvm", "", 0,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_fic_mvm",													// name
				tankFicMvm,														// datalink
				IVariable.CreateVariable(tankFicMvm, "tank_fic_mvm_man_val"),								// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable))));
			// tank_pic_mvm is the last of the mvm outputs.
			DoubleVariable tankPicMvm = new DoubleVariable("tank_pic_mvm", "", 0,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_pic_mvm",													// name
				tankPicMvm,														// datalink
				IVariable.CreateVariable(tankPicMvm, "tank_pic_mvm_man_val"),								// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable))));
			// The outputs tank_alarm_nizka_teplota_sterilizace_tanku and tank_t_ster_pokles_max
			// form a pair: a BoolVariable followed by a DoubleVariable. The pudy pair after them
			// keeps the same Bool-then-Double order.
			BoolVariable tankAlarmNizkaTeplotaSterilizaceTanku = new BoolVariable("tank_alarm_nizka_teplota_sterilizace_tanku", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_alarm_nizka_teplota_sterilizace_tanku",					// name
				tankAlarmNizkaTeplotaSterilizaceTanku,							// datalink
				IVariable.CreateVariable(tankAlarmNizkaTeplotaSterilizaceTanku, "tank_alarm_nizka_teplota_sterilizace_tanku_man_val"),// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_t_ster_pokles_max is a DoubleVariable output; its name shares t_ster with the
			// input tank_t_ster.
			DoubleVariable tankTSterPoklesMax = new DoubleVariable("tank_t_ster_pokles_max", "", 0,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_t_ster_pokles_max",										// name
				tankTSterPoklesMax,												// datalink
				IVariable.CreateVariable(tankTSterPoklesMax, "tank_t_ster_pokles_max_man_val"),			// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable))));
			// tank_alarm_nizka_teplota_sterilizace_pudy opens the pudy pair with the BoolVariable
			// first.
			BoolVariable tankAlarmNizkaTeplotaSterilizacePudy = new BoolVariable("tank_alarm_nizka_teplota_sterilizace_pudy", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_alarm_nizka_teplota_sterilizace_pudy",					// name
				tankAlarmNizkaTeplotaSterilizacePudy,							// datalink
				IVariable.CreateVariable(tankAlarmNizkaTeplotaSterilizacePudy, "tank_alarm_nizka_teplota_sterilizace_pudy_man_val"), // variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_t_ster_pudy_pokles_max is the DoubleVariable half of the pudy pair.
			DoubleVariable tankTSterPudyPoklesMax = new DoubleVariable("tank_t_ster_pudy_pokles_max", "", 0,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_t_ster_pudy_pokles_max",									// name
				tankTSterPudyPoklesMax,											// datalink
				IVariable.CreateVariable(tankTSterPudyPoklesMax, "tank_t_ster_pudy_pokles_max_man_val"),// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable))));
			// tank_otevrit_chl_vodu is a BoolVariable output with a single accepted type.
			BoolVariable tankOtevritChlVodu = new BoolVariable("tank_otevrit_chl_vodu", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_otevrit_chl_vodu",										// name
				tankOtevritChlVodu,												// datalink
				IVariable.CreateVariable(tankOtevritChlVodu, "tank_otevrit_chl_vodu_man_val"),			// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_zap_reg_pretlaku is a BoolVariable output whose name matches the end of the
			// Int64 input tank_povoleni_zap_reg_pretlaku; the input and the output use different
			// variable types.
			BoolVariable tankZapRegPretlaku = new BoolVariable("tank_zap_reg_pretlaku", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_zap_reg_pretlaku",										// name
				tankZapRegPretlaku,												// datalink
				IVariable.CreateVariable(tankZapRegPretlaku, "tank_zap_reg_pretlaku_man_val"),			// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_nizka_t_kultivace and tank_vysoka_t_kultivace are a BoolVariable pair built the
			// same way.
			BoolVariable tankNizkaTKultivace = new BoolVariable("tank_nizka_t_kultivace", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_nizka_t_kultivace",										// name
				tankNizkaTKultivace,											// datalink
				IVariable.CreateVariable(tankNizkaTKultivace, "tank_nizka_t_kultivace_man_val"),		// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_vysoka_t_kultivace is the second half of the kultivace pair.
			BoolVariable tankVysokaTKultivace = new BoolVariable("tank_vysoka_t_kultivace", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_vysoka_t_kultivace",										// name
				tankVysokaTKultivace,											// datalink
				IVariable.CreateVariable(tankVysokaTKultivace, "tank_vysoka_t_kultivace_man_val"),		// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_nizke_ph is a BoolVariable output; its name shares ph with the input tank_ph_pv
			// and the parameter alarm_ph_on.
			BoolVariable tankNizkePh = new BoolVariable("tank_nizke_ph", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_nizke_ph",												// name
				tankNizkePh,													// datalink
				IVariable.CreateVariable(tankNizkePh, "tank_nizke_ph_man_val"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_nizke_o2 is a BoolVariable output; its name shares o2 with the input tank_o2_pv
			// and the parameter alarm_o2_on.
			BoolVariable tankNizkeO2 = new BoolVariable("tank_nizke_o2", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_nizke_o2",												// name
				tankNizkeO2,													// datalink
				IVariable.CreateVariable(tankNizkeO2, "tank_nizke_o2_man_val"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_nizke_vzdusneni and tank_vysoke_vzdusneni are a BoolVariable pair.
			BoolVariable tankNizkeVzdusneni = new BoolVariable("tank_nizke_vzdusneni", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_nizke_vzdusneni",											// name
				tankNizkeVzdusneni,												// datalink
				IVariable.CreateVariable(tankNizkeVzdusneni, "tank_nizke_vzdusneni_man_val"),				// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_vysoke_vzdusneni is the second half of the vzdusneni pair.
			BoolVariable tankVysokeVzdusneni = new BoolVariable("tank_vysoke_vzdusneni", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_vysoke_vzdusneni",										// name
				tankVysokeVzdusneni,											// datalink
				IVariable.CreateVariable(tankVysokeVzdusneni, "tank_vysoke_vzdusneni_man_val"),			// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_tank_zvys_vzduch keeps the doubled tank_ in both its terminal name and its
			// _man_val name, so a lookup by name has to use the string exactly as written.
			BoolVariable tankTankZvysVzduch = new BoolVariable("tank_tank_zvys_vzduch", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_tank_zvys_vzduch",										// name
				tankTankZvysVzduch,												// datalink
				IVariable.CreateVariable(tankTankZvysVzduch, "tank_tank_zvys_vzduch_man_val"),			// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_nizky_pretlak and tank_vysoky_pretlak are a BoolVariable pair.
			BoolVariable tankNizkyPretlak = new BoolVariable("tank_nizky_pretlak", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_nizky_pretlak",											// name
				tankNizkyPretlak,												// datalink
				IVariable.CreateVariable(tankNizkyPretlak, "tank_nizky_pretlak_man_val"),					// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_vysoky_pretlak is the second half of the pretlak pair.
			BoolVariable tankVysokyPretlak = new BoolVariable("tank_vysoky_pretlak", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_vysoky_pretlak",											// name
				tankVysokyPretlak,												// datalink
				IVariable.CreateVariable(tankVysokyPretlak, "tank_vysoky_pretlak_man_val"),				// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_chl_uzavreno is a BoolVariable output and shares chl with
			// tank_otevrit_chl_vodu.
			BoolVariable tankChlUzavreno = new BoolVariable("tank_chl_uzavreno", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_chl_uzavreno",											// name
				tankChlUzavreno,												// datalink
				IVariable.CreateVariable(tankChlUzavreno, "tank_chl_uzavreno_man_val"),					// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// The likvidace and vyvareni pairs put the DoubleVariable pokles_max output first and
			// the BoolVariable nizka output second, the reverse of the tanku and pudy pairs above.
			DoubleVariable tankTLikvidacePoklesMax = new DoubleVariable("tank_t_likvidace_pokles_max", "", 0,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_t_likvidace_pokles_max",									// name
				tankTLikvidacePoklesMax,										// datalink
				IVariable.CreateVariable(tankTLikvidacePoklesMax, "tank_t_likvidace_pokles_max_man_val"),// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable))));
			// tank_nizka_t_likvidace is the BoolVariable half of the likvidace pair.
			BoolVariable tankNizkaTLikvidace = new BoolVariable("tank_nizka_t_likvidace", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_nizka_t_likvidace",										// name
				tankNizkaTLikvidace,											// datalink
				IVariable.CreateVariable(tankNizkaTLikvidace, "tank_nizka_t_likvidace_man_val"),		// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_t_vyvareni_pokles_max opens the vyvareni pair with the DoubleVariable.
			DoubleVariable tankTVyvareniPoklesMax = new DoubleVariable("tank_t_vyvareni_pokles_max", "", 0,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_t_vyvareni_pokles_max",									// name
				tankTVyvareniPoklesMax,											// datalink
				IVariable.CreateVariable(tankTVyvareniPoklesMax, "tank_t_vyvareni_pokles_max_man_val"),	// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable))));
			// tank_nizka_t_vyvareni closes the vyvareni pair as its BoolVariable half.
			BoolVariable tankNizkaTVyvareni = new BoolVariable("tank_nizka_t_vyvareni", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_nizka_t_vyvareni",										// name
				tankNizkaTVyvareni,												// datalink
				IVariable.CreateVariable(tankNizkaTVyvareni, "tank_nnizka_t_vyvareni_man_val"),			// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// m_bla is built like the other BoolVariable outputs, but its terminal and variable
			// names lack the tank_ prefix. Its CreateVariable name is m_bla_man_val.
			BoolVariable bla = new BoolVariable("m_bla", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"m_bla",														// name
				bla,															// datalink
				IVariable.CreateVariable(bla, "m_bla_man_val"),											// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_load_start_faze, tank_load_params and tank_save_start_faze are BoolVariable
			// outputs. Their names pair with the inputs tank_start_faze_loaded, tank_params_loaded
			// and tank_start_faze_saved.
			BoolVariable tankLoadStartFaze = new BoolVariable("tank_load_start_faze", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_load_start_faze",											// name
				tankLoadStartFaze,												// datalink
				IVariable.CreateVariable(tankLoadStartFaze, "tank_load_start_faze_man_val"),				// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_load_params is the second of the load/save outputs.
			BoolVariable tankLoadParams = new BoolVariable("tank_load_params", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_load_params",												// name
				tankLoadParams,													// datalink
				IVariable.CreateVariable(tankLoadParams, "tank_load_params_man_val"),						// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_save_start_faze closes the load/save outputs.
			BoolVariable tankSaveStartFaze = new BoolVariable("tank_save_start_faze", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_save_start_faze",											// name
				tankSaveStartFaze,												// datalink
				IVariable.CreateVariable(tankSaveStartFaze, "tank_save_start_faze_man_val"),				// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_REG_MVHL_COUNTED_FIC and tank_REG_MVHL_COUNTED_PIC are DoubleVariable outputs
			// that accept only DoubleVariable, in FIC then PIC order.
			DoubleVariable tankRegMvhlCountedFic = new DoubleVariable("tank_REG_MVHL_COUNTED_FIC", "", 0,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_REG_MVHL_COUNTED_FIC",									// name
				tankRegMvhlCountedFic,											// datalink
				IVariable.CreateVariable(tankRegMvhlCountedFic, "tank_REG_MVHL_COUNTED_FIC_man_val"),				// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable))));
			// tank_REG_MVHL_COUNTED_PIC follows the FIC entry; the related input
			// tank_REG_MVHL_PIC_S0 was added in the reverse order, PIC before FIC.
			DoubleVariable tankRegMvhlCountedPic = new DoubleVariable("tank_REG_MVHL_COUNTED_PIC", "", 0,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_REG_MVHL_COUNTED_PIC",									// name
				tankRegMvhlCountedPic,											// datalink
				IVariable.CreateVariable(tankRegMvhlCountedPic, "tank_REG_MVHL_COUNTED_PIC_man_val"),				// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable))));
			// tank_write_pid_to_reg is a BoolVariable output whose name shares pid with the input
			// tank_pid_wrote.
			BoolVariable tankWritePidToReg = new BoolVariable("tank_write_pid_to_reg", "", false,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_write_pid_to_reg",										// name
				tankWritePidToReg,												// datalink
				IVariable.CreateVariable(tankWritePidToReg, "tank_write_pid_to_reg_man_val"),			// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// tank_active_pid_set and tank_reg_type are Int64Variable outputs, each accepting
			// Int64Variable only.
			Int64Variable tankActivePidSet = new Int64Variable("tank_active_pid_set", "", 0,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_active_pid_set",											// name
				tankActivePidSet,												// datalink
				IVariable.CreateVariable(tankActivePidSet, "tank_active_pid_set_man_val"),					// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(Int64Variable))));
			// tank_reg_type is an Int64Variable output; the parameter typ_regulatoru below is also
			// Int64Variable.
			Int64Variable tankRegType = new Int64Variable("tank_reg_type", "", 0,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_reg_type",												// name
				tankRegType,													// datalink
				IVariable.CreateVariable(tankRegType, "tank_reg_type_man_val"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(Int64Variable))));
			// tank_proc_faze_out is the only output created with TerminalStatus.DISABLE; every
			// other output is ENABLE.
			DoubleVariable tankProcFazeOut = new DoubleVariable("tank_proc_faze_out", "", 0,this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"tank_proc_faze_out",											// name
				tankProcFazeOut,												// datalink
				IVariable.CreateVariable(tankProcFazeOut, "tank_proc_faze_out_man_val"),					// variable
				TerminalStatus.DISABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(DoubleVariable))));
			// m_parameters is replaced by a new collection filled with ParameterTerminal objects.
			// They use the same local-variable pattern as the outputs: one object is passed as
			// datalink and into CreateVariable.
			m_parameters = new TerminalCollection();
			// typ_regulatoru is an Int64Variable parameter and is one of two parameters created
			// DISABLE; status_log is the other.
			Int64Variable typRegulatoru = new Int64Variable("typ_regulatoru", "", 0,this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"typ_regulatoru",												// name
				typRegulatoru,													// datalink
				IVariable.CreateVariable(typRegulatoru, "typ_regulatoru_man_val"),							// variable
				TerminalStatus.DISABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(Int64Variable))));
			// alarm_o2_on is a BoolVariable parameter whose second CreateVariable argument is its
			// own name, with neither the _man_val nor the _default suffix.
			BoolVariable alarmO2On = new BoolVariable("alarm_o2_on", "", 0,this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"alarm_o2_on",													// name
				alarmO2On,														// datalink
				IVariable.CreateVariable(alarmO2On, "alarm_o2_on"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// alarm_ph_on is built exactly like alarm_o2_on, with its own name reused as the
			// CreateVariable name.
			BoolVariable alarmPhOn = new BoolVariable("alarm_ph_on", "", 0,this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"alarm_ph_on",													// name
				alarmPhOn,														// datalink
				IVariable.CreateVariable(alarmPhOn, "alarm_ph_on"),							// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// enable_controling is an ENABLE BoolVariable parameter whose CreateVariable name is
			// the spelling enable_controling, as written.
			BoolVariable enableControling = new BoolVariable("enable_controling", "", 0,this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"enable_controling",											// name
				enableControling,												// datalink
				IVariable.CreateVariable(enableControling, "enable_controling"),						// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(BoolVariable))));
			// alarm_history_path is one of two StringVariable parameters in the method and is
			// created ENABLE, with its own name as the CreateVariable argument.
			StringVariable alarmHistoryPath = new StringVariable("alarm_history_path", "", 0,this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"alarm_history_path",											// name
				alarmHistoryPath,												// datalink
				IVariable.CreateVariable(alarmHistoryPath, "alarm_history_path"),					// variable
				TerminalStatus.ENABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(StringVariable))));
			// status_log is the second StringVariable parameter and the last terminal built. It is
			// created DISABLE, and unlike the other parameters its CreateVariable name carries the
			// _default suffix.
			StringVariable statusLog = new StringVariable("status_log", "", false,this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
				this,															// owner
				"status_log",													// name
				statusLog,														// datalink
				IVariable.CreateVariable(statusLog, "status_log_default"),						// variable
				TerminalStatus.DISABLE,											// status
				TerminalPresence.CONDITIONAL,									// presence
				typeof(StringVariable))));
		}

		#endregion
	}
}
