/*
 * Runs the per-cycle logic of a tank control node: it latches operator write flags and copies
 * their values to outputs, switches between PID parameter sets for two loops, and overrides or
 * restores an MVHL value from pressure readings. It also clears alarm and message outputs, runs a
 * save-phase handshake and appends queued alarm records to monthly XML files. KonstFIC, KonstPIC,
 * HlidejTlak and HlidejHladinu share the writing_in_process flag, so only one register write is
 * pending at a time. Each of them raises tank_write_pid_to_reg and waits for tank_pid_wrote before
 * another write can start. The m_MVHL_inmem_* flags tie the overrides to ProcessReadFlags, which
 * leaves a counted MVHL alone while its override is active.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.FBDAdvancedControl
{
    public partial class C200_TORRIRENTankControlNode : RALROVO.EvaluationEngine.FBD.FunctionNode
    {
        /// <summary>
        /// Copies each operator flag input into its memory and then acts on flag edges, so a value
        /// is copied to its output once per flag transition rather than on every cycle the flag is
        /// held.
        /// </summary>
        private void ProcessReadFlags()
        {
            // All memories are assigned before any IsRisingEdge or IsFallingEdge test below reads
            // them, so every edge check in this call sees this cycle's inputs.
            tank_fic_man_readflag_mem.Val = Inputs["tank_fic_man_readflag"].Variable.GetBoolValue();
            tank_pic_man_readflag_mem.Val = Inputs["tank_pic_man_readflag"].Variable.GetBoolValue();
            tank_tic_man_readflag_mem.Val = Inputs["tank_tic_man_readflag"].Variable.GetBoolValue();

            tank_fic_mvm_readflag_mem.Val = Inputs["tank_fic_mvm_readflag"].Variable.GetBoolValue();
            tank_pic_mvm_readflag_mem.Val = Inputs["tank_pic_mvm_readflag"].Variable.GetBoolValue();
            tank_tic_mvm_readflag_mem.Val = Inputs["tank_tic_mvm_readflag"].Variable.GetBoolValue();

            tank_fic_sv_readflag_mem.Val = Inputs["tank_fic_sv_readflag"].Variable.GetBoolValue();
            tank_pic_sv_readflag_mem.Val = Inputs["tank_pic_sv_readflag"].Variable.GetBoolValue();
            tank_tic_sv_readflag_mem.Val = Inputs["tank_tic_sv_readflag"].Variable.GetBoolValue();

            tank_ster_filtru_readflag_mem.Val = Inputs["tank_ster_filtru_readflag"].Variable.GetBoolValue();

            // Keeps each counted MVHL output equal to its S0 input, except while HlidejHladinu
            // (FIC) or HlidejTlak (PIC) holds an override; the inmem flag stops this sync from
            // overwriting the override value.
            if ((Outputs["tank_REG_MVHL_COUNTED_FIC"].Variable.GetDoubleValue() != Inputs["tank_REG_MVHL_FIC_S0"].Variable.GetDoubleValue()) && !m_MVHL_inmem_FIC)
            {
                Outputs["tank_REG_MVHL_COUNTED_FIC"].Variable.SetDoubleValue(Inputs["tank_REG_MVHL_FIC_S0"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
            }
            if ((Outputs["tank_REG_MVHL_COUNTED_PIC"].Variable.GetDoubleValue() != Inputs["tank_REG_MVHL_PIC_S0"].Variable.GetDoubleValue()) && !m_MVHL_inmem_PIC)
            {
                Outputs["tank_REG_MVHL_COUNTED_PIC"].Variable.SetDoubleValue(Inputs["tank_REG_MVHL_PIC_S0"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
            }
            
            // The filter value is copied on the falling edge of its flag, unlike the other flags
            // below, which act on the rising edge.
            if (this.tank_ster_filtru_readflag_mem.IsFallingEdge)
            {
                Outputs["tank_ster_filtru_zapis"].Variable.SetInt64Value(Inputs["tank_ster_filtru_rc"].Variable.GetInt64Value(), ValueAttributes.NowAndGood);
            }

            // The incoming MV is copied into the mvm output only when the incoming man value is
            // true; the man output itself is copied whether that value is true or false.
            if (this.tank_pic_man_readflag_mem.IsRisingEdge)
            {
                if (Inputs["tank_pic_man_in"].Variable.GetBoolValue())
                {
                    Outputs["tank_pic_mvm"].Variable.SetDoubleValue(Inputs["tank_pic_mv_in"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
                }
                Outputs["tank_pic_man"].Variable.SetBoolValue(Inputs["tank_pic_man_in"].Variable.GetBoolValue(), ValueAttributes.NowAndGood);
            }

            if (this.tank_tic_man_readflag_mem.IsRisingEdge)
            {
                if (Inputs["tank_tic_man_in"].Variable.GetBoolValue())
                {
                    Outputs["tank_tic_mvm"].Variable.SetDoubleValue(Inputs["tank_tic_mv_in"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
                }
                Outputs["tank_tic_man"].Variable.SetBoolValue(Inputs["tank_tic_man_in"].Variable.GetBoolValue(), ValueAttributes.NowAndGood);
            }

            if (this.tank_fic_man_readflag_mem.IsRisingEdge)
            {
                if (Inputs["tank_fic_man_in"].Variable.GetBoolValue())
                {
                    Outputs["tank_fic_mvm"].Variable.SetDoubleValue(Inputs["tank_fic_mv_in"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
                }
                Outputs["tank_fic_man"].Variable.SetBoolValue(Inputs["tank_fic_man_in"].Variable.GetBoolValue(), ValueAttributes.NowAndGood);
            }

            // Setpoint inputs are copied unchanged to their sv outputs on each rising edge of the
            // matching flag.
            if (this.tank_pic_sv_readflag_mem.IsRisingEdge)
            {
                Outputs["tank_pic_sv"].Variable.SetDoubleValue(Inputs["tank_pic_sv_in"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
            }
            if (this.tank_tic_sv_readflag_mem.IsRisingEdge)
            {
                Outputs["tank_tic_sv"].Variable.SetDoubleValue(Inputs["tank_tic_sv_in"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
            }
            if (this.tank_fic_sv_readflag_mem.IsRisingEdge)
            {
                Outputs["tank_fic_sv"].Variable.SetDoubleValue(Inputs["tank_fic_sv_in"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
            }

            // These blocks run after the man blocks, so if a man flag and an mvm flag rise in the
            // same call, the mvm_in value overwrites the MV copied above.
            if (this.tank_pic_mvm_readflag_mem.IsRisingEdge)
            {
                Outputs["tank_pic_mvm"].Variable.SetDoubleValue(Inputs["tank_pic_mvm_in"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
            }
            if (this.tank_tic_mvm_readflag_mem.IsRisingEdge)
            {
                Outputs["tank_tic_mvm"].Variable.SetDoubleValue(Inputs["tank_tic_mvm_in"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
            }
            if (this.tank_fic_mvm_readflag_mem.IsRisingEdge)
            {
                Outputs["tank_fic_mvm"].Variable.SetDoubleValue(Inputs["tank_fic_mvm_in"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
            }
        }

        /// <summary>
        /// Forces thirteen alarm outputs to false in one call; tank_tank_zvys_vzduch is also
        /// cleared by DisiableMessages.
        /// </summary>
        private void DisiableAlarms()
        {
            Outputs["tank_alarm_nizka_teplota_sterilizace_pudy"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["tank_alarm_nizka_teplota_sterilizace_tanku"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["tank_vysoka_t_kultivace"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["tank_nizka_t_kultivace"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["tank_vysoky_pretlak"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["tank_nizky_pretlak"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["tank_nizke_o2"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["tank_nizke_ph"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["tank_vysoke_vzdusneni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["tank_nizke_vzdusneni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["tank_tank_zvys_vzduch"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["tank_nizka_t_vyvareni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["tank_nizka_t_likvidace"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
        }

        /// <summary>
        /// Selects PID set 0 or 1 for register type 3 from tank_pic_sv_in with hysteresis, starts
        /// the register write handshake, and returns true only on the call where the write is
        /// acknowledged.
        /// </summary>
        private bool KonstFIC()
        {

            // The phase window is inclusive, so phases 14 through 20 switch sets; outside it only
            // the acknowledgement check below runs.
            if ((Inputs["tank_cislo_faze"].Variable.GetDoubleValue() >= 14) && (Inputs["tank_cislo_faze"].Variable.GetDoubleValue() <= 20))
            {
                // Out-of-range thresholds are reset to defaults: tlak_1 must lie in (40, 80] and
                // tlak_2 in (45, 85]; for example, a tlak_1 of 0 becomes 52.
                if ((m_F_tlak_1 <= 40) || (m_F_tlak_1 > 80))
                {
                    m_F_tlak_1 = 52;
                }

                if ((m_F_tlak_2 <= 45) || (m_F_tlak_2 > 85))
                {
                    m_F_tlak_2 = 57;
                }


                // Hysteresis with the defaults 52 and 57: a setpoint of 50 selects set 0, 55 keeps
                // whichever set is active, and 60 selects set 1; a set is written only when it
                // differs from the active one.
                if ((m_Active_FIC_Set != 0) && (Inputs["tank_pic_sv_in"].Variable.GetDoubleValue() < m_F_tlak_1) && (!writing_in_process))
                {
                    writing_in_process = true;

                    m_Active_FIC_Set = 0;

                    Outputs["tank_reg_type"].Variable.SetInt64Value(3, ValueAttributes.NowAndGood);
                    Outputs["tank_active_pid_set"].Variable.SetInt64Value(0, ValueAttributes.NowAndGood);
                    Outputs["tank_write_pid_to_reg"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    WriteLogMessage(String.Format("{0} Try to write PID FIC 0", DateTime.Now));
                }

                // Because the first branch sets writing_in_process, this branch cannot also fire
                // in the same call.
                if ((m_Active_FIC_Set != 1) && (Inputs["tank_pic_sv_in"].Variable.GetDoubleValue() > m_F_tlak_2) && (!writing_in_process))
                {
                    writing_in_process = true;

                    m_Active_FIC_Set = 1;

                    Outputs["tank_reg_type"].Variable.SetInt64Value(3, ValueAttributes.NowAndGood);
                    Outputs["tank_active_pid_set"].Variable.SetInt64Value(1, ValueAttributes.NowAndGood);
                    Outputs["tank_write_pid_to_reg"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    WriteLogMessage(String.Format("{0} Try to write PID FIC 1", DateTime.Now));
                }
                
            }

            // Completes the handshake started here or by another method that shares
            // writing_in_process; it is checked in every phase, not only inside the window.
            if ((Inputs["tank_pid_wrote"].Variable.GetBoolValue() == true) && (writing_in_process))
            {
                Outputs["tank_write_pid_to_reg"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                writing_in_process = false;
                WriteLogMessage(String.Format("{0} PID FIC writen.", DateTime.Now));
                return true;
            }
            return false;
        }
        /// <summary>
        /// Clears four message outputs, including tank_tank_zvys_vzduch, which DisiableAlarms also
        /// clears.
        /// </summary>
        private void DisiableMessages()
        {
            Outputs["tank_tank_zvys_vzduch"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["tank_zap_reg_pretlaku"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["tank_otevrit_chl_vodu"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["tank_chl_uzavreno"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

        }

        /// <summary>
        /// Same hysteresis switch as KonstFIC, but with register type 2 and its own thresholds and
        /// active-set field; it shares writing_in_process with KonstFIC, so a write pending from
        /// either blocks both.
        /// </summary>
        private bool KonstPIC()
        {
            if ((Inputs["tank_cislo_faze"].Variable.GetDoubleValue() >= 14) && (Inputs["tank_cislo_faze"].Variable.GetDoubleValue() <= 20))
            {
                // Defaults apply when tlak_1 is outside (40, 85] or tlak_2 is outside (45, 90];
                // with 64 and 69, a setpoint of 60 selects set 0 and 70 selects set 1.
                if ((m_P_tlak_1 <= 40) || (m_P_tlak_1 > 85))
                {
                    m_P_tlak_1 = 64;
                }

                if ((m_P_tlak_2 <= 45) || (m_P_tlak_2 > 90))
                {
                    m_P_tlak_2 = 69;
                }

                if ((m_Active_PIC_Set != 0) && (Inputs["tank_pic_sv_in"].Variable.GetDoubleValue() < m_P_tlak_1) && (!writing_in_process))
                {
                    writing_in_process = true;

                    m_Active_PIC_Set = 0;

                    Outputs["tank_reg_type"].Variable.SetInt64Value(2, ValueAttributes.NowAndGood);
                    Outputs["tank_active_pid_set"].Variable.SetInt64Value(0, ValueAttributes.NowAndGood);
                    Outputs["tank_write_pid_to_reg"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    WriteLogMessage(String.Format("{0} Try to write PID PIC 0", DateTime.Now));
                }

                if ((m_Active_PIC_Set != 1) && (Inputs["tank_pic_sv_in"].Variable.GetDoubleValue() > m_P_tlak_2) && (!writing_in_process))
                {
                    writing_in_process = true;

                    m_Active_PIC_Set = 1;

                    Outputs["tank_reg_type"].Variable.SetInt64Value(2, ValueAttributes.NowAndGood);
                    Outputs["tank_active_pid_set"].Variable.SetInt64Value(1, ValueAttributes.NowAndGood);
                    Outputs["tank_write_pid_to_reg"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    WriteLogMessage(String.Format("{0} Try to write PID PIC 1", DateTime.Now));
                }
            }

            if ((Inputs["tank_pid_wrote"].Variable.GetBoolValue() == true) && (writing_in_process))
            {
                writing_in_process = false;
                Outputs["tank_write_pid_to_reg"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                WriteLogMessage(String.Format("{0} PID FIC writen.", DateTime.Now));
                return true;
            }
            return false;
        }

        /// <summary>
        /// During phases 17–20, overrides the PIC counted MVHL with the current MV when tank_CPI_PV
        /// drops below m_K_PIC_min, and restores the saved value once it rises above m_K_PIC_max.
        /// </summary>
        private bool HlidejTlak()
        {
            if ((Inputs["tank_cislo_faze"].Variable.GetDoubleValue() >= 17) && (Inputs["tank_cislo_faze"].Variable.GetDoubleValue() <= 20))
            {
                // The S0 value is saved before the override so the restore branch can write it
                // back; m_MVHL_inmem_PIC prevents a second override from replacing the saved
                // value.
                if ((Inputs["tank_CPI_PV"].Variable.GetDoubleValue() < m_K_PIC_min) && (!writing_in_process) && (!m_MVHL_inmem_PIC))
                {
                    writing_in_process = true;

                    m_MVHL_mem_PIC = Inputs["tank_REG_MVHL_PIC_S0"].Variable.GetDoubleValue();
                    m_MVHL_inmem_PIC = true;

                    Outputs["tank_reg_type"].Variable.SetInt64Value(2, ValueAttributes.NowAndGood);
                    Outputs["tank_active_pid_set"].Variable.SetInt64Value(m_Active_PIC_Set, ValueAttributes.NowAndGood);
                    Outputs["tank_REG_MVHL_COUNTED_PIC"].Variable.SetDoubleValue(Inputs["tank_pic_mv_in"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
                    Outputs["tank_write_pid_to_reg"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    WriteLogMessage(String.Format("{0} Try to write PID FIC {1} MVHL {2}", DateTime.Now, m_Active_PIC_Set, Inputs["tank_pic_mv_in"].Variable.GetDoubleValue()));
                }

                // Runs only while an override is stored, so the min and max thresholds give a band
                // in which neither branch acts.
                if ((Inputs["tank_CPI_PV"].Variable.GetDoubleValue() > m_K_PIC_max) && (!writing_in_process) && (m_MVHL_inmem_PIC))
                {
                    writing_in_process = true;

                    m_MVHL_inmem_PIC = false;
                    Outputs["tank_REG_MVHL_COUNTED_PIC"].Variable.SetDoubleValue(m_MVHL_mem_PIC, ValueAttributes.NowAndGood);
                    Outputs["tank_reg_type"].Variable.SetInt64Value(2, ValueAttributes.NowAndGood);
                    Outputs["tank_active_pid_set"].Variable.SetInt64Value(m_Active_PIC_Set, ValueAttributes.NowAndGood);
                    Outputs["tank_write_pid_to_reg"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    WriteLogMessage(String.Format("{0} Try to write PID FIC {1} MVHL {2}", DateTime.Now, m_Active_PIC_Set, m_MVHL_mem_PIC));
                }

                // The acknowledgement is checked only inside the phase window, whereas KonstFIC
                // and KonstPIC check it in any phase.
                if ((Inputs["tank_pid_wrote"].Variable.GetBoolValue() == true) && (writing_in_process))
                {
                    writing_in_process = false;
                    Outputs["tank_write_pid_to_reg"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                    WriteLogMessage(String.Format("{0} PID FIC Writen", DateTime.Now));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// During phases 17–20, adds a level-derived term to tank_pic_pv and compares the sum with
        /// tank_CPI_PV to override the FIC counted MVHL with the current FIC MV, and to restore the
        /// saved value when the sum falls far enough.
        /// </summary>
        private bool HlidejHladinu()
        {
            double H_Plus = 0.27;

            double H_addtitive;

            if ((Inputs["tank_cislo_faze"].Variable.GetDoubleValue() >= 17) && (Inputs["tank_cislo_faze"].Variable.GetDoubleValue() <= 20)&&(!writing_in_process))
            {
                // The added term is (VI_PV / 7.55 − 0.27) × 10.05525, floored at 0; for example,
                // VI_PV 15.1 gives (2 − 0.27) × 10.05525 ≈ 17.40, while VI_PV 1.51 gives a
                // negative value and so 0.
                H_addtitive = (((Inputs["tank_VI_PV"].Variable.GetDoubleValue() / 7.55) - H_Plus) * (10.05525)) < 0 ? 0 : ((Inputs["tank_VI_PV"].Variable.GetDoubleValue() / 7.55) - H_Plus) * (10.05525);

                if (!writing_in_process)
                {
                    // m_Max_Tlak latches the condition: once set, this branch stays true on later
                    // calls until the release branch below clears it.
                    if ((Inputs["tank_pic_pv"].Variable.GetDoubleValue() + H_addtitive > (1 * Inputs["tank_CPI_PV"].Variable.GetDoubleValue())) ||
                        (m_Max_Tlak) || (Inputs["tank_CPI_PV"].Variable.GetDoubleValue() < m_K_PIC_min))
                    {
                        m_Max_Tlak = true;

                        // The override is written only once per latch, because m_MVHL_inmem_FIC
                        // stays true until the release restores the saved S0 value.
                        if(!m_MVHL_inmem_FIC){
                            writing_in_process = true;

                            m_MVHL_mem_FIC = Inputs["tank_REG_MVHL_FIC_S0"].Variable.GetDoubleValue();
                            m_MVHL_inmem_FIC = true;

                            Outputs["tank_REG_MVHL_COUNTED_FIC"].Variable.SetDoubleValue(Inputs["tank_fic_mv_in"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
                            Outputs["tank_reg_type"].Variable.SetInt64Value(3, ValueAttributes.NowAndGood);
                            Outputs["tank_active_pid_set"].Variable.SetInt64Value(m_Active_FIC_Set, ValueAttributes.NowAndGood);
                            Outputs["tank_write_pid_to_reg"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                            WriteLogMessage(String.Format("{0} Try to write PID FIC 0 {1} MVHL {2}", DateTime.Now, m_Active_FIC_Set, Inputs["tank_fic_mv_in"].Variable.GetDoubleValue()));
                        }
                    }

                    // Release needs margin: with CPI_PV 100 the sum must drop below 96, and CPI_PV
                    // must also be above m_K_PIC_max; between 96 and 100, nothing changes.
                    if ((Inputs["tank_pic_pv"].Variable.GetDoubleValue() + H_addtitive < (0.96 * Inputs["tank_CPI_PV"].Variable.GetDoubleValue()) * 1) &&
                         (Inputs["tank_CPI_PV"].Variable.GetDoubleValue() > m_K_PIC_max))
                    {
                        m_Max_Tlak = false;

                        if (m_MVHL_inmem_FIC)
                        {
                            m_MVHL_inmem_FIC = false;

                            writing_in_process = true;
                            Outputs["tank_REG_MVHL_COUNTED_FIC"].Variable.SetDoubleValue(m_MVHL_mem_FIC, ValueAttributes.NowAndGood);
                            Outputs["tank_reg_type"].Variable.SetInt64Value(3, ValueAttributes.NowAndGood);
                            Outputs["tank_active_pid_set"].Variable.SetInt64Value(m_Active_FIC_Set, ValueAttributes.NowAndGood);
                            Outputs["tank_write_pid_to_reg"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                            WriteLogMessage(String.Format("{0} Try to write PID FIC 0 {1} MVHL {2}", DateTime.Now, m_Active_FIC_Set, m_MVHL_mem_FIC));
                        }
                    }
                }

                // The enclosing condition requires that no write was pending on entry, so this
                // check only completes a write started in this same call.
                if ((Inputs["tank_pid_wrote"].Variable.GetBoolValue() == true) && (writing_in_process))
                {
                    Outputs["tank_write_pid_to_reg"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                    writing_in_process = false; 
                    WriteLogMessage(String.Format("{0} PID FIC Writen", DateTime.Now));
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// Two-step handshake for saving the start phase: the first call raises
        /// tank_save_start_faze and returns false, and later calls return false until
        /// tank_start_faze_saved is true.
        /// </summary>
        private bool SaveFaze()
        {
            if (!Outputs["tank_save_start_faze"].Variable.GetBoolValue())
            {
                Outputs["tank_save_start_faze"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                return false;
            }
            else if (Inputs["tank_start_faze_saved"].Variable.GetBoolValue() && Outputs["tank_save_start_faze"].Variable.GetBoolValue())
            {
                // On acknowledgement, clears m_save_faze and the request output, so the next call
                // begins a new request.
                m_save_faze = false;
                Outputs["tank_save_start_faze"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes at most one queued alarm record per call, oldest first, and removes it only after
        /// the file write succeeds.
        /// </summary>
        private void ProcessAlarmWrite()
        {
            if (alarmRecords.Count > 0)
            {
                string path = Parameters["alarm_history_path"].Variable.GetStringValue("");

                // Create Directory if not exists
                try
                {
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }
                catch
                {
                    // Returning here or in the IOException handlers leaves the record at the head
                    // of the queue, so the same record is tried again on the next call.
                    return;
                }

                AlarmRecord record = alarmRecords[0];
                DateTime dTTm = new DateTime(record.TimeStamp);
                // One file per year and month of the record's tick timestamp; the month is not
                // zero-padded, so March gives Year_3.xml.
                string fileName = path + @"\" + dTTm.Year + "_" + dTTm.Month + ".xml";
                // create file if not exists

                if (!File.Exists(fileName))
                {
                    FileStream fs = null;
                    try
                    {
                        fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                        using (XmlTextWriter xmlAlarmWriter = new XmlTextWriter(fs, System.Text.Encoding.Default))
                        {
                            xmlAlarmWriter.Formatting = System.Xml.Formatting.Indented;
                            WriteAlarmXmlBody(xmlAlarmWriter, true, record);
                        }
                    } 
                    catch(IOException)
                    {
                        return;
                    }
                }

                else
                {
                    FileStream fs = null;
                    try
                    {
                        fs = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
                        StreamReader reader = new StreamReader(fs);
                        // A valid file ends with the nine characters "</alarms>"; a file whose
                        // tail differs, or a non-empty file shorter than nine bytes, is truncated
                        // and rebuilt from an empty state.
                        if (reader.BaseStream.Length >= 9)
                        {
                            reader.BaseStream.Seek(-9, System.IO.SeekOrigin.End);
                            if (reader.ReadLine() != "</alarms>")
                            {
                                fs.Close();
                                fs = new FileStream(fileName, FileMode.Truncate, FileAccess.Write, FileShare.Read);
                            }
                        }
                        else if (reader.BaseStream.Length > 0)
                        {
                            fs.Close();
                            fs = new FileStream(fileName, FileMode.Truncate, FileAccess.Write, FileShare.Read);
                        }

                        using (XmlTextWriter xmlAlarmWriter = new XmlTextWriter(fs, System.Text.Encoding.Default))
                        {
                            xmlAlarmWriter.Formatting = System.Xml.Formatting.Indented;
                            // A non-empty stream at this point has a valid tail, so seeking back
                            // nine bytes lets the new alarm overwrite the closing tag, which
                            // WriteAlarmXmlBody writes again; an empty or truncated file gets the
                            // header instead.
                            if (xmlAlarmWriter.BaseStream.Length != 0)
                            {
                                xmlAlarmWriter.BaseStream.Seek(-9, System.IO.SeekOrigin.End);
                                WriteAlarmXmlBody(xmlAlarmWriter, false, record);
                            }
                            else
                            {
                                WriteAlarmXmlBody(xmlAlarmWriter, true, record);
                            }
                        }
                    }
                    catch (IOException)
                    {
                        return;
                    }
                }

                // Reached only after a successful write, so each record is removed from the queue
                // exactly once.
                alarmRecords.RemoveAt(0);
            }
        }

        /// <summary>
        /// Queues an alarm for ProcessAlarmWrite, which drains the queue one record per call in the
        /// order records were added.
        /// </summary>
        private void StoreAlarmRecord(string description, string value)
        {
            alarmRecords.Add(new AlarmRecord(
                  description,
                  value,
                  Parameters["alarm_history_path"].Variable.GetStringValue("")));
        }

        /// <summary>
        /// Writes one alarm element holding the timestamp, description and value, always followed
        /// by a raw closing root tag; this keeps every file ending in "&lt;/alarms&gt;", which
        /// ProcessAlarmWrite relies on when it appends.
        /// </summary>
        private void WriteAlarmXmlBody(XmlTextWriter xmlAlarmWriter, bool createStart, AlarmRecord alarmRecord)
        {
            if (createStart)
            {
                xmlAlarmWriter.WriteStartDocument(true);
                // The root tags are written raw, so the writer's element stack holds only alarm
                // and its children, and the final WriteEndElement closes alarm rather than the
                // root.
                xmlAlarmWriter.WriteRaw("\n" + @"<alarms>");
            }

            xmlAlarmWriter.WriteStartElement("alarm");
            xmlAlarmWriter.WriteStartElement("timeStamp");
            xmlAlarmWriter.WriteValue(alarmRecord.TimeStamp);
            xmlAlarmWriter.WriteEndElement();
            xmlAlarmWriter.WriteStartElement("description");
            xmlAlarmWriter.WriteString(alarmRecord.Description);
            xmlAlarmWriter.WriteEndElement();
            xmlAlarmWriter.WriteStartElement("value");
            xmlAlarmWriter.WriteString(alarmRecord.Value);
            xmlAlarmWriter.WriteEndElement();
            xmlAlarmWriter.WriteEndElement();
            xmlAlarmWriter.WriteRaw("\n" + @"</alarms>");
            xmlAlarmWriter.Flush();
        }

        public void WriteLogMessage(string message)
        {
        }

        /// <summary>
        /// Creates a node with the given guid and passes it to CopyTerminals; this method itself
        /// sets none of the state fields used above.
        /// </summary>
        public override FunctionNode VirtualClone(Guid guid)
        {
            C200_TORRIRENTankControlNode _TORRIRENTankControlNode = new C200_TORRIRENTankControlNode(guid);
            CopyTerminals(_TORRIRENTankControlNode);
            return _TORRIRENTankControlNode;
        }

    }
}
