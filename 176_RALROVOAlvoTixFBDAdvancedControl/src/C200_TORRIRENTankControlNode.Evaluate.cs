/*
 * Runs one evaluation step of a tank sequence block. Each call reads the phase number from
 * tank_cislo_faze, detects phase changes and advances a per-phase sub-step counter, m_sub_faze.
 * That counter drives setpoints, the *_man and *_mvm outputs, alarm outputs and the
 * tank_faze_ukoncena completion output. All state is kept in fields between calls, so most actions
 * take several calls: a one-call reset while m_after_init is set, a three-call parameter-load
 * handshake while m_load_params is set, and then normal phase handling. m_faze_ukoncena_signalized
 * gates the completion signal in most phases, and typ_regulatoru selects setpoint sets, alarm
 * bands and the closing helper checks.
 */
using System;
using RALROVO.EvaluationEngine;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.FBDAdvancedControl
{
	/// <summary>
	/// Обладнает узел задачи 3.4 (задача1.3)
	/// </summary>
	public partial class C200_TORRIRENTankControlNode : FunctionNode
	{
		/// <summary>
		/// Called once per engine cycle. The environment supplies SimulationDeltaT for the
		/// completion hold-off and CurrentUtcTime, converted to local time, for phase elapsed time
		/// measured from m_faze_start_time. The parameter load and the air ramp in phase 20 use
		/// DateTime.Now instead, so they follow the machine clock rather than engine time.
		/// </summary>
		public override void Evaluate(EvaluationEngine.FBD.Environment environment)
		{

			// Every step runs inside one try block. An exception ends only this call, and any
			// field or output changes made before the throw stay in place.
			try
			{ 
				// While m_after_init is set, this call only resets the command outputs and
				// returns. Normal phase handling starts on the next call.
				if (m_after_init)	// выполняеца после ошибки
				{
					m_after_init = false;

					DisiableAlarms();

					Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
					Outputs["tank_tank_zvys_vzduch"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
					Outputs["tank_otevrit_chl_vodu"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
					Outputs["tank_zap_reg_pretlaku"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
					Outputs["tank_otevrit_chl_vodu"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
					Outputs["tank_zap_reg_pretlaku"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
					Outputs["tank_ot_unipres"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
					Outputs["tank_load_params"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
					Outputs["tank_load_start_faze"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

					// Taking the current phase number here stops the phase-change branch below
					// from firing for the phase the tank is already in. Without it, the next call
					// would reset the sub-step and restart the timer.
					m_last_faze = Inputs["tank_cislo_faze"].Variable.GetInt64Value();
					Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

					// Republishes the kept m_faze_start_time, so after the reset the output and
					// the field agree.
					Outputs["tank_start_faze"].Variable.SetValue(m_faze_start_time, ValueAttributes.NowAndGood);

					Outputs["tank_write_pid_to_reg"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

					WriteLogMessage(String.Format("{0} Tank initialized.", System.DateTime.Now));
					return;
				}

				// Parameter-load handshake spread over calls, each of which returns, so no phase
				// logic runs until it finishes. Call one raises both request outputs. Sub-step 1
				// then waits until tank_params_loaded and tank_start_faze_loaded are both true.
				// One call later both requests drop and m_load_params clears. m_sub_faze is shared
				// with the phase logic, so the handshake leaves it at 0.
				if (m_load_params)
				{
					if (m_sub_faze == 0)
					{
						Outputs["tank_load_params"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
						Outputs["tank_load_start_faze"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
						m_sub_faze++;
					}
					
					else if (m_sub_faze == 1)
					{
						if (Inputs["tank_params_loaded"].Variable.GetBoolValue() == true
							&& Inputs["tank_start_faze_loaded"].Variable.GetBoolValue() == true)
						{
							m_sub_faze++;

							// The restored start time comes from tank_start_faze_internal, which
							// must hold a DateTime for the cast to succeed. Elapsed time is then
							// taken from the wall clock: a start 90 minutes ago gives m_doba_faze
							// = 5400.
							DateTime	start_time = (DateTime) Inputs["tank_start_faze_internal"].Variable.GetValue();
							Outputs["tank_start_faze"].Variable.SetValue(start_time, ValueAttributes.NowAndGood);
							m_faze_start_time = start_time;
							m_doba_faze = (DateTime.Now - start_time).TotalSeconds;
							Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);
							// Syncing m_last_faze to the current phase stops the phase-change
							// branch from overwriting the restored start time on the next call.
							m_last_faze = Inputs["tank_cislo_faze"].Variable.GetInt64Value();

							// Seeds the write-side counter from the read-side value. Phase 4 later
							// adds one to this output, so a read value of 12 becomes 13 on the
							// next entry into phase 4.
							Outputs["tank_ster_filtru_zapis"].Variable.SetInt64Value(Inputs["tank_ster_filtru_cteni"].Variable.GetInt64Value(), ValueAttributes.NowAndGood);

						}
					}
					else if (m_sub_faze == 2)
					{
						Outputs["tank_load_params"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
						Outputs["tank_load_start_faze"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
						m_sub_faze = 0;
						m_load_params = false;
						WriteLogMessage(String.Format("{0} Params loaded.", System.DateTime.Now));
					}
					return;
				}


				// ProcessReadFlags runs before the enable_controling check, so it also runs on
				// calls that stop there. ProcessAlarmWrite and everything after it run only when
				// that parameter is false.
				ProcessReadFlags();
				
				if (Parameters["enable_controling"].Variable.GetBoolValue() == true)
					return;


				ProcessAlarmWrite();

				// Mirrors the phase number to tank_proc_faze_out as a double on every call that
				// gets this far.
				Outputs["tank_proc_faze_out"].Variable.SetDoubleValue(Inputs["tank_cislo_faze"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);

				// Completion hold-off. Once tank_faze_ukoncena has been lowered while
				// m_faze_ukoncena_signalized is still set, SimulationDeltaT is summed on each
				// call, and the flag clears only after the total exceeds 10. Until then, no phase
				// that checks the flag can signal again, and that includes a phase just entered.
				if ((Outputs["tank_faze_ukoncena"].Variable.GetBoolValue() == false)
					&& (m_faze_ukoncena_signalized == true))
				{
					m_wait_time += environment.SimulationDeltaT;

					if (m_wait_time > 10)
					{
						m_wait_time = 0;
						m_faze_ukoncena_signalized = false;
					}

				}

				// Phase change detected. The PID write lock is released, the completion output
				// drops, the sub-step restarts at 0 and a SaveFaze is requested. The signalized
				// flag is not cleared here, so the hold-off above still delays completion in the
				// new phase.
				if (m_last_faze != Inputs["tank_cislo_faze"].Variable.GetInt64Value())
				{
					writing_in_process = false;

					long	last_faze = Inputs["tank_cislo_faze"].Variable.GetInt64Value();

					m_last_faze = Inputs["tank_cislo_faze"].Variable.GetInt64Value();
					Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

					m_save_faze = true;
					m_sub_faze = 0;

					// Messages and alarms are disabled on each phase change, before the new
					// phase's first dispatch in this same call.
					DisiableMessages();
					DisiableAlarms();
					WriteLogMessage(String.Format("{0} Phase {1} ended.", System.DateTime.Now, m_last_faze));

					// last_faze holds the new phase number. Entering 7, 11, 22, 24 or 29 keeps
					// m_faze_start_time and m_doba_faze from the previous phase. Every other phase
					// restarts its timer at the environment time converted to local.
					if ((last_faze != 7)
						&& (last_faze != 11)
						&& (last_faze != 22)
						&& (last_faze != 24)
						&& (last_faze != 29))
					{
						m_doba_faze = 0;
						m_faze_start_time = environment.CurrentUtcTime.ToLocalTime();
						Outputs["tank_start_faze"].Variable.SetValue(m_faze_start_time, ValueAttributes.NowAndGood);
					}

				}

				// SaveFaze is retried on every call until it returns true, and only then is
				// m_save_faze cleared.
				if (m_save_faze)
					if (SaveFaze())
						m_save_faze = false;
				
				// Dispatch on the current phase number. A number without a case does nothing here
				// and goes straight to the closing typ_regulatoru checks.
				switch (Inputs["tank_cislo_faze"].Variable.GetInt64Value())
				{


					case 0:				//зачистити трубі 


						// Phase 0 refreshes elapsed time, disables alarms and writes its log line
						// on every call. It then walks four sub-steps: initial outputs, PID write
						// request, wait for confirmation, completion signal.
						m_doba_faze = (environment.CurrentUtcTime.ToLocalTime() - m_faze_start_time).TotalSeconds;
						DisiableAlarms();	
						Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);

						WriteLogMessage(String.Format("{0} Entred in phase 0.", System.DateTime.Now));

						switch (m_sub_faze)
						{
							case 0:	
								// Sub-step 0 zeroes the four *_pokles_max outputs that phases 6,
								// 10, 23 and 28 fill, and lowers the three command outputs. It
								// then sets the tic, fic and pic *_man flags true with *_mvm
								// values of 0, 25 and 25.
								Outputs["tank_t_ster_pudy_pokles_max"].Variable.SetDoubleValue(0, ValueAttributes.NowAndGood);
								Outputs["tank_t_ster_pokles_max"].Variable.SetDoubleValue(0, ValueAttributes.NowAndGood);
								Outputs["tank_t_likvidace_pokles_max"].Variable.SetDoubleValue(0, ValueAttributes.NowAndGood);
								Outputs["tank_t_vyvareni_pokles_max"].Variable.SetDoubleValue(0, ValueAttributes.NowAndGood);

								Outputs["tank_otevrit_chl_vodu"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
								Outputs["tank_zap_reg_pretlaku"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
								Outputs["tank_ot_unipres"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
								Outputs["tank_tic_man"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
								Outputs["tank_fic_man"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
								Outputs["tank_pic_man"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);

								Outputs["tank_tic_mvm"].Variable.SetDoubleValue(0, ValueAttributes.NowAndGood);
								Outputs["tank_fic_mvm"].Variable.SetDoubleValue(25, ValueAttributes.NowAndGood);
								Outputs["tank_pic_mvm"].Variable.SetDoubleValue(25, ValueAttributes.NowAndGood);
								
								m_sub_faze++;
								break;
								
							case 1:
								WriteLogMessage(String.Format("{0} Try to write PID TIC 0 ended.", System.DateTime.Now));
								// writing_in_process works as a lock between PID write requests.
								// While it is set, the sub-step stays at 1 and retries on the next
								// call. It is cleared on confirmation or on any phase change.
								if (writing_in_process)
									break;

								writing_in_process = true;

								// Requests a PID write with register type 1 and parameter set 0.
								// tank_write_pid_to_reg stays high until tank_pid_wrote is seen in
								// sub-step 2.
								Outputs["tank_reg_type"].Variable.SetInt64Value(1, ValueAttributes.NowAndGood);
								Outputs["tank_active_pid_set"].Variable.SetInt64Value(0, ValueAttributes.NowAndGood);
								Outputs["tank_write_pid_to_reg"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
								m_sub_faze++;
								break;

							case 2:

								// Returns rather than breaks, so while waiting for tank_pid_wrote
								// the closing typ_regulatoru checks are skipped for that call.
								if (Inputs["tank_pid_wrote"].Variable.GetBoolValue())
								{
									writing_in_process = false;

									Outputs["tank_write_pid_to_reg"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

									WriteLogMessage(String.Format("{0} PID TIC 0 writen.", System.DateTime.Now));
									
									m_sub_faze++;
								}
								return;

							case 3:

								// Completion is signalled only while the hold-off flag is clear.
								// Otherwise the sub-step stays at 3 and retries on each call.
								if (m_faze_ukoncena_signalized == false)
								{
									Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
									m_faze_ukoncena_signalized = true;
									m_sub_faze++;
								}
								break;
						}

						break;
					// Phases 1, 2 and 3 raise the completion output on every call without checking
					// the hold-off flag, and keep the sub-step at 0.
					case 1:		//вимкнути чистку труби
						m_sub_faze = 0;
						Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
						m_faze_ukoncena_signalized = true;
						break;
					case 2:		//перета стронить практично
						m_sub_faze = 0;
						Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
						m_faze_ukoncena_signalized = true;
						break;
					case 3:		//перета стронить практично
						m_sub_faze = 0;
						Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
						m_faze_ukoncena_signalized = true;
						break;
					case 4:
						// Phase 4 writes its log line on every call. On the first call it
						// increments the filter counter and lowers tank_ot_unipres. A later call
						// with the hold-off flag clear signals completion.
						m_doba_faze = (environment.CurrentUtcTime.ToLocalTime() - m_faze_start_time).TotalSeconds;
						Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);

						WriteLogMessage(String.Format("{0} Entred in phase 4.", System.DateTime.Now));

						if (m_sub_faze == 0)
						{
							// The new value is built from the output's own current value. Because
							// the sub-step resets on each phase change, every entry into phase 4
							// adds exactly one to whatever parameter load seeded.
							Outputs["tank_ster_filtru_zapis"].Variable.SetInt64Value(Outputs["tank_ster_filtru_zapis"].Variable.GetInt64Value() + 1
								, ValueAttributes.NowAndGood);

							Outputs["tank_ot_unipres"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
							m_sub_faze = 1;
						}
						else if (m_sub_faze == 1)
						{
							if (m_faze_ukoncena_signalized == false)
							{
								Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
								m_faze_ukoncena_signalized = true;
								m_sub_faze ++;
							}
						}
						break;


					case 5:		//сушка труби


						// Phase 5 keeps its elapsed time current. Sub-step 0 waits for tank_tis_pv
						// to reach tank_t_ster. Because of the else-if, the completion signal can
						// only come on a later call, so the phase takes at least two calls.
						WriteLogMessage(String.Format("{0} Entred in phase 4.", System.DateTime.Now));
						m_doba_faze = (environment.CurrentUtcTime.ToLocalTime() - m_faze_start_time).TotalSeconds;
						Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);
						
						if ((Inputs["tank_tis_pv"].Variable.GetDoubleValue() >= Inputs["tank_t_ster"].Variable.GetDoubleValue())
							&& (m_sub_faze == 0))
						{


							m_sub_faze++;

							WriteLogMessage(String.Format("{0} Phase 4 ended.", System.DateTime.Now));
						}
						else if (
							(m_sub_faze == 1)
							&& (m_faze_ukoncena_signalized == false))
						{
							m_sub_faze++;
							Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
							m_faze_ukoncena_signalized = true;
						}


						break;



					// Phase 6 spends one call moving to sub-step 1 and then holds. Elapsed time is
					// refreshed only while tank_tis_pv is at or above tank_t_ster minus 0.5: with
					// tank_t_ster at 121, the band starts at 120.5.
					case 6:		//стерилізація

						switch (m_sub_faze)
						{
							case 0:
								m_sub_faze = 1;


								break;

							case 1:


								if (Inputs["tank_tis_pv"].Variable.GetDoubleValue() >= (Inputs["tank_t_ster"].Variable.GetDoubleValue() - 0.5))
								{
									Outputs["tank_alarm_nizka_teplota_sterilizace_tanku"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

									m_doba_faze = (environment.CurrentUtcTime.ToLocalTime() - m_faze_start_time).TotalSeconds;
									Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);
								}
								else
								{
									// The alarm record is stored only on the call where the alarm
									// output turns from false to true. A long dip therefore gives
									// one record, while tank_t_ster_pokles_max keeps taking the
									// latest reading on every call.
									if (Outputs["tank_alarm_nizka_teplota_sterilizace_tanku"].Variable.GetBoolValue() == false)
										StoreAlarmRecord("Nizká teplota sterilizace tanku.", Inputs["tank_tis_pv"].Variable.GetDoubleValue().ToString());

									Outputs["tank_alarm_nizka_teplota_sterilizace_tanku"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);

									Outputs["tank_t_ster_pokles_max"].Variable.SetDoubleValue(Inputs["tank_tis_pv"].Variable.GetDoubleValue(),ValueAttributes.NowAndGood);
								}


								// The phase ends once elapsed seconds exceed tank_ster_cas2
								// minutes; a value of 30 gives 1800 s. Below the band, m_doba_faze
								// keeps its last value. m_faze_start_time is not moved, though, so
								// the time spent below is included as soon as the reading
								// recovers.
								if ((m_doba_faze > (Inputs["tank_ster_cas2"].Variable.GetDoubleValue() * 60))
								   && (m_faze_ukoncena_signalized == false))
								{
									m_sub_faze++;
									Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
									m_faze_ukoncena_signalized = true;
								}

								break;
						}
						break;

					case 7:		//стерилізація практично

						// Phase 7 does not refresh or publish the timer. It only clears
						// tank_alarm_nizka_teplota_sterilizace_tanku and signals once the hold-off
						// flag allows.
						Outputs["tank_alarm_nizka_teplota_sterilizace_tanku"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

						if ((m_sub_faze == 0)
							&& (m_faze_ukoncena_signalized == false))
						{
							m_sub_faze++;
							Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
							m_faze_ukoncena_signalized = true;
						}

						break;


					case 8:		//сушка підготовки

						// Phases 8, 13, 15 and 26 share this pattern: publish elapsed time, then
						// signal completion on the first call where the hold-off flag is clear.
						m_doba_faze = (environment.CurrentUtcTime.ToLocalTime() - m_faze_start_time).TotalSeconds;
						Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);

						if ((m_sub_faze == 0)
							&& (m_faze_ukoncena_signalized == false))
						{
							m_sub_faze++;
							Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
							m_faze_ukoncena_signalized = true;
						}


						break;


					case 9:		//памповання стерильної води і очищення піропомпи





						m_doba_faze = (environment.CurrentUtcTime.ToLocalTime() - m_faze_start_time).TotalSeconds;
						Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);

						// Completion needs three conditions at once: tank_tis_pv at or above
						// tank_t_puda, sub-step 0, and a clear hold-off flag.
						if ((Inputs["tank_tis_pv"].Variable.GetDoubleValue() >= Inputs["tank_t_puda"].Variable.GetDoubleValue()) && (m_sub_faze == 0) && (m_faze_ukoncena_signalized == false))
						{
							m_sub_faze++;
							Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
							m_faze_ukoncena_signalized = true;
						}
						break;


					case 10:		//стерилізація
						// Same hold pattern as phase 6. The target is tank_t_puda minus 0.5, it
						// uses the *_pudy alarm and pokles outputs, and the duration is
						// tank_ster_cas3 minutes.
						switch (m_sub_faze)
						{
							case 0:
								m_sub_faze = 1;
								break;


							case 1:

								if (Inputs["tank_tis_pv"].Variable.GetDoubleValue() >= (Inputs["tank_t_puda"].Variable.GetDoubleValue() - 0.5))
								{
									Outputs["tank_alarm_nizka_teplota_sterilizace_pudy"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
									m_doba_faze = (environment.CurrentUtcTime.ToLocalTime() - m_faze_start_time).TotalSeconds;
									Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);

								}
								else
								{
									if (Outputs["tank_alarm_nizka_teplota_sterilizace_pudy"].Variable.GetBoolValue() == false)
										StoreAlarmRecord("Nizká teplota sterilizace půdy.", Inputs["tank_tis_pv"].Variable.GetDoubleValue().ToString());

									Outputs["tank_alarm_nizka_teplota_sterilizace_pudy"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);

									Outputs["tank_t_ster_pudy_pokles_max"].Variable.SetDoubleValue(Inputs["tank_tis_pv"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);

								}


								if ((m_doba_faze > (Inputs["tank_ster_cas3"].Variable.GetDoubleValue() * 60))
								   && (m_faze_ukoncena_signalized == false))
								{
									m_sub_faze++;
									Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
									m_faze_ukoncena_signalized = true;

								}
		
								break;
						}
						break;

					case 11:		//стерилізація практично







						// Phase 11 keeps the timer from the previous phase, so it republishes the
						// unchanged m_doba_faze. It also clears the *_pudy alarm before
						// signalling.
						Outputs["tank_alarm_nizka_teplota_sterilizace_pudy"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
						Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);

						if ((m_sub_faze == 0) && (m_faze_ukoncena_signalized == false))
						{
							m_sub_faze++;
							Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
							m_faze_ukoncena_signalized = true;
						}
						break;


					case 12:			//підготовка та перевірка КВП

						{
							// In sub-step 0 of phase 12, tank_tic_sv is 28, tank_fic_mvm 25 and
							// tank_pic_mvm 0, and tank_otevrit_chl_vodu is raised on each call.
							// This repeats until tank_povoleni_otevreni_vody becomes 1 or 2.
							// Either value lowers that output and advances; 2 also sets
							// tank_tic_mvm to 100. Any other value keeps waiting.
							m_doba_faze = (environment.CurrentUtcTime.ToLocalTime() - m_faze_start_time).TotalSeconds;
							Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);

							switch (m_sub_faze)
							{

								case 0:

									Outputs["tank_tic_sv"].Variable.SetDoubleValue(28, ValueAttributes.NowAndGood);
									Outputs["tank_fic_mvm"].Variable.SetDoubleValue(25, ValueAttributes.NowAndGood);
									Outputs["tank_pic_mvm"].Variable.SetDoubleValue(0, ValueAttributes.NowAndGood);
									Outputs["tank_otevrit_chl_vodu"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);

									switch (Inputs["tank_povoleni_otevreni_vody"].Variable.GetInt64Value())
									{
										case 0:
											break;

										case 1:
											m_sub_faze ++;
											Outputs["tank_otevrit_chl_vodu"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
											break;

										case 2:
											m_sub_faze ++;
											Outputs["tank_otevrit_chl_vodu"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
											Outputs["tank_tic_mvm"].Variable.SetDoubleValue(100, ValueAttributes.NowAndGood);
											break;
									}
									break;

								case 1:
									// tank_ot_unipres is raised whenever the reading is at or
									// below 80. It is lowered only when the phase completes, once
									// tank_tis_pv has fallen to tank_prep_t_1 and the hold-off
									// flag is clear.
									if (Inputs["tank_tis_pv"].Variable.GetDoubleValue() <= 80)
										Outputs["tank_ot_unipres"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);

									if (Inputs["tank_tis_pv"].Variable.GetDoubleValue() <= Inputs["tank_prep_t_1"].Variable.GetDoubleValue()
										&& (m_faze_ukoncena_signalized == false))
									{
										m_sub_faze++;
										Outputs["tank_ot_unipres"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

										Outputs["tank_faze_ukoncena"].Variable.
											SetBoolValue(true, ValueAttributes.NowAndGood);
										m_faze_ukoncena_signalized = true;
									}
									break;


							}
						}
						break;


					case 13:

						m_doba_faze = (environment.CurrentUtcTime.ToLocalTime() - m_faze_start_time).TotalSeconds;
						Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);



						if ((m_sub_faze == 0) && (m_faze_ukoncena_signalized == false))
						{
							m_sub_faze++;
							Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
							m_faze_ukoncena_signalized = true;
						}
						break;
						

					case 14:

						{
							m_doba_faze = (environment.CurrentUtcTime.ToLocalTime() - m_faze_start_time).TotalSeconds;
							Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);

							// Until sub-step 3 is reached, the sub-step is overwritten on each
							// call with typ_regulatoru. That picks a setpoint set: 0 gives fic_sv
							// 35, 1 gives 8 and 2 gives 300. All three use tank_prep_t_3 for
							// tic_sv and 50 for pic_sv, then jump to 3. Values of 3 and above skip
							// the setpoint cases.
							if (m_sub_faze < 3)
								m_sub_faze = ((int)Parameters["typ_regulatoru"].Variable.GetInt64Value());



							switch (m_sub_faze)
							{
								case 0:

									Outputs["tank_fic_sv"].Variable.SetDoubleValue(35, ValueAttributes.NowAndGood);
									Outputs["tank_tic_sv"].Variable.SetDoubleValue(Inputs["tank_prep_t_3"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
									Outputs["tank_pic_sv"].Variable.SetDoubleValue(50, ValueAttributes.NowAndGood);
									Outputs["tank_fic_mvm"].Variable.SetDoubleValue(20, ValueAttributes.NowAndGood);
									Outputs["tank_pic_mvm"].Variable.SetDoubleValue(0, ValueAttributes.NowAndGood);
									Outputs["tank_zap_reg_pretlaku"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
									m_sub_faze = 3;
									break;

								case 1:

									Outputs["tank_fic_sv"].Variable.SetDoubleValue(8, ValueAttributes.NowAndGood);
									Outputs["tank_tic_sv"].Variable.SetDoubleValue(Inputs["tank_prep_t_3"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
									Outputs["tank_pic_sv"].Variable.SetDoubleValue(50, ValueAttributes.NowAndGood);
									Outputs["tank_fic_mvm"].Variable.SetDoubleValue(20, ValueAttributes.NowAndGood);
									Outputs["tank_pic_mvm"].Variable.SetDoubleValue(0, ValueAttributes.NowAndGood);
									Outputs["tank_zap_reg_pretlaku"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
									m_sub_faze = 3;
									break;

								case 2:

									Outputs["tank_fic_sv"].Variable.SetDoubleValue(300, ValueAttributes.NowAndGood);
									Outputs["tank_tic_sv"].Variable.SetDoubleValue(Inputs["tank_prep_t_3"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
									Outputs["tank_pic_sv"].Variable.SetDoubleValue(50, ValueAttributes.NowAndGood);
									Outputs["tank_fic_mvm"].Variable.SetDoubleValue(20, ValueAttributes.NowAndGood);
									Outputs["tank_pic_mvm"].Variable.SetDoubleValue(0, ValueAttributes.NowAndGood);
									Outputs["tank_zap_reg_pretlaku"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
									m_sub_faze = 3;
									break;

								case 3:

									// Sub-step 3 waits for tank_povoleni_zap_reg_pretlaku. A value
									// of 1 or 2 lowers tank_zap_reg_pretlaku and writes 0 back
									// into both permission inputs, so later reads see 0 until they
									// are set again, and then advances. A value of 2 also sets the
									// fic and pic *_man flags false.
									switch (Inputs["tank_povoleni_zap_reg_pretlaku"].Variable.GetInt64Value())
									{
										case 0:
											break;

										case 1:
											Outputs["tank_zap_reg_pretlaku"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
											Inputs["tank_povoleni_otevreni_vody"].Variable.SetInt64Value(0, ValueAttributes.NowAndGood);
											Inputs["tank_povoleni_zap_reg_pretlaku"].Variable.SetInt64Value(0, ValueAttributes.NowAndGood);
											Outputs["tank_zap_reg_pretlaku"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
											m_sub_faze++;

											break;

										case 2:

											m_sub_faze++;
											Inputs["tank_povoleni_otevreni_vody"].Variable.SetInt64Value(0, ValueAttributes.NowAndGood);
											Inputs["tank_povoleni_zap_reg_pretlaku"].Variable.SetInt64Value(0, ValueAttributes.NowAndGood);
											Outputs["tank_fic_man"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
											Outputs["tank_pic_man"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
											Outputs["tank_zap_reg_pretlaku"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
											break;
									}

									break;

								case 4:

									// Sub-step 4 signals completion once tank_tis_pv has fallen to
									// tank_prep_t_2.
									if (Inputs["tank_tis_pv"].Variable.GetDoubleValue() <= Inputs["tank_prep_t_2"].Variable.GetDoubleValue()
										&& (m_faze_ukoncena_signalized == false))
									{
										m_sub_faze++;
										Outputs["tank_faze_ukoncena"].Variable.
											SetBoolValue(true, ValueAttributes.NowAndGood);
										m_faze_ukoncena_signalized = true;
									}
									break;
							}
						}
						break;


					case 15:

						m_doba_faze = (environment.CurrentUtcTime.ToLocalTime() - m_faze_start_time).TotalSeconds;
						Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);

						if ((m_sub_faze == 0) && (m_faze_ukoncena_signalized == false))
						{
							m_sub_faze++;
							Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
							m_faze_ukoncena_signalized = true;
						}
						break;


					case 16:

						m_doba_faze = (environment.CurrentUtcTime.ToLocalTime() - m_faze_start_time).TotalSeconds;
						Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);
						// tank_chl_uzavreno is set true at the start of every call. It is set
						// false only in calls where sub-step 0 sees tank_tis_pv at or below
						// tank_prep_t_3. After the sub-step advances, it stays true on the
						// following calls.
						Outputs["tank_chl_uzavreno"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);

						if (m_sub_faze == 0)
						{
							if (Inputs["tank_tis_pv"].Variable.GetDoubleValue() <= Inputs["tank_prep_t_3"].Variable.GetDoubleValue())
							{
								Outputs["tank_chl_uzavreno"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

								if ((m_faze_ukoncena_signalized == false))
								{
									m_sub_faze++;
									Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
									m_faze_ukoncena_signalized = true;
								}
							}
						}
						break;


					case 17:		//регулювання підтримка температури терилізації

						m_doba_faze = (environment.CurrentUtcTime.ToLocalTime() - m_faze_start_time).TotalSeconds;
						Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);

						// Sub-step 0 holds tank_tic_man true with tank_tic_mvm 0 until
						// tank_tic_mv_in drops below 10. The two ifs are separate, so sub-step 1
						// can run in the same call, setting tank_tic_man false and signalling
						// completion.
						if (m_sub_faze == 0)
						{
							Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);

							Outputs["tank_tic_man"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
							Outputs["tank_tic_mvm"].Variable.SetDoubleValue(0, ValueAttributes.NowAndGood);

							if (Inputs["tank_tic_mv_in"].Variable.GetDoubleValue() < 10)
								m_sub_faze++;
						}
						if (m_sub_faze == 1)
						{
							Outputs["tank_tic_man"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

							if (m_faze_ukoncena_signalized == false)
							{
								Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
								m_faze_ukoncena_signalized = true;
								m_sub_faze++;
							}
						}

						// The setpoint trim runs on every call in this phase, whatever the
						// sub-step, unless tank_zakaz_TSV is set. tic_sv drops by 0.025 when the
						// reading is more than 0.25 below it and tic_sv is above 28.2. It rises by
						// 0.05 when the reading is above tic_sv minus 0.15 and tic_sv is below
						// 28.4. Example: tic_sv 28.4 with tank_tic_pv 28.1 gives 28.375.
						if ((Parameters["typ_regulatoru"].Variable.GetInt64Value() == 0) || (Parameters["typ_regulatoru"].Variable.GetInt64Value() == 2))
						{
							if (Inputs["tank_zakaz_TSV"].Variable.GetBoolValue() == false)
							{
								double		tic = Inputs["tank_tic_pv"].Variable.GetDoubleValue();
								double		tic_sv = Outputs["tank_tic_sv"].Variable.GetDoubleValue();

								if ((tic_sv > 28.2) && (tic < (tic_sv - 0.25)))
								{
									Outputs["tank_tic_sv"].Variable.SetDoubleValue(Outputs["tank_tic_sv"].Variable.GetDoubleValue() - 0.025
										, ValueAttributes.NowAndGood);
								}
								if ((tic_sv < 28.4) && (tic > (tic_sv - 0.15)))
								{
									Outputs["tank_tic_sv"].Variable.SetDoubleValue(Outputs["tank_tic_sv"].Variable.GetDoubleValue() + 0.05
										, ValueAttributes.NowAndGood);
								}

							}
						}
						// typ_regulatoru 1 uses a narrower raise threshold of 0.1. With tic_sv at
						// 28.0, a reading of 27.88 raises it to 28.05 under types 0 and 2, because
						// it is above 27.85, but not under type 1, which needs more than 27.9.
						if ((Parameters["typ_regulatoru"].Variable.GetInt64Value() == 1) && (Inputs["tank_zakaz_TSV"].Variable.GetBoolValue() == false))
						{

							double		tic = Inputs["tank_tic_pv"].Variable.GetDoubleValue();
							double		tic_sv = Outputs["tank_tic_sv"].Variable.GetDoubleValue();

							if ((tic_sv > 28.2) && (tic < (tic_sv - 0.25)))
							{
								Outputs["tank_tic_sv"].Variable.SetDoubleValue(Outputs["tank_tic_sv"].Variable.GetDoubleValue() - 0.025
									, ValueAttributes.NowAndGood);
							}
							if ((tic_sv < 28.4) && (tic > (tic_sv - 0.1)))
							{
								Outputs["tank_tic_sv"].Variable.SetDoubleValue(Outputs["tank_tic_sv"].Variable.GetDoubleValue() + 0.05
									, ValueAttributes.NowAndGood);
							}

						}

						break;


					case 18:	//відкриття внутрішнього контура(клапанів на виході)

						m_sub_faze = 0;
						Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
						m_faze_ukoncena_signalized = true;

						break;
					case 19:	//відкриття внутрішнього контура практично

						m_sub_faze = 0;
						Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
						m_faze_ukoncena_signalized = true;
						break;


					case 20:	//связне культивування


						{	// объявялем переменные здесь - в фозовом коде ошибка!

							// Phase 20 refreshes elapsed time on every call and runs three
							// sub-steps: setpoints plus a PID write request, wait for
							// confirmation, then completion signal. Afterwards, except while
							// waiting, it checks the alarm bands and adjusts the air setpoint.
							m_doba_faze = (environment.CurrentUtcTime.ToLocalTime() - m_faze_start_time).TotalSeconds;
							Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);

							switch (m_sub_faze)
							{
								case 0:
									Outputs["tank_tic_sv"].Variable.SetDoubleValue(28, ValueAttributes.NowAndGood);
									Outputs["tank_pic_sv"].Variable.SetDoubleValue(50, ValueAttributes.NowAndGood);
									

									// fic_sv depends on typ_regulatoru: 78 for 0 and 18 for 1. For
									// 2 it ramps from 300 after 10800 s; at 28800 s that gives 300
									// + 0.0125 × 18000 = 525, and at 46800 s it reaches 750. This
									// block repeats on each call while sub-step 0 waits for the
									// write lock.
									if (Parameters["typ_regulatoru"].Variable.GetInt64Value() == 0) 
										Outputs["tank_fic_sv"].Variable.SetDoubleValue(78, ValueAttributes.NowAndGood);

									if (Parameters["typ_regulatoru"].Variable.GetInt64Value() == 1) 
										Outputs["tank_fic_sv"].Variable.SetDoubleValue(18, ValueAttributes.NowAndGood);

									if (Parameters["typ_regulatoru"].Variable.GetInt64Value() == 2)
									{
										double	fic_sv = 300;

										if (m_doba_faze > 10800 && m_doba_faze < 46800)
											fic_sv = 300 + 0.0125 * (m_doba_faze - 10800);

										if (m_doba_faze > 46800)
											fic_sv = 750;
										
										Outputs["tank_fic_sv"].Variable.SetDoubleValue(fic_sv, ValueAttributes.NowAndGood);
									}

									if (!writing_in_process)
									{
										// Requests a PID write with register type 1 and parameter
										// set 1, logging each attempt. The sub-step advances only
										// when the lock was free.
										WriteLogMessage(String.Format("{0} Kultivation write try to write PID TIC 1)", System.DateTime.Now));
										writing_in_process = true;
										
										Outputs["tank_reg_type"].Variable.SetInt64Value(1, ValueAttributes.NowAndGood);
										Outputs["tank_active_pid_set"].Variable.SetInt64Value(1, ValueAttributes.NowAndGood);
										Outputs["tank_write_pid_to_reg"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
										m_sub_faze++;
									}


									// m_vzd_delay starts the 300 s spacing for the air ramp below.
									// It is reset on every call spent in sub-step 0.
									m_vzd_delay = DateTime.Now;

									break;

								case 1:
									
									if (Inputs["tank_pid_wrote"].Variable.GetBoolValue())
									{
										WriteLogMessage(String.Format("{0} Kultivation writen PID TIC 1)", System.DateTime.Now));
										writing_in_process = false;

										Outputs["tank_write_pid_to_reg"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

										m_sub_faze++;
									}
									// Returning here while waiting for tank_pid_wrote also skips
									// the alarm bands and the air ramp below for that call.
									return;

								case 2:

									if (m_faze_ukoncena_signalized == false)
									{
										Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
										m_faze_ukoncena_signalized = true;
										m_sub_faze++;
									}

									break;
							}

							// Each band stores a record only on the call where its output first
							// turns true, and that call clears the partner output, so a reading
							// that jumps from low to high records both. Temperature outside 27 to
							// 29 and pressure outside 40 to 60 raise alarms; the limits themselves
							// count as in band.
							if (Inputs["tank_tic_pv"].Variable.GetDoubleValue() < 27)
							{
								if (Outputs["tank_nizka_t_kultivace"].Variable.GetBoolValue() == false)
									StoreAlarmRecord("Nizká teplota kultivace.", Inputs["tank_tic_pv"].Variable.GetDoubleValue().ToString());
								Outputs["tank_nizka_t_kultivace"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
								Outputs["tank_vysoka_t_kultivace"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
							}
							else if (Inputs["tank_tic_pv"].Variable.GetDoubleValue() > 29)
							{
								if (Outputs["tank_vysoka_t_kultivace"].Variable.GetBoolValue() == false)
									StoreAlarmRecord("Vysoká teplota kultivace.", Inputs["tank_tic_pv"].Variable.GetDoubleValue().ToString());
								Outputs["tank_nizka_t_kultivace"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
								Outputs["tank_vysoka_t_kultivace"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
							}
							else
							{
								Outputs["tank_vysoka_t_kultivace"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
								Outputs["tank_nizka_t_kultivace"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
							}



							if (Inputs["tank_pic_pv"].Variable.GetDoubleValue() < 40)
							{
								if (Outputs["tank_nizky_pretlak"].Variable.GetBoolValue() == false)
									StoreAlarmRecord("Nizký přetlak v tanku.", Inputs["tank_pic_pv"].Variable.GetDoubleValue().ToString());
								Outputs["tank_nizky_pretlak"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
								Outputs["tank_vysoky_pretlak"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
							}
							else if (Inputs["tank_pic_pv"].Variable.GetDoubleValue() > 60)
							{
								if (Outputs["tank_vysoky_pretlak"].Variable.GetBoolValue() == false)
									StoreAlarmRecord("Vysoký přetlak v tanku.", Inputs["tank_pic_pv"].Variable.GetDoubleValue().ToString());
								Outputs["tank_nizky_pretlak"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
								Outputs["tank_vysoky_pretlak"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
							}
							else
							{
								Outputs["tank_vysoky_pretlak"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
								Outputs["tank_nizky_pretlak"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
							}




							// The O2 and pH checks run only while their alarm_*_on parameter is
							// true. When a parameter is off, its output keeps the last value
							// written. Both checks use a lower limit of 14.
							if (Parameters["alarm_o2_on"].Variable.GetBoolValue())
							{
								if (Inputs["tank_o2_pv"].Variable.GetDoubleValue() < 14)
								{
									if (Outputs["tank_nizke_o2"].Variable.GetBoolValue() == false)
										StoreAlarmRecord("Nizký obsah rozpuštěného O2 v tanku.", Inputs["tank_o2_pv"].Variable.GetDoubleValue().ToString());
									Outputs["tank_nizke_o2"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
								}
								else
								{
									Outputs["tank_nizke_o2"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
								}
							}

							if (Parameters["alarm_ph_on"].Variable.GetBoolValue())
							{
								if (Inputs["tank_ph_pv"].Variable.GetDoubleValue() < 14)
								{
									if (Outputs["tank_nizke_ph"].Variable.GetBoolValue() == false)
										StoreAlarmRecord("Nizké pH v tanku.", Inputs["tank_ph_pv"].Variable.GetDoubleValue().ToString());
									Outputs["tank_nizke_ph"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
								}
								else
								{
									Outputs["tank_nizke_ph"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
								}
							}


							// Flow bands for typ_regulatoru 2 apply only while tank_zakaz_FSV and
							// tank_fic_man are both false. If either is true, the else-if chain
							// reaches the type 0 and type 1 checks, which do not match, so no flow
							// band is evaluated. Between 46800 s and 327600 s the lower limit
							// rises from 205 to 700; the upper limit stays 800.
							if ((Parameters["typ_regulatoru"].Variable.GetInt64Value() == 2) &&
								(Inputs["tank_zakaz_FSV"].Variable.GetBoolValue() == false)
								&& (Outputs["tank_fic_man"].Variable.GetBoolValue() == false))
							{
								if (m_doba_faze < 46800 || m_doba_faze > 327600)
								{
									if (Inputs["tank_fic_pv"].Variable.GetDoubleValue() < 205)
									{
										if (Outputs["tank_nizke_vzdusneni"].Variable.GetBoolValue() == false)
											StoreAlarmRecord("Nizký průtok vzduchu v tanku.", Inputs["tank_fic_pv"].Variable.GetDoubleValue().ToString());
										Outputs["tank_nizke_vzdusneni"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
										Outputs["tank_vysoke_vzdusneni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

									}
									else if (Inputs["tank_fic_pv"].Variable.GetDoubleValue() > 750 + 50)
									{
										if (Outputs["tank_vysoke_vzdusneni"].Variable.GetBoolValue() == false)
											StoreAlarmRecord("Vysoký průtok vzduchu v tanku.", Inputs["tank_fic_pv"].Variable.GetDoubleValue().ToString());
										Outputs["tank_nizke_vzdusneni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
										Outputs["tank_vysoke_vzdusneni"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
									}
									else
									{
										Outputs["tank_vysoke_vzdusneni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
										Outputs["tank_nizke_vzdusneni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
									}
								}
								//provetrivani
								else if (m_doba_faze >= 46800 && m_doba_faze <= 327600)
								{
									if (Inputs["tank_fic_pv"].Variable.GetDoubleValue() < 700)
									{
										if (Outputs["tank_nizke_vzdusneni"].Variable.GetBoolValue() == false)
											StoreAlarmRecord("Nizký průtok vzduchu v tanku.", Inputs["tank_fic_pv"].Variable.GetDoubleValue().ToString());
										Outputs["tank_nizke_vzdusneni"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
										Outputs["tank_vysoke_vzdusneni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
									}
									else if (Inputs["tank_fic_pv"].Variable.GetDoubleValue() > (750 + 50))
									{
										if (Outputs["tank_vysoke_vzdusneni"].Variable.GetBoolValue() == false)
											StoreAlarmRecord("Vysoký průtok vzduchu v tanku.", Inputs["tank_fic_pv"].Variable.GetDoubleValue().ToString());
										Outputs["tank_nizke_vzdusneni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
										Outputs["tank_vysoke_vzdusneni"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
									}
									else
									{
										Outputs["tank_vysoke_vzdusneni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
										Outputs["tank_nizke_vzdusneni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
									}

								}

								//повышение объема стерильного воздуха
								if (m_doba_faze > 10800 && m_doba_faze < 46200)
								{
									// Between 10800 s and 46200 s, at most once per 300 s of
									// wall-clock time, the setpoint moves by the remaining gap to
									// 750 divided by the 300 s steps left before 46800 s. For
									// example, fic_sv 300 at 10800 s gives (750 − 300) × 300 /
									// 36000 = 3.75, so 303.75.
									TimeSpan	ts = DateTime.Now - m_vzd_delay;

									if (ts.TotalSeconds >= 300)
									{
										m_vzd_delay = DateTime.Now;

										double	fic_sv = Outputs["tank_fic_sv"].Variable.GetDoubleValue();
										double	ratio = (750 - fic_sv) * 300 / (46800 - m_doba_faze);
										Outputs["tank_fic_sv"].Variable.SetDoubleValue(fic_sv + ratio, ValueAttributes.NowAndGood);
									}

								}
								//включить выдувание
								if (m_doba_faze >= 46800)
								{
									// From 46800 s on, tank_tank_zvys_vzduch is held true and
									// m_vzd_delay is reset on every call.
									m_vzd_delay = DateTime.Now;
									Outputs["tank_tank_zvys_vzduch"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
								}
							}
							else if (Parameters["typ_regulatoru"].Variable.GetInt64Value() == 0)
							{
								// typ_regulatoru 0 uses a fixed flow band of 73 to 83 around its
								// setpoint of 78.
								if (Inputs["tank_fic_pv"].Variable.GetDoubleValue() < 73)
								{
									if (Outputs["tank_nizke_vzdusneni"].Variable.GetBoolValue() == false)
										StoreAlarmRecord("Nizký průtok vzduchu v tanku.", Inputs["tank_fic_pv"].Variable.GetDoubleValue().ToString());
									Outputs["tank_nizke_vzdusneni"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
									Outputs["tank_vysoke_vzdusneni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

								}
								else if (Inputs["tank_fic_pv"].Variable.GetDoubleValue() > 83)
								{
									if (Outputs["tank_vysoke_vzdusneni"].Variable.GetBoolValue() == false)
										StoreAlarmRecord("Vysoký průtok vzduchu v tanku.", Inputs["tank_fic_pv"].Variable.GetDoubleValue().ToString());
									Outputs["tank_nizke_vzdusneni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
									Outputs["tank_vysoke_vzdusneni"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
								}
								else
								{
									Outputs["tank_vysoke_vzdusneni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
									Outputs["tank_nizke_vzdusneni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
								}
							}

							else if (Parameters["typ_regulatoru"].Variable.GetInt64Value() == 1)
							{
								// typ_regulatoru 1 uses a fixed flow band of 17 to 19 around its
								// setpoint of 18.
								if (Inputs["tank_fic_pv"].Variable.GetDoubleValue() < 17)
								{
									if (Outputs["tank_nizke_vzdusneni"].Variable.GetBoolValue() == false)
										StoreAlarmRecord("Nizký průtok vzduchu v tanku.", Inputs["tank_fic_pv"].Variable.GetDoubleValue().ToString());
									Outputs["tank_nizke_vzdusneni"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
									Outputs["tank_vysoke_vzdusneni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

								}
								else if (Inputs["tank_fic_pv"].Variable.GetDoubleValue() > 19)
								{
									if (Outputs["tank_vysoke_vzdusneni"].Variable.GetBoolValue() == false)
										StoreAlarmRecord("Vysoký průtok vzduchu v tanku.", Inputs["tank_fic_pv"].Variable.GetDoubleValue().ToString());
									Outputs["tank_nizke_vzdusneni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
									Outputs["tank_vysoke_vzdusneni"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
								}
								else
								{
									Outputs["tank_vysoke_vzdusneni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
									Outputs["tank_nizke_vzdusneni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
								}
							}

						}
						break;


					case 21:	//дообробка обладнання





						// Phase 21 clears, on every call, each alarm output that phase 20 can set,
						// and lowers tank_tank_zvys_vzduch.
						Outputs["tank_vysoka_t_kultivace"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
						Outputs["tank_nizka_t_kultivace"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
						Outputs["tank_vysoky_pretlak"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
						Outputs["tank_nizky_pretlak"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
						Outputs["tank_nizke_o2"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
						Outputs["tank_nizke_ph"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
						Outputs["tank_vysoke_vzdusneni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
						Outputs["tank_nizke_vzdusneni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

						Outputs["tank_tank_zvys_vzduch"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

						m_doba_faze = (environment.CurrentUtcTime.ToLocalTime() - m_faze_start_time).TotalSeconds;
						Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);

						// For typ_regulatoru 2, the first call sets tank_tic_man true, tic_sv 15
						// and tic_mvm 100. The sub-step then advances, and completion is signalled
						// on a later call once the hold-off flag allows.
						if (Parameters["typ_regulatoru"].Variable.GetInt64Value() == 2)
						{
							if (m_sub_faze == 0)
							{
								Outputs["tank_tic_man"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
								Outputs["tank_tic_sv"].Variable.SetDoubleValue(15, ValueAttributes.NowAndGood);
								Outputs["tank_tic_mvm"].Variable.SetDoubleValue(100, ValueAttributes.NowAndGood);
							}
						}
						if (m_sub_faze == 0)
						{
							m_sub_faze++;
						}
						else if (m_sub_faze == 1)
						{
							if (Parameters["typ_regulatoru"].Variable.GetInt64Value() == 2)
							{
								if (m_sub_faze == 0)
								{
									Outputs["tank_tic_man"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
								}
							}
							if (m_faze_ukoncena_signalized == false)
							{
								Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
								m_faze_ukoncena_signalized = true;
								m_sub_faze++;
							}
						}

						break;




					case 22: // промивка

						// Phase 22 keeps the previous timer, so it republishes m_doba_faze
						// unchanged. Sub-steps 0 and 1 can run in the same call. tank_chl_uzavreno
						// is lowered once tank_tis_pv reaches tank_t_likvidace, whether or not the
						// hold-off flag lets completion through.
						Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);
						if (m_sub_faze == 0)
						{
							Outputs["tank_tic_man"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
							Outputs["tank_tic_mvm"].Variable.SetDoubleValue(0, ValueAttributes.NowAndGood);
							Outputs["tank_chl_uzavreno"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
							m_sub_faze++;
						}

						if (m_sub_faze == 1)
						{
							if (Inputs["tank_tis_pv"].Variable.GetDoubleValue() >= Inputs["tank_t_likvidace"].Variable.GetDoubleValue())
							{
								if (m_faze_ukoncena_signalized == false)
								{
									m_sub_faze++;
									Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
									m_faze_ukoncena_signalized = true;
								}
								Outputs["tank_chl_uzavreno"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
							}
						}
						break;



					case 23:

						// Same hold pattern as phase 6. The target is tank_t_likvidace minus 0.5,
						// it uses tank_nizka_t_likvidace and tank_t_likvidace_pokles_max, and the
						// duration is tank_ster_cas4 minutes.
						switch (m_sub_faze)
						{
							case 0:
								m_sub_faze = 1;


								break;

							case 1:


								if (Inputs["tank_tis_pv"].Variable.GetDoubleValue() >= (Inputs["tank_t_likvidace"].Variable.GetDoubleValue() - 0.5))
								{
									Outputs["tank_nizka_t_likvidace"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
									m_doba_faze = (environment.CurrentUtcTime.ToLocalTime() - m_faze_start_time).TotalSeconds;
									Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);
								}
								else
								{
									if (Outputs["tank_nizka_t_likvidace"].Variable.GetBoolValue() == false)
										StoreAlarmRecord("Nízká teplota likvidace šarže.", Inputs["tank_tis_pv"].Variable.GetDoubleValue().ToString());
									Outputs["tank_nizka_t_likvidace"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);

									Outputs["tank_t_likvidace_pokles_max"].Variable.SetDoubleValue(Inputs["tank_tis_pv"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
								}

								if ((m_doba_faze > (Inputs["tank_ster_cas4"].Variable.GetDoubleValue() * 60))
								   && (m_faze_ukoncena_signalized == false))
								{
									m_sub_faze++;
									Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
									m_faze_ukoncena_signalized = true;
								}
								break;
						}
						break;




					case 24:

						// Phase 24 keeps the previous timer, clears tank_nizka_t_likvidace and
						// signals once the hold-off flag allows.
						Outputs["tank_nizka_t_likvidace"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

						if ((m_sub_faze == 0) && (m_faze_ukoncena_signalized == false))
						{
							m_sub_faze++;
							Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
							m_faze_ukoncena_signalized = true;
						}

						break;



					case 25:	//охлаждение контура

						m_doba_faze = (environment.CurrentUtcTime.ToLocalTime() - m_faze_start_time).TotalSeconds;
						Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);

						// Sub-step 0 sets all three *_man flags, zeroes the three setpoints and
						// sets the manual values to 0, 25 and 20. With the hold-off flag clear,
						// the check below moves on to 2 and signals in that same call.
						if (m_sub_faze == 0)
						{
							Outputs["tank_tic_man"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
							Outputs["tank_fic_man"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
							Outputs["tank_pic_man"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);

							Outputs["tank_tic_sv"].Variable.SetDoubleValue(0, ValueAttributes.NowAndGood);
							Outputs["tank_fic_sv"].Variable.SetDoubleValue(0, ValueAttributes.NowAndGood);
							Outputs["tank_pic_sv"].Variable.SetDoubleValue(0, ValueAttributes.NowAndGood);

							Outputs["tank_tic_mvm"].Variable.SetDoubleValue(0, ValueAttributes.NowAndGood);
							Outputs["tank_fic_mvm"].Variable.SetDoubleValue(25, ValueAttributes.NowAndGood);
							Outputs["tank_pic_mvm"].Variable.SetDoubleValue(20, ValueAttributes.NowAndGood);

							m_sub_faze++;
						}

						m_doba_faze = (environment.CurrentUtcTime.ToLocalTime() - m_faze_start_time).TotalSeconds;
						Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);

						if ((m_sub_faze == 1) && (m_faze_ukoncena_signalized == false))
						{
							m_sub_faze++;
							Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
							m_faze_ukoncena_signalized = true;
						}
						break;



					case 26: //ЭХ схлакдение

						m_doba_faze = (environment.CurrentUtcTime.ToLocalTime() - m_faze_start_time).TotalSeconds;
						Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);

						if ((m_sub_faze == 0) && (m_faze_ukoncena_signalized == false))
						{
							m_sub_faze++;
							Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
							m_faze_ukoncena_signalized = true;
						}
						break;



					case 27:

						m_doba_faze = (environment.CurrentUtcTime.ToLocalTime() - m_faze_start_time).TotalSeconds;
						Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);

						// Completes once tank_tis_pv reaches tank_t_vyvareni, on sub-step 0 with
						// the hold-off flag clear.
						if ((Inputs["tank_tis_pv"].Variable.GetDoubleValue() >= Inputs["tank_t_vyvareni"].Variable.GetDoubleValue())
							&& (m_sub_faze == 0) && (m_faze_ukoncena_signalized == false))
						{
							m_sub_faze++;
							Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
							m_faze_ukoncena_signalized = true;
						}
						break;



					case 28:		//стерилізація

						// Same hold pattern as phase 6. The target is tank_t_vyvareni minus 0.5,
						// it uses the *_vyvareni alarm and pokles outputs, and the duration is
						// tank_ster_cas1 minutes.
						switch (m_sub_faze)
						{
							case 0:
								m_sub_faze = 1;
								break;


							case 1:

								if (Inputs["tank_tis_pv"].Variable.GetDoubleValue() >= (Inputs["tank_t_vyvareni"].Variable.GetDoubleValue() - 0.5))
								{
									Outputs["tank_nizka_t_vyvareni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
									m_doba_faze = (environment.CurrentUtcTime.ToLocalTime() - m_faze_start_time).TotalSeconds;
									Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);

								}
								else
								{
									if (Outputs["tank_nizka_t_vyvareni"].Variable.GetBoolValue() == false)
										StoreAlarmRecord("Nízká teplota vyváření.", Inputs["tank_tis_pv"].Variable.GetDoubleValue().ToString());

									Outputs["tank_nizka_t_vyvareni"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);

									Outputs["tank_t_vyvareni_pokles_max"].Variable.SetDoubleValue(Inputs["tank_tis_pv"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
								}


								if ((m_doba_faze > (Inputs["tank_ster_cas1"].Variable.GetDoubleValue() * 60))
								   && (m_faze_ukoncena_signalized == false))
								{
									m_sub_faze++;
									Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
									m_faze_ukoncena_signalized = true;

								}

								break;

						}
						break;



					case 29: //выключить все основные модули практично   



						// Phase 29 keeps the previous timer, republishes m_doba_faze and clears
						// tank_nizka_t_vyvareni before signalling.
						Outputs["tank_nizka_t_vyvareni"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
						Outputs["tank_doba_faze"].Variable.SetDoubleValue(m_doba_faze, ValueAttributes.NowAndGood);


						if ((m_sub_faze == 0) && (m_faze_ukoncena_signalized == false))
						{
							m_sub_faze++;
							Outputs["tank_faze_ukoncena"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
							m_faze_ukoncena_signalized = true;
						}
						break;



				}

				// Runs on every call that gets past the phase switch. For typ_regulatoru 2, the
				// three helpers are called in order and the first one returning true ends the
				// call. Any other type calls only HlidejTlak.
				if (Parameters["typ_regulatoru"].Variable.GetInt64Value() == 2)
				{
					if (HlidejHladinu())
						return;
					if (KonstFIC())
						return;
					if (KonstPIC())
						return;


				}
				else
				{
					if (HlidejTlak())
						return;


				}

			}
			catch (Exception e)
			{
                // The message goes only into a local variable and nothing is rethrown. The next
                // call starts from whatever state the throw left behind.
                String error = e.Message;
            }
			

		}

	}
}
