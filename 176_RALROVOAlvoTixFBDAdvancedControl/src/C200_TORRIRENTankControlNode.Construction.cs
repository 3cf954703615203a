/*
 * Sets up and resets a tank control function node. The constructors build its terminals.
 * Initialize clears the phase and timing state, creates fresh memories for the readflag inputs
 * seeded from their current values, and restores the MVHL defaults for the PIC and FIC loops.
 * Initialize looks up inputs by name, so it relies on CreateTerminals having already filled the
 * collections that Inputs, Outputs and Parameters return.
 */
using System;
using System.Collections.Generic;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.AlvoTix.FBDAdvancedControl
{
    public partial class C200_TORRIRENTankControlNode : FunctionNode
    {
        #region Private variables
        private List<AlarmRecord> alarmRecords = new List<AlarmRecord>();
        /// <summary>
        /// These four defaults are set only here at construction, since Initialize never assigns
        /// them.
        /// </summary>
        private int m_F_tlak_1 = 52;
        private int m_F_tlak_2 = 60;
        private int m_P_tlak_1 = 65;
        private int m_P_tlak_2 = 69;
        #endregion

        #region Construction
        /// <summary>
        /// Terminals are created in the constructor so the named inputs exist before Initialize
        /// reads them.
        /// </summary>
        public C200_TORRIRENTankControlNode(Guid guid)
            : base(guid)
        {
            // create terminals
            CreateTerminals();
        }

        /// <summary>
        /// Chains to the Guid constructor with Guid.Empty, so terminal creation stays in one place.
        /// </summary>
        public C200_TORRIRENTankControlNode()
            : this(Guid.Empty)
        {
        }
        #endregion

        #region Node's logic

        public override void Initialize(EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {
            m_last_faze = 0;
            m_sub_faze = 0;
            m_faze_ukoncena_signalized = false;
            // Every start timestamp is taken from DateTime.Now, and m_doba_faze is set to 0.0, so
            // each re-initialization measures time afresh.
            m_vzd_delay = DateTime.Now;
            m_load_params = true;
            m_after_init = true;
            m_faze_start_time = DateTime.Now;
            m_start_time = DateTime.Now;
            m_doba_faze = 0.0;
            m_sub_faze = 0;
            writing_in_process = false;

            // New memory objects drop any values kept from an earlier run before the ten readflags
            // are seeded below.
            tank_fic_man_readflag_mem = new BoolVariableMemory();
            tank_pic_man_readflag_mem = new BoolVariableMemory();
            tank_tic_man_readflag_mem = new BoolVariableMemory();
            tank_fic_sv_readflag_mem = new BoolVariableMemory();
            tank_pic_sv_readflag_mem = new BoolVariableMemory();
            tank_tic_sv_readflag_mem = new BoolVariableMemory();
            tank_fic_mvm_readflag_mem = new BoolVariableMemory();
            tank_pic_mvm_readflag_mem = new BoolVariableMemory();
            tank_tic_mvm_readflag_mem = new BoolVariableMemory();
            tank_ster_filtru_readflag_mem = new BoolVariableMemory();
            // Each memory is seeded with its input's current value, so its stored state matches
            // the input when evaluation begins.
            tank_fic_man_readflag_mem.Initialize(Inputs["tank_fic_man_readflag"].Variable.GetBoolValue());
            tank_pic_man_readflag_mem.Initialize(Inputs["tank_pic_man_readflag"].Variable.GetBoolValue());
            tank_tic_man_readflag_mem.Initialize(Inputs["tank_tic_man_readflag"].Variable.GetBoolValue());
            tank_fic_mvm_readflag_mem.Initialize(Inputs["tank_fic_mvm_readflag"].Variable.GetBoolValue());
            tank_pic_mvm_readflag_mem.Initialize(Inputs["tank_pic_mvm_readflag"].Variable.GetBoolValue());
            tank_tic_mvm_readflag_mem.Initialize(Inputs["tank_tic_mvm_readflag"].Variable.GetBoolValue());
            tank_fic_sv_readflag_mem.Initialize(Inputs["tank_fic_sv_readflag"].Variable.GetBoolValue());
            tank_pic_sv_readflag_mem.Initialize(Inputs["tank_pic_sv_readflag"].Variable.GetBoolValue());
            tank_tic_sv_readflag_mem.Initialize(Inputs["tank_tic_sv_readflag"].Variable.GetBoolValue());
            tank_ster_filtru_readflag_mem.Initialize(Inputs["tank_ster_filtru_readflag"].Variable.GetBoolValue());

            // PIC falls back to 100.0 and FIC to 50.0, each with its inmem flag cleared.
            m_MVHL_mem_PIC = 100.0;
            m_MVHL_inmem_PIC = false;

            m_MVHL_mem_FIC = 50.0;
            m_MVHL_inmem_FIC = false;
        }

        /// <summary>
        /// Returns the backing collection directly, and Outputs and Parameters do the same.
        /// </summary>
        public override TerminalCollection Inputs
        {
            get
            {
                return m_inputs;
            }
        }

        public override TerminalCollection Outputs
        {
            get
            {
                return m_outputs;
            }
        }

        public override TerminalCollection Parameters
        {
            get
            {
                return m_parameters;
            }
        }
        #endregion
    }
}
