using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;


using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;

using TimerBase = RALROVO.EvaluationEngine.FBD.TimerBase;
using FunctionNode = RALROVO.EvaluationEngine.FBD.FunctionNode;
namespace RALROVO.AlvoTix.FBDAdvancedControl
{
    /// <summary>
    /// C201: TORRIREN Tank Supervision node. This is the higher level 
    /// node for the Tank (Balance) Control.  It has multiple 
    /// PID Algorithim boxes, safety functions, and mode calculations.
    /// Additionally, this class tries to incoperate as much of the 
    /// RC Tab code as possible in one place.
    /// Files used:
    ///     global.xml : This is a special file that stores 
    ///       containing the Global config, stored as an XML file.
    ///     Tank_TankDescription.xml : This is the stored RC tab entries. 
    ///       It contains the setpoints for each box.
    /// </summary>
    public partial class C201_TORRIRENTankSupervisionNode : FunctionNode
    {
        #region Private Variables 
        
        /// <summary>
        /// terminal collection of inputs
        /// </summary>
        private TerminalCollection m_inputs;

        /// <summary>
        /// terminal collection of outputs
        /// </summary>
        private TerminalCollection m_outputs;

        /// <summary>
        /// terminal collection of parameters
        /// </summary>
        private TerminalCollection m_parameters;

        /// <summary>
        /// Request flags for saving or loading the tank, global and phase settings files; each has
        /// a matching _rc_ response flag below.
        /// </summary>
        private BoolVariableMemory tank_save_mem;
        private BoolVariableMemory tank_load_mem;
        private BoolVariableMemory global_save_mem;
        private BoolVariableMemory global_load_mem;
        private BoolVariableMemory phase_save_mem;
        private BoolVariableMemory phase_load_mem;


        /// <summary>
        /// The pid save/load pair follows the same request pattern as the tank, global and phase
        /// pairs above it.
        /// </summary>
        private BoolVariableMemory pid_save_mem;
        private BoolVariableMemory pid_load_mem;

        // These are responses to the setpoint file based on internal vars.
        private BoolVariableMemory tank_save_rc_mem;
        /// <summary>
        /// Each response flag pairs with the request flag of the same name, so adding a new save or
        /// load request means adding both.
        /// </summary>
        private BoolVariableMemory tank_load_rc_mem;
        private BoolVariableMemory global_save_rc_mem;
        private BoolVariableMemory global_load_rc_mem;
        private BoolVariableMemory phase_save_rc_mem;
        private BoolVariableMemory phase_load_rc_mem;

        private BoolVariableMemory pid_save_rc_mem ;
        private BoolVariableMemory pid_load_rc_mem;


        private BoolVariableMemory pid_reg_mem;
                
        /// <summary>
        /// One write request per PID loop (two TIC, two PIC, two FIC); these feed rcWriteQueue so
        /// only one loop's parameters go to the device at a time.
        /// </summary>
        private BoolVariableMemory rc_write_to_pid_tic1_mem;
        private BoolVariableMemory rc_write_to_pid_tic2_mem;
        private BoolVariableMemory rc_write_to_pid_pic1_mem;
        private BoolVariableMemory rc_write_to_pid_pic2_mem;
        private BoolVariableMemory rc_write_to_pid_fic1_mem;
        private BoolVariableMemory rc_write_to_pid_fic2_mem;

        /// <summary>
        /// Register flags for the write, tank and PID paths, kept alongside the request and
        /// response pairs above.
        /// </summary>
        private BoolVariableMemory write_reg_mem;
        private BoolVariableMemory tank_reg_mem;
 
        // This is used to initialize the settings in the PID box.
        private bool init_global_in_evaluate = false;

        // Set this high if we should query PID params at startup.
        private bool init_pid_params = false;

        // Used to control getting and setting PID writebox parameters.
        private int pid_write_state = 0;

        // Variables used independently of the RC tab.
        private bool write_from_box_in_progress = false;

        /// <summary>
        /// Writer held at class level so output can span more than one evaluation.
        /// </summary>
        private StreamWriter sw;

        /// <summary>
        /// This is a queue for the parameters we need to set in the PID.  
        /// Setting them all at once overloads the device... We need to 
        /// serialize this sucker.
        /// </summary>
        private Queue<RcPIDWriteParam> rcWriteQueue;
        #endregion

        #region Path Variables
        String TankPath
        {
            // For a tankDescription of "North", this resolves to definitionPath\Tank_North.xml, so
            // each tank has its own settings file beside the shared global file.
            get { return Path.Combine(definitionPath, "Tank_" + tankDescription + ".xml"); }
        }

        String GlobalPath
        {
            // Every tank node resolves to this same file, so a global save from one node
            // overwrites the global settings seen by every other node using that definitionPath.
            get { return Path.Combine(definitionPath, "global.xml"); }
        }

        #endregion
    }
}
