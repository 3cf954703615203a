/*
 * Runs a tank supervision block that mirrors tank inputs to outputs and, on edges of request flags
 * from two sources (the box terminals and the rc terminals), loads or saves tank, PID, phase and
 * global parameters between XML documents and output terminals. Initialize reads both XML files
 * into memory; load requests then read from those in-memory documents, while save requests edit
 * them and write them back to disk. Each completed request raises a matching *_out acknowledge
 * flag, and that flag drops again when its request input falls. A state machine at the end of
 * Evaluate copies one PID parameter set at a time to shared tank_*_out registers and handshakes
 * through tank_const_ber_flag_out and tank_const_reg_flag. Failures are reported on xml_error, and
 * while it is high no load or save action runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.AlvoTix.FBDAdvancedControl
{
    public partial class C201_TORRIRENTankSupervisionNode : FunctionNode
    {
        #region Private Fields
        /// <summary>
        /// Both strings are refreshed from parameters on every Initialize; tankDescription also
        /// selects the register offset in GetRegOffsetFromTankDescription.
        /// </summary>
        private string definitionPath = string.Empty;
        private string tankDescription = string.Empty;

        /// <summary>
        /// In-memory copies of the tank and global XML files. Loads read these copies rather than
        /// the files, so a load returns whatever the last Initialize read or the last save wrote
        /// into them; saves edit the copy and then write it back to TankPath or GlobalPath.
        /// </summary>
        private XmlDocument tankDoc = new XmlDocument();
        private XmlDocument globalDoc = new XmlDocument();
        #endregion Private Fields

        #region Constructor
        /// <summary>
        /// Terminals are created first so that Initialize and Evaluate can look up Inputs, Outputs
        /// and Parameters by name. The 3 is only the queue's initial capacity; it grows if more rc
        /// requests arrive.
        /// </summary>
        public C201_TORRIRENTankSupervisionNode(Guid guid)
            : base(guid)
        {
            CreateTerminals();
            rcWriteQueue = new Queue<RcPIDWriteParam>(3);
        }
        /// <summary>
        /// Parameterless form that chains to the Guid constructor with an empty Guid, so the same
        /// terminal and queue setup runs.
        /// </summary>
        public C201_TORRIRENTankSupervisionNode()
            : this(Guid.Empty)
        {
            
        }
        #endregion Constructors

        #region Override Functions

        /// <summary>
        /// The Initialize method initializes the node when the node is loaded by the runtime. The node can use
        /// this method to create internal variables, populate lists or otherwise prepare it self for execution.
        /// </summary>
        /// <param name="environment">The environment that holds the variables and parameters that are currently active in the component containing this node.</param>
        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {
            // Resets the PID write machinery, clears every acknowledge flag and edge memory, and
            // then loads both XML documents. The missing-file branches return early with xml_error
            // raised, before load_global_init_flag is looked at, so no deferred global load is
            // scheduled in that case.
            try
            {
                // clear write queue
                rcWriteQueue.Clear();
                // State 0 is the idle state of the write machine at the end of Evaluate;
                // restarting there drops any handshake that was still in progress.
                pid_write_state = 0;

                // init pid params parametresi TRUE edilir.
                // init_pid_params boolean alanı, TankSupervision FB boxı ilk defa eklendiğinde evaluate fonksiyonu içerisnde geri dönüşlü olarak TankSupervision.xml dosyasından gerekli PID parametrelerinin yüklenip holding registerlara yazılması için kullanılmaktadır.
                init_pid_params = true;

                // Every acknowledge output starts low, so the first request after a restart shows
                // a clean change from low to high.
                Outputs["save_tank_params_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["load_tank_params_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["save_global_params_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["load_global_params_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["save_phase_begin_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["load_phase_begin_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["save_pid_params_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["load_pid_params_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

                Outputs["save_tank_params_rc_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["load_tank_params_rc_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["save_global_params_rc_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["load_global_params_rc_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["save_phase_begin_rc_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["load_phase_begin_rc_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["save_pid_params_rc_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["load_pid_params_rc_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

                Outputs["tank_const_ber_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

                // Each edge memory is seeded with false, the same state the acknowledge outputs
                // were just given.
                tank_save_mem.Initialize(false);
                tank_load_mem.Initialize(false);
                global_save_mem.Initialize(false);
                global_load_mem.Initialize(false);
                phase_save_mem.Initialize(false);
                phase_load_mem.Initialize(false);
                pid_save_mem.Initialize(false);
                pid_load_mem.Initialize(false);
                write_reg_mem.Initialize(false);
                tank_reg_mem.Initialize(false);

                tank_save_rc_mem.Initialize(false);
                tank_load_rc_mem.Initialize(false);
                global_save_rc_mem.Initialize(false);
                global_load_rc_mem.Initialize(false);
                phase_save_rc_mem.Initialize(false);
                phase_load_rc_mem.Initialize(false);
                pid_save_rc_mem.Initialize(false);
                pid_load_rc_mem.Initialize(false);

                rc_write_to_pid_fic1_mem.Initialize(false);
                rc_write_to_pid_fic2_mem.Initialize(false);
                rc_write_to_pid_pic1_mem.Initialize(false);
                rc_write_to_pid_pic2_mem.Initialize(false);
                rc_write_to_pid_tic1_mem.Initialize(false);
                rc_write_to_pid_tic2_mem.Initialize(false);

                // Seeded separately because this memory is fed only while the write machine waits
                // in state 1.
                pid_reg_mem.Initialize(false, false);

                // Read definitions from xml parameters
                definitionPath = Parameters["definition_path"].Variable.GetStringValue("");
                tankDescription = Parameters["tank_description"].Variable.GetStringValue("");
                // File.Exists also returns false for an empty or invalid path, so an unusable path
                // raises xml_error instead of throwing from Load.
                if (!File.Exists(this.TankPath))
                {
                    Outputs["xml_error"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    return;
                }
                else
                {
                    // XmlDocument.Load replaces the previous contents, so a repeated Initialize
                    // discards edits held only in memory and rereads the file.
                    tankDoc.Load(TankPath);
                }
                if (!File.Exists(this.GlobalPath))
                {
                    Outputs["xml_error"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    return;
                }
                else
                {
                    globalDoc.Load(GlobalPath);
                }

                // Reached only when both documents loaded. The statements in Evaluate and the
                // loaders below only ever set xml_error to true, so an error raised there stays
                // visible until an Initialize gets this far again.
                Outputs["xml_error"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                // The global load is not done here but deferred to the first Evaluate, which
                // clears the request before running it.
                if (Parameters["load_global_init_flag"].Variable.GetBoolValue())
                {
                    init_global_in_evaluate = true;
                }
            }
            catch (XmlException)
            {
                Outputs["xml_error"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            }
			Outputs["xml_error"].Variable.CommitValue(true, true);
        }

        /// <summary>
        /// The Inputs collection contains the terminals that receive values into the node from other terminals on the component.
        /// </summary>
        public override TerminalCollection Inputs
        {
            get { return m_inputs; }
        }

        /// <summary>
        /// The Outputs collection contains the terminals that send values out from the node to other terminals on the component.
        /// </summary>
        public override TerminalCollection Outputs
        {
            get { return m_outputs; }
        }

        /// <summary>
        /// The Parameters collection contains special terminals that can be written to by other terminals. Note that changes to a parameter terminal will cause the 
        /// parameter terminal to notify the node by calling the NotifyNodeAndWait method.
        /// </summary>
        public override TerminalCollection Parameters
        {
            get { return m_parameters; }
        }

        /// <summary>
        /// The Evaluate method is called at regular intervals to allow the node to fetch and process variables. For better performance try to have the node hold references to variables
        /// directly instead of fetching variables by name from the environment.
        /// </summary>
        /// <param name="environment">The environment that holds the variables and parameters that are currently active in the component containing this node.</param>
        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
        {
            try
            {

                // The request is cleared before LoadGlobal runs, so if the load throws, the outer
                // catch raises xml_error and the load is not retried every cycle. A throw here
                // also skips the PID block below, leaving init_pid_params set for the next cycle.
                if (init_global_in_evaluate)
                {
                    init_global_in_evaluate = false;
                    LoadGlobal();
                }

                // First pass after Initialize: the stored PID parameters are pushed from tankDoc
                // to their outputs and the method returns. That return skips input forwarding,
                // edge sampling and the write state machine for this cycle. The local catch makes
                // sure init_pid_params is still cleared, so this load is attempted only once.
                if (init_pid_params)
                {
                    try
                    {
                        LoadPID();
                    }
                    catch
                    {
                        Outputs["xml_error"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }

                    init_pid_params = false;
                    return;
                }

                // forward all tank inputs to outputs
                foreach (Terminal input in this.Inputs.TerminalsList)
                {
                    // Copies each input to the output with the same name plus _out, e.g.
                    // tank_phase_no to tank_phase_no_out, when that output exists. Names
                    // containing flag or stim_stf (case-sensitive) are left out; flag outputs are
                    // the acknowledges this node drives itself. Forwarding runs before the load
                    // actions, so a load in the same cycle overwrites the forwarded value.
                    if (Outputs[input.Name + "_out"] != null)
                        if (input.Name.IndexOf("flag") == -1 && input.Name.IndexOf("stim_stf") == -1)
                            Outputs[input.Name + "_out"].Variable.SetValue(input.Variable.GetValue(), ValueAttributes.NowAndGood);
                }

                // Read memorized input flags
                tank_save_mem.Val = Inputs["save_tank_params_flag"].Variable.GetBoolValue();
                // Every request input is sampled before any edge is evaluated, so the falling-edge
                // pass and the rising-edge actions below both see this cycle's values.
                tank_load_mem.Val = Inputs["load_tank_params_flag"].Variable.GetBoolValue();
                global_save_mem.Val = Inputs["save_global_params_flag"].Variable.GetBoolValue();
                global_load_mem.Val = Inputs["load_global_params_flag"].Variable.GetBoolValue();
                phase_save_mem.Val = Inputs["save_phase_begin_flag"].Variable.GetBoolValue();
                phase_load_mem.Val = Inputs["load_phase_begin_flag"].Variable.GetBoolValue();
                pid_save_mem.Val = Inputs["save_pid_params_flag"].Variable.GetBoolValue();
                pid_load_mem.Val = Inputs["load_pid_params_flag"].Variable.GetBoolValue();
                write_reg_mem.Val = Inputs["write_to_reg_flag"].Variable.GetBoolValue();
                tank_reg_mem.Val = Inputs["tank_const_reg_flag"].Variable.GetBoolValue();

                // The rc inputs mirror the box inputs one for one and call the same routines, but
                // they acknowledge on their own *_rc_flag_out outputs.
                tank_save_rc_mem.Val = Inputs["save_tank_params_rc_flag"].Variable.GetBoolValue();
                tank_load_rc_mem.Val = Inputs["load_tank_params_rc_flag"].Variable.GetBoolValue();
                global_save_rc_mem.Val = Inputs["save_global_params_rc_flag"].Variable.GetBoolValue();
                global_load_rc_mem.Val = Inputs["load_global_params_rc_flag"].Variable.GetBoolValue();
                phase_save_rc_mem.Val = Inputs["save_phase_begin_rc_flag"].Variable.GetBoolValue();
                phase_load_rc_mem.Val = Inputs["load_phase_begin_rc_flag"].Variable.GetBoolValue();
                pid_save_rc_mem.Val = Inputs["save_pid_params_rc_flag"].Variable.GetBoolValue();
                pid_load_rc_mem.Val = Inputs["load_pid_params_rc_flag"].Variable.GetBoolValue();

                // These six inputs each name one controller and set; their rising edges only queue
                // a write, which the state machine carries out later.
                rc_write_to_pid_fic1_mem.Val = Inputs["tank_rc_write_to_pid_fic1"].Variable.GetBoolValue();
                rc_write_to_pid_fic2_mem.Val = Inputs["tank_rc_write_to_pid_fic2"].Variable.GetBoolValue();
                rc_write_to_pid_pic1_mem.Val = Inputs["tank_rc_write_to_pid_pic1"].Variable.GetBoolValue();
                rc_write_to_pid_pic2_mem.Val = Inputs["tank_rc_write_to_pid_pic2"].Variable.GetBoolValue();
                rc_write_to_pid_tic1_mem.Val = Inputs["tank_rc_write_to_pid_tic1"].Variable.GetBoolValue();
                rc_write_to_pid_tic2_mem.Val = Inputs["tank_rc_write_to_pid_tic2"].Variable.GetBoolValue();
                
                // If an event has occured, execute the action
                CheckFallingEdgeAndSetOutFlags();
                // Load and save actions are skipped while xml_error is high, but the falling-edge
                // pass above has already run, so acknowledges can still drop.
                if (!Outputs["xml_error"].Variable.GetBoolValue())
                {
                    // Handle rising-edges
                    if (tank_save_mem.IsRisingEdge)
                    {
                        // The STER time values go into tankDoc and the whole document is written
                        // to TankPath; the acknowledge is raised only if both steps return without
                        // throwing, because an exception jumps straight to the catch.
                        SaveSterTime();
                        tankDoc.Save(this.TankPath);
                        Outputs["save_tank_params_flag_out"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }
                    if (tank_load_mem.IsRisingEdge)
                    {
                        // Reads tankDoc in memory; the file on disk is not reread.
                        LoadSterTime();
                        Outputs["load_tank_params_flag_out"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }
                    if (pid_save_mem.IsRisingEdge)
                    {
                        // PID parameters are stored in tankDoc and saved in the same document as
                        // the tank times.
                        SavePID();
                        tankDoc.Save(this.TankPath);
                        Outputs["save_pid_params_flag_out"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }
                    if (pid_load_mem.IsRisingEdge)
                    {
                        LoadPID();
                        Outputs["load_pid_params_flag_out"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }
                    if (global_save_mem.IsRisingEdge)
                    {
                        // Global values are written to globalDoc and saved to GlobalPath, separate
                        // from the tank document.
                        SaveGlobal();
                        globalDoc.Save(this.GlobalPath);
                        Outputs["save_global_params_flag_out"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }
                    if (global_load_mem.IsRisingEdge)
                    {
                        LoadGlobal();
                        Outputs["load_global_params_flag_out"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }
                    if (phase_save_mem.IsRisingEdge)
                    {
                        // The box phase save stores phase begin, ster count and the sarze and
                        // phase values in one document write; the rc phase save further down
                        // stores phase begin only.
                        SavePhaseBegin();
                        SaveSterCount();
                        SaveSarzePhase(); 
                        tankDoc.Save(this.TankPath);
                        Outputs["save_phase_begin_flag_out"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }
                    if (phase_load_mem.IsRisingEdge)
                    {
                        // Mirrors the box phase save: phase begin, ster count, then sarze and
                        // phase number.
                        LoadPhaseBegin();
                        LoadSterCount();
                        LoadSarzePhase(); 
                        Outputs["load_phase_begin_flag_out"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }

                    // rc requests reuse the box routines and write the same documents; only the
                    // acknowledge output differs, apart from the phase pair, which handles phase
                    // begin only.
                    if (tank_save_rc_mem.IsRisingEdge)
                    {
                        SaveSterTime();
                        tankDoc.Save(this.TankPath);
                        Outputs["save_tank_params_rc_flag_out"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }
                    if (tank_load_rc_mem.IsRisingEdge)
                    {
                        LoadSterTime();
                        Outputs["load_tank_params_rc_flag_out"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }
                    if (pid_save_rc_mem.IsRisingEdge)
                    {
                        SavePID();
                        tankDoc.Save(this.TankPath);
                        Outputs["save_pid_params_rc_flag_out"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }
                    if (pid_load_rc_mem.IsRisingEdge)
                    {
                        LoadPID();
                        Outputs["load_pid_params_rc_flag_out"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }
                    if (global_save_rc_mem.IsRisingEdge)
                    {
                        SaveGlobal();
                        globalDoc.Save(this.GlobalPath);
                        Outputs["save_global_params_rc_flag_out"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }
                    if (global_load_rc_mem.IsRisingEdge)
                    {
                        LoadGlobal();
                        Outputs["load_global_params_rc_flag_out"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }
                    if (phase_save_rc_mem.IsRisingEdge)
                    {
                        SavePhaseBegin();
                        tankDoc.Save(this.TankPath);
                        Outputs["save_phase_begin_rc_flag_out"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }
                    if (phase_load_rc_mem.IsRisingEdge)
                    {
                        LoadPhaseBegin();
                        Outputs["load_phase_begin_rc_flag_out"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }

                    if (rc_write_to_pid_fic1_mem.IsRisingEdge)
                    {
                        // The code and letters pair as in WritePIDParamsFromBox (TIC 1, PIC 2, FIC
                        // 3), and the trailing 0 or 1 follows the 1 or 2 in the input name.
                        // Several edges in one cycle queue several requests, which are served one
                        // per handshake.
                        rcWriteQueue.Enqueue(new RcPIDWriteParam("FIC", 3, 0));
                    }
                    if (rc_write_to_pid_fic2_mem.IsRisingEdge)
                    {
                        rcWriteQueue.Enqueue(new RcPIDWriteParam("FIC", 3, 1));
                    }
                    if (rc_write_to_pid_pic1_mem.IsRisingEdge)
                    {
                        rcWriteQueue.Enqueue(new RcPIDWriteParam("PIC", 2, 0));
                    }
                    if (rc_write_to_pid_pic2_mem.IsRisingEdge)
                    {
                        rcWriteQueue.Enqueue(new RcPIDWriteParam("PIC", 2, 1));
                    }
                    if (rc_write_to_pid_tic1_mem.IsRisingEdge)
                    {
                        rcWriteQueue.Enqueue(new RcPIDWriteParam("TIC", 1, 0));
                    }
                    if (rc_write_to_pid_tic2_mem.IsRisingEdge)
                    {
                        rcWriteQueue.Enqueue(new RcPIDWriteParam("TIC", 1, 1));
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from the steps above, such as a failed file write or a missing
                // terminal, is reported as xml_error. The write state machine below still runs
                // because it sits outside the try.
                Outputs["xml_error"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            }

            // ----- PID Params RC & Box Registers Write Mechanism ---- //
            switch (pid_write_state)
            {
                // write & check reset event
                case 0:
                    // calc starter is pressed from terminals
                    if (write_reg_mem.IsRisingEdge)
                    {
                        // A box request takes priority over queued rc requests in the same cycle.
                        // It is only checked in state 0, so a box edge that arrives while a
                        // handshake is running is not served, whereas rc requests wait in the
                        // queue.
                        WritePIDParamsFromBox();
                        // tank_const_ber_flag flag is SET.
                        Outputs["tank_const_ber_flag_out"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                        // Records the source so that state 1 knows whether the extra box handshake
                        // through tank_const_reg_flag_out is needed.
                        write_from_box_in_progress = true;
                        pid_write_state = 1;
                    }

                    // params written to regs by rc, write to holding regs
                    else if (rcWriteQueue.Count > 0)
                    {
                        RcPIDWriteParam param = rcWriteQueue.Dequeue();
                        // Example: a queued TIC request with code 1 on a tank described as B gives
                        // REG_CIS 1 + 3 = 4.
                        int reg_cis = param.RegCis + GetRegOffsetFromTankDescription();
                        WritePIDParams(reg_cis, param.PidSet, param.Dest);
                        // tank_const_ber_flag flag is SET.
                        Outputs["tank_const_ber_flag_out"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                        write_from_box_in_progress = false;
                        pid_write_state = 1;
                    }
                    break;

                // wait for complete event
                case 1:
                    // pid_reg_mem is fed only in this state, so its edge reflects
                    // tank_const_reg_flag as seen while waiting for the write to complete.
                    pid_reg_mem.Val = Inputs["tank_const_reg_flag"].Variable.GetBoolValue();
                    if (pid_reg_mem.IsRisingEdge)
                    {
                        // tank_const_ber_flag flag is RESETED.
                        Outputs["tank_const_ber_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                        // Box writes go on to state 2 for a release handshake; rc writes go
                        // straight back to idle, so the next queued request can start on the
                        // following cycle.
                        if (write_from_box_in_progress)
                        {
                            // tank_const_reg_flag flag is SET.
                            Outputs["tank_const_reg_flag_out"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                            pid_write_state = 2;
                        }
                        else // source was RC
                        {
                            pid_write_state = 0;
                        }
                    }
                    break;
                // Holds tank_const_reg_flag_out high until the box drops write_to_reg_flag, then
                // clears it and returns to idle.
                case 2:
                    // reset flag from FB box
                    if (!Inputs["write_to_reg_flag"].Variable.GetBoolValue())
                    {
                        pid_write_state = 3;
                        // tank_const_reg_flag flag is RESETED.
                        Outputs["tank_const_reg_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                        pid_write_state = 0;
                    }
                    break;
            }
            // -------------------------------------------------------- //

        }
        #endregion Override Functions

        /// <summary>
        /// Drops each acknowledge output once its request input falls, which completes the
        /// handshake that the rising edge began. Evaluate calls it before the rising-edge actions.
        /// It covers the sixteen load and save requests; the write and rc write inputs have no
        /// acknowledge here.
        /// </summary>
        private void CheckFallingEdgeAndSetOutFlags()
        {
            if (tank_save_mem.IsFallingEdge)
            {
                Outputs["save_tank_params_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            if (tank_load_mem.IsFallingEdge)
            {
                Outputs["load_tank_params_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            if (global_save_mem.IsFallingEdge)
            {
                Outputs["save_global_params_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            if (global_load_mem.IsFallingEdge)
            {
                Outputs["load_global_params_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            if (phase_save_mem.IsFallingEdge)
            {
                Outputs["save_phase_begin_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            if (phase_load_mem.IsFallingEdge)
            {
                Outputs["load_phase_begin_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            if (pid_save_mem.IsFallingEdge)
            {
                Outputs["save_pid_params_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            if (pid_load_mem.IsFallingEdge)
            {
                Outputs["load_pid_params_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }

            if (tank_save_rc_mem.IsFallingEdge)
            {
                Outputs["save_tank_params_rc_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            if (tank_load_rc_mem.IsFallingEdge)
            {
                Outputs["load_tank_params_rc_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            if (global_save_rc_mem.IsFallingEdge)
            {
                Outputs["save_global_params_rc_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            if (global_load_rc_mem.IsFallingEdge)
            {
                Outputs["load_global_params_rc_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            if (phase_save_rc_mem.IsFallingEdge)
            {
                Outputs["save_phase_begin_rc_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            if (phase_load_rc_mem.IsFallingEdge)
            {
                Outputs["load_phase_begin_rc_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            if (pid_save_rc_mem.IsFallingEdge)
            {
                Outputs["save_pid_params_rc_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            if (pid_load_rc_mem.IsFallingEdge)
            {
                Outputs["load_pid_params_rc_flag_out"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
        }

        /// <summary>
        /// Copies one parameter set of the controller named by dest to the shared tank_*_out
        /// registers. The parameter order follows the TORRIRENTankPIDParams enum. REG_CIS and MVHL
        /// are handled separately and skip the generic copy.
        /// </summary>
        private void WritePIDParams(int reg_cis, int pid_set, string dest)
        {
            // Every name other than REG_CIS and MVHL must have matching tank_<dest>_<name>_S<set>
            // inputs and a tank_<name>_out output, or the lookup below throws.
            string[] pid_params = Enum.GetNames(typeof(TORRIRENTankPIDParams));
            foreach (string param in pid_params)
            {
                switch (param)
                {
                    case "REG_CIS":
                        string reg_cis_out = "tank_REG_CIS_out";
                        // The register code goes out as an integer rather than as a copied
                        // parameter, e.g. reg_cis 4 writes 4 to tank_REG_CIS_out.
                        Outputs[reg_cis_out].Variable.SetInt64Value(reg_cis, ValueAttributes.NowAndGood);
                        continue;
                    case "MVHL":
                        string mvhl_out = "tank_MVHL_out";
                        string mvhl = string.Empty;
                        // TIC takes its limit from the set 0 input tank_TIC_MVHL_S0, while PIC and
                        // FIC use names without a set, such as tank_MVHL_PIC; in both cases
                        // pid_set is ignored.
                        if (dest == "TIC")
                            mvhl = "tank_TIC_MVHL_S0";
                        else
                            mvhl = string.Format("tank_MVHL_{0}", dest);

                        Outputs[mvhl_out].Variable.SetDoubleValue(Inputs[mvhl].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
                        continue;
                }

                // Example: dest PIC, set 1 and a member named P read tank_PIC_P_S1 into
                // tank_P_out.
                string input = string.Format("tank_{0}_{1}_S{2}", dest, param, pid_set);
                string output = string.Format("tank_{0}_out", param);

                // DMVL always comes from set 0, whatever pid_set is, e.g. tank_FIC_DMVL_S0.
                if(param == "DMVL")
                    input = string.Format("tank_{0}_DMVL_S0", dest);
                
                Outputs[output].Variable.SetDoubleValue(Inputs[input].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
            }

            // set selected pid action
            {
                // Reports the chosen set on pid_akt_set_TIC, _PIC or _FIC. Any exception here is
                // swallowed, so the parameters copied above stay written even if that output is
                // absent.
                string pid_akt_set_name = string.Format("pid_akt_set_{0}", dest);
                try
                {
                    Outputs[pid_akt_set_name].Variable.SetInt64Value(pid_set, ValueAttributes.NowAndGood);
                }
                catch
                {
                }
            }
        }

        private void WritePIDParamsFromBox()
        {
            // reg_type is used twice: as the base register code and to choose the controller.
            // Values other than 1 to 3 select TIC but keep their raw code, e.g. reg_type 5 with
            // offset 0 writes TIC parameters with REG_CIS 5.
            int reg_cis = (int)Inputs["reg_type"].Variable.GetInt64Value();
            int pid_set = (int)Inputs["pid_set"].Variable.GetInt64Value();
            
            string dest = string.Empty;
            switch (Inputs["reg_type"].Variable.GetInt64Value())
            {
                case 1:
                    dest = "TIC";
                    break;
                case 2:
                    dest = "PIC";
                    break;
                case 3:
                    dest = "FIC";
                    break;
                default:
                    dest = "TIC";
                    break;
            }

            // Example: reg_type 3 (FIC) on a tank described as D gives 3 + 6 = 9.
            reg_cis += GetRegOffsetFromTankDescription();

            WritePIDParams(reg_cis, pid_set, dest);
        }

        private int GetRegOffsetFromTankDescription()
        {
            // tankDescription must match exactly and is case-sensitive: I, K, M, O, B, E and G add
            // 3, D and A add 6, and any other value adds nothing.
            int offset = 0;
            
            // (mirror) model
            switch (tankDescription)
            {
                case "I":
                case "K":
                case "M":
                case "O":
                case "B":
                case "E":
                case "G":
                    offset += 3;
                    break;
                case "D":
                case "A":
                    offset += 6;
                    break;
                default:
                    break;
            }

            return offset;
        }

        private void LoadPID()
        {
            XmlNodeList pid_nodes = tankDoc.DocumentElement.SelectNodes("PID");
            foreach (XmlNode pid in pid_nodes)
            {
                string pid_name = pid.Attributes["name"].Value;
                string pid_no = pid.Attributes["no"].Value;
                XmlNodeList params_nodes = pid.SelectNodes("parameter");
                foreach (XmlNode param in params_nodes)
                {
                    string param_name = param.Attributes["name"].Value;
                    string param_value = param.Attributes["value"].Value;

                    string name = string.Format("tank_{0}_{1}_{2}_out", pid_name, param_name, pid_no);

                    if (Outputs[name] == null)
                    {
                        Outputs["xml_error"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }
                    else
                    {
                        Outputs[name].Variable.SetDoubleValue(XmlConvert.ToDouble(param_value), ValueAttributes.NowAndGood);
                    }
                }
            }
        }

        private void LoadSterTime()
        {
            XmlNodeList time_nodes = tankDoc.DocumentElement.SelectNodes("time");
            foreach (XmlNode time in time_nodes)
            {
                // Only parameter elements of each time element whose name begins with STER are
                // loaded, each to tank_<name>_out; missing outputs and unreadable values are
                // handled as in LoadPID.
                XmlNodeList params_nodes = time.SelectNodes("parameter[starts-with(@name, 'STER')]");
                foreach (XmlNode param in params_nodes)
                {
                    string param_name = param.Attributes["name"].Value;
                    string param_value = param.Attributes["value"].Value;

                    string name = string.Format("tank_{0}_out", param_name);

                    if (Outputs[name] == null)
                    {
                        Outputs["xml_error"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }
                    else
                    {
                        Outputs[name].Variable.SetDoubleValue(XmlConvert.ToDouble(param_value), ValueAttributes.NowAndGood);
                    }
                }
            }
        }

        private void LoadSarzePhase()
        {
            // Only the first matching node is used. sarze_no goes out as text and phase_no is
            // parsed as a number; a missing node or value attribute raises xml_error without
            // stopping the other value.
            string xpath = "phase/parameter[@name='sarze_no']";
            XmlNode sarze_node = tankDoc.DocumentElement.SelectSingleNode(xpath);
            if (sarze_node == null || sarze_node.Attributes["value"] == null)
            {
                Outputs["xml_error"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            }
            else
            {
                Outputs["tank_sarze_no_out"].Variable.SetStringValue(sarze_node.Attributes["value"].Value, ValueAttributes.NowAndGood);
            }

            xpath = "phase/parameter[@name='phase_no']";
            XmlNode phase_node = tankDoc.DocumentElement.SelectSingleNode(xpath);
            if (phase_node == null || phase_node.Attributes["value"] == null)
            {
                Outputs["xml_error"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            }
            else
            {
                Outputs["tank_phase_no_out"].Variable.SetDoubleValue(XmlConvert.ToDouble(phase_node.Attributes["value"].Value), ValueAttributes.NowAndGood);
            }
        }

        private void SaveSarzePhase()
        {
            // Writes the inputs back into the existing attributes in tankDoc; nothing is created
            // when a node is missing, which only raises xml_error. The caller saves the document
            // afterwards.
            string xpath = "phase/parameter[@name='sarze_no']";
            XmlNode sarze_node = tankDoc.DocumentElement.SelectSingleNode(xpath);

            if (sarze_node == null || sarze_node.Attributes["value"] == null)
            {
                Outputs["xml_error"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            }
            else
            {
                sarze_node.Attributes["value"].Value = Inputs["tank_sarze_no"].Variable.GetStringValue("");
            }

            xpath = "phase/parameter[@name='phase_no']";
            XmlNode phase_node = tankDoc.DocumentElement.SelectSingleNode(xpath);

            if (phase_node == null || phase_node.Attributes["value"] == null)
            {
                Outputs["xml_error"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            }
            else
            {
                phase_node.Attributes["value"].Value = XmlConvert.ToString(Inputs["tank_phase_no"].Variable.GetDoubleValue());
            }
        }

        private void LoadGlobal()
        {
            XmlNodeList global_params = globalDoc.DocumentElement.SelectNodes("*/parameter");
            foreach (XmlNode param in global_params)
            {
                string param_name = param.Attributes["name"].Value;
                string param_value = param.Attributes["value"].Value;

                string name = string.Format("global_{0}_out", param_name);

                if (Outputs[name] == null)
                {
                    Outputs["xml_error"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    continue;
                }

                // Double and Int64 outputs receive the value through SetDoubleValue after
                // invariant-culture parsing; any other variable type receives the raw attribute
                // text.
                if (Outputs[name].Variable is DoubleVariable || Outputs[name].Variable is Int64Variable)
                {
                    Outputs[name].Variable.SetDoubleValue(XmlConvert.ToDouble(param_value), ValueAttributes.NowAndGood);
                }
                else
                {
                    Outputs[name].Variable.SetValue(param_value, ValueAttributes.NowAndGood);
                }
            }
          
        }
    }
}
