/*
 * Keeps the energy used during each fixed-length period (Tperiod) at or below Emax by switching up
 * to eight equipment groups off and back on. Each pass of Evaluate compares the metered energy Ein
 * with an allowed line that grows linearly with the period time tin. When Ein is above that line,
 * it switches off eligible groups in group order until their pro-rated savings cover the excess.
 * When Ein falls back below the line, it switches them on again, last off first on, while the
 * spare energy allows. Initialize must run before Evaluate, because it binds each enabled bygrp
 * output to a Group that tracks minimum on/off times and a maximum off time.
 */
using System;
using System.Collections;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.AlvoTix.FBDHVAC
{
	/// Keeps the energy consumed during a period under the maximum by switching off groups of equipment
	public class T24_EmaxNode : RALROVO.EvaluationEngine.FBD.FunctionNode
	{
		/// <summary>
		/// The three collections are built once in CreateTerminals, and the Inputs, Outputs and
		/// Parameters properties return them as they are.
		/// </summary>
		private RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_inputs;
		private RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_outputs;
		private RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_parameters;

		/// number of finished periods
		private int time_period;
		/// number of groups in use
		private int n_groups;
		/// time from the start of the period
		private RALROVO.EvaluationEngine.FBD.FunctionNode.DoubleVariableMemory m_t_in;
		/// energy consumed since the start of the period
		private RALROVO.EvaluationEngine.FBD.FunctionNode.DoubleVariableMemory m_E_in;
		/// energy allowed up to the current time of the period
		private RALROVO.EvaluationEngine.FBD.FunctionNode.DoubleVariableMemory m_Esol;
		/// <summary>
		/// Simulation time when Ein last rose above Emax while bcrit was false. Once raised, bcrit
		/// stays true for at least 1.5 s from this moment.
		/// </summary>
		private double bcrit_tstart;
		private bool bcrit;
		/// <summary>
		/// Holds boxed indexes into m_group, not 1-based group numbers, in the order the groups
		/// were switched off. Remove(j) finds an entry by value.
		/// </summary>
		private System.Collections.ArrayList m_switched_off_devices;
		/// <summary>
		/// Snapshot of m_switched_off_devices taken on the first pass after energy drops back under
		/// the allowed line. The switch-on loop walks it from the end.
		/// </summary>
		private System.Collections.ArrayList m_switched_off_devices_copy;
		/// <summary>
		/// True while the latest pass found Ein above the allowed energy. It marks the pass on
		/// which the snapshot above must be taken.
		/// </summary>
		private bool m_stav_nadEsol;
		/// <summary>
		/// Eight slots. Only the first n_groups are used, packed in the order of the enabled bygrp
		/// outputs.
		/// </summary>
		private T24_EmaxNode.Group[] m_group;

		/// <summary>
		/// The status and presence locals carry over between loop iterations. After i==1 sets them,
		/// every later bgrp input also gets Off and Optional. In the output loop, bygrp1 and bygrp2
		/// keep Default and bygrp3 to bygrp8 get Off.
		/// </summary>
		private void CreateTerminals()
		{
			RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus statusInputTerminal = RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Default;
			RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence parameterTerminal = RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Mandatory;
			//inp
			m_inputs = new RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection();
			statusInputTerminal = RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Default;
			// The arrays have nine slots so the 1-based terminal numbers index them directly; slot
			// 0 stays unused.
			BoolVariable[] bgrp = new BoolVariable[9];
			for (int i=1;i<=8;i++)
			{
				if (i==1)
					statusInputTerminal=TerminalStatus.Off;
				if (i==1)
					parameterTerminal=TerminalPresence.Optional;
				bgrp[i]=new BoolVariable("bgrp"+i,"",false,this);
				m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "bgrp"+i, null, IVariable.CreateVariable(bgrp[i], "bgrp"+i+"_default"), statusInputTerminal, parameterTerminal, typeof(BoolVariable))));
			}
			//
			DoubleVariable tin=new DoubleVariable("tin", "s", 0, this);
			// tin is the time since the start of the period in seconds. It accepts Double or Int64
			// sources, as Ein does.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tin", null, IVariable.CreateVariable(tin, "tin_default"), TerminalStatus.Default, TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));
			//
			DoubleVariable ein=new DoubleVariable("Ein", "kWh", 0, this);
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "Ein", null, IVariable.CreateVariable(ein, "Ein_default"), TerminalStatus.Default, TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));

			//outs
			m_outputs = new RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection();
			statusInputTerminal = RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Default;
			BoolVariable[] bygrp = new BoolVariable[9];
			for (int i=1;i<=8;i++)
			{
				if (i==3)
					statusInputTerminal=TerminalStatus.Off;
				bygrp[i]=new BoolVariable("bygrp"+i,"",false,this);
				m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bygrp"+i, bygrp[i], IVariable.CreateVariable(bygrp[i], "bygrp"+i+"_man_val"), statusInputTerminal, TerminalPresence.Optional, typeof(BoolVariable))));
			}
			//
			BoolVariable bwarn=new BoolVariable("bwarn", "", false, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bwarn", bwarn, IVariable.CreateVariable(bwarn, "bwarn_man_val"), TerminalStatus.Off, TerminalPresence.Optional, typeof(BoolVariable))));
			//
			BoolVariable bcritVariable=new BoolVariable("bcrit", "", false, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bcrit", bcritVariable, IVariable.CreateVariable(bcritVariable, "bcrit_man_val"), TerminalStatus.Off, TerminalPresence.Optional, typeof(BoolVariable))));
			//
			DoubleVariable esoll=new DoubleVariable("Esoll", "", 0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "Esoll", esoll, IVariable.CreateVariable(esoll, "Esoll_man_val"), TerminalStatus.Off, TerminalPresence.Optional, typeof(DoubleVariable))));
			//
			DoubleVariable eest=new DoubleVariable("Eest", "", 0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "Eest", eest, IVariable.CreateVariable(eest, "Eest_man_val"), TerminalStatus.Off, TerminalPresence.Optional, typeof(DoubleVariable))));

			//pars
			m_parameters = new RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection();
			DoubleVariable emax=new DoubleVariable("Emax", "kWh", 100, this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Emax", emax, IVariable.CreateVariable(emax, "Emax_default"), TerminalStatus.Off, TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));
			//
			statusInputTerminal = RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Off;
			DoubleVariable[] d = new DoubleVariable[9];
			for (int i=1;i<=8;i++)
			{
				// d is the energy a group would use over a whole period. Switching off scales it
				// by the fraction of the period left.
				d[i]=new DoubleVariable("d"+i, "kWh", 10, this);
				m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "d"+i, d[i], IVariable.CreateVariable(d[i], "d"+i+"_default"), statusInputTerminal, TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));
			}
			//
			DoubleVariable doff=new DoubleVariable("doff", "kWh", 0, this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "doff", doff, IVariable.CreateVariable(doff, "doff_default"), TerminalStatus.Off, TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));
			//
			statusInputTerminal = RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Off;
			DoubleVariable[] tnmin = new DoubleVariable[9];
			for (int i=1;i<=8;i++)
			{
				// Tnmin is the minimum on time before a group may be switched off. Tfmin and Tfmax
				// below are the minimum and maximum off times.
				tnmin[i]=new DoubleVariable("Tnmin"+i, "s", 0, this);
				m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Tnmin"+i, tnmin[i], IVariable.CreateVariable(tnmin[i], "Tnmin"+i+"_default"), statusInputTerminal, TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));
			}
			//
			statusInputTerminal = RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Off;
			DoubleVariable[] tfmin = new DoubleVariable[9];
			for (int i=1;i<=8;i++)
			{
				tfmin[i]=new DoubleVariable("Tfmin"+i, "s", 0, this);
				m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Tfmin"+i, tfmin[i], IVariable.CreateVariable(tfmin[i], "Tfmin"+i+"_default"), statusInputTerminal, TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));
			}
			//
			statusInputTerminal = RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Off;
			DoubleVariable[] tfmax = new DoubleVariable[9];
			for (int i=1;i<=8;i++)
			{
				tfmax[i]=new DoubleVariable("Tfmax"+i, "s", 0, this);
				m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Tfmax"+i, tfmax[i], IVariable.CreateVariable(tfmax[i], "Tfmax"+i+"_default"), statusInputTerminal, TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));
			}
			//
			DoubleVariable period=new DoubleVariable("Tperiod", "s", 900, this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Tperiod", period, IVariable.CreateVariable(period, "Tperiod_default"), TerminalStatus.Off, TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));

			m_t_in = new RALROVO.EvaluationEngine.FBD.FunctionNode.DoubleVariableMemory();
			m_E_in = new RALROVO.EvaluationEngine.FBD.FunctionNode.DoubleVariableMemory();
			m_Esol = new RALROVO.EvaluationEngine.FBD.FunctionNode.DoubleVariableMemory();
			m_switched_off_devices = new System.Collections.ArrayList();
			m_switched_off_devices_copy = new System.Collections.ArrayList();
			m_stav_nadEsol = false;
			// The Group objects are created once here. Initialize later rebinds their terminals
			// and resets their timers.
			m_group = new T24_EmaxNode.Group[8];
			for (int i=0;i<=7;i++)
				m_group[i] = new T24_EmaxNode.Group();
			bcrit = false;
		}

		public T24_EmaxNode(System.Guid guid) : base(guid)
		{
			CreateTerminals();
		}

		public T24_EmaxNode() : this(System.Guid.Empty)
		{ }

		/// <summary>
		/// Period time and energy come from the current inputs, so a restart mid-period starts with
		/// a matching allowed energy.
		/// </summary>
		public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, RALROVO.EvaluationEngine.FBD.InitializationReason reason)
		{
			time_period = 0;
			m_t_in.Initialize(Inputs["tin"].Variable.GetDoubleValue());
			m_E_in.Initialize(Inputs["Ein"].Variable.GetDoubleValue());
			double tperiod = Parameters["Tperiod"].Variable.GetDoubleValue();
			// A non-positive period leaves every output on and returns before groups are bound, so
			// n_groups keeps its earlier value.
			if (tperiod <= 0)
			{
				for (int j = 0; j <= 7; j++)
					Outputs["bygrp" + (j + 1)].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
				return;
			}
			// For example, tin 300 s, Tperiod 900 s and Emax 100 kWh give an allowed 33.3 kWh.
			m_Esol.Initialize(m_t_in.Val / tperiod * Parameters["Emax"].Variable.GetDoubleValue());
			double tnow = environment.CurrentSimulationTime;
			bcrit_tstart = tnow;
			bcrit = false;
			m_switched_off_devices.Clear();
			m_switched_off_devices_copy.Clear();
			n_groups = 0;
			for (int j = 0; j <= 7; j++)
			{
				// Only outputs whose status is Default get a Group. If bygrp1 is Off and bygrp3 is
				// Default, m_group[0] drives output 3 and its name is 3.
				if (Outputs["bygrp" + (j + 1)].Status == TerminalStatus.Default)
				{
					Outputs["bygrp" + (j + 1)].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
					m_group[n_groups].Tnmin = Parameters["Tnmin" + (j + 1)];
					m_group[n_groups].Tfmin = Parameters["Tfmin" + (j + 1)];
					m_group[n_groups].Tfmax = Parameters["Tfmax" + (j + 1)];
					m_group[n_groups].bgrp = Inputs["bgrp" + (j + 1)];
					m_group[n_groups].bygrp = Outputs["bygrp" + (j + 1)];
					m_group[n_groups].d = Parameters["d" + (j + 1)];
					m_group[n_groups].Initialize();
					// Times passed to groups are on a continuous axis (tin plus finished periods
					// times Tperiod). Here time_period is 0, so tin itself is used.
					m_group[n_groups].OnInit(m_t_in.Val);
					m_group[n_groups].name = j + 1;
					n_groups++;
				}
			}
		}

		#region Terminal Properties Implementation

		public override RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection Inputs
		{
			get{ return m_inputs; }
		}

		public override RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection Outputs
		{
			get{ return m_outputs; }
		}

		public override RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection Parameters
		{
			get{ return m_parameters; }
		}
		#endregion

		public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
		{
			int index;
			double emax = Parameters["Emax"].Variable.GetDoubleValue();
			double tperiod = Parameters["Tperiod"].Variable.GetDoubleValue();
			// With no usable period, no positive limit or no bound group, every output is forced
			// on and no group state changes.
			if (tperiod <= 0 || emax <= 0 || n_groups == 0)
			{
				for (int j = 0; j <= 7; j++)
					Outputs["bygrp" + (j + 1)].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
				return;
			}
			// tin is clamped into [0, Tperiod] and Ein is floored at 0, so the allowed line stays
			// within [0, Emax].
			m_t_in.Val = Math.Max(0.0, Math.Min(tperiod, Inputs["tin"].Variable.GetDoubleValue()));
			m_E_in.Val = Math.Max(0.0, Inputs["Ein"].Variable.GetDoubleValue());
			m_Esol.Val = m_t_in.Val / tperiod * emax;
			// Eest below extrapolates linearly. For example, 20 kWh after 300 s of a 900 s period
			// gives 60 kWh. It is not updated during the first 5 s, so the division never uses a
			// tiny time.
			Outputs["Esoll"].Variable.SetDoubleValue(m_Esol.Val, ValueAttributes.NowAndGood);
			// estimate of the energy at the end of the period
			if (m_t_in.Val > 5.0)
				Outputs["Eest"].Variable.SetDoubleValue(m_E_in.Val * tperiod / m_t_in.Val, ValueAttributes.NowAndGood);

			// bcrit compares Ein with the whole-period limit, not the allowed line. It is cleared
			// only when Ein is back within Emax and at least 1.5 s have passed since bcrit_tstart.
			if (m_E_in.Val > emax)
			{
				if (!bcrit)
					bcrit_tstart = environment.CurrentSimulationTime;
				bcrit = true;
			}
			else if (environment.CurrentSimulationTime - bcrit_tstart >= 1.5)
			{
				bcrit = false;
			}
			Outputs["bcrit"].Variable.SetBoolValue(bcrit, ValueAttributes.NowAndGood);

			if (m_E_in.Val >= m_Esol.Val)
				Outputs["bwarn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
			else
				Outputs["bwarn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

			// tlast is computed before time_period can grow, so it stays on the previous period's
			// axis. For example, with Tperiod 900, LastVal 895 and tin 5, tlast is 895. The wrap
			// test holds because 895 > 5 + 180, so tnow becomes 905.
			double tlast = m_t_in.LastVal + time_period * tperiod;
			// start of a new period
			if (m_t_in.LastVal > m_t_in.Val + 0.2 * tperiod)
				time_period++;
			double tnow = m_t_in.Val + time_period * tperiod;

			// At a new period, per-period bans and Tfmax deadlines are cleared, and every group
			// this node switched off is switched on. On may instead schedule the switch-on if
			// Tfmin has not yet elapsed.
			if (m_t_in.LastVal > m_t_in.Val + 0.2 * tperiod)
			{
				for (int j = 0; j <= n_groups - 1; j++)
				{
					m_group[j].forbidden_to_switch_off_this_period = false;
					m_group[j].t_on_Tfmax = -1.0;
				}
				for (int j = m_switched_off_devices.Count - 1; j >= 0; j--)
				{
					index = (int)m_switched_off_devices[j];
					m_group[index].On(tnow);
					m_group[index].is_in_switched_off_devices = false;
				}
				m_switched_off_devices.Clear();
				m_switched_off_devices_copy.Clear();
				m_stav_nadEsol = false;
			}

			// planned switching on
			for (int j = 0; j <= n_groups - 1; j++)
			{
				// Fires a pending switch-on whose time falls in (tlast, tnow]. The group is then
				// dropped from the switched-off list.
				if (m_group[j].NaplanovaneZapnuti(tlast, tnow))
				{
					m_group[j].is_in_switched_off_devices = false;
					m_switched_off_devices.Remove(j);
				}
			}

			// Groups that are already off are credited first. For example, allowed 50, Ein 56 and
			// tin 450 of 900 give an excess of 6 and a remaining fraction of 0.5. A group with d
			// 10 saves 5, is switched off and leaves 1.
			if (m_E_in.Val > m_Esol.Val)
			{
				m_stav_nadEsol = true;
				double excess = m_E_in.Val - m_Esol.Val;
				double remaining = (tperiod - m_t_in.Val) / tperiod;
				for (int j = 0; j <= n_groups - 1; j++)
				{
					if (m_group[j].is_in_switched_off_devices)
						excess -= m_group[j].d.Variable.GetDoubleValue() * remaining;
				}
				for (int j = 0; j <= n_groups - 1; j++)
				{
					if (m_group[j].AbleToSwitchOffImmediately(tnow))
					{
						// The scan stops at the first eligible group whose pro-rated saving is
						// larger than the excess left. Groups after it are not tried, even ones
						// with a smaller d.
						if (!(excess >= m_group[j].d.Variable.GetDoubleValue() * remaining))
							return;
						excess -= m_group[j].d.Variable.GetDoubleValue() * remaining;
						m_group[j].Off(tnow);
						m_group[j].is_in_switched_off_devices = true;
						m_switched_off_devices.Add(j);
					}
				}
				return;
			}

			// The snapshot is taken only on the first pass below the line. Later passes reuse it
			// while m_switched_off_devices shrinks.
			if (m_stav_nadEsol)
			{
				m_switched_off_devices_copy.Clear();
				foreach (object device in m_switched_off_devices)
					m_switched_off_devices_copy.Add((int)device);
			}
			m_stav_nadEsol = false;
			// Example: allowed 60, Ein 50 and doff 2 leave a reserve of 8. A group with d 10 stays
			// off, because d is compared here unscaled.
			double reserve = m_Esol.Val - m_E_in.Val - Parameters["doff"].Variable.GetDoubleValue();
			// Walking from the end switches on the most recently switched-off group first. It
			// stops at the first group the reserve cannot cover.
			for (int j = m_switched_off_devices_copy.Count - 1; j >= 0; j--)
			{
				index = (int)m_switched_off_devices_copy[j];
				if (reserve >= m_group[index].d.Variable.GetDoubleValue())
				{
					reserve -= m_group[index].d.Variable.GetDoubleValue();
					m_group[index].On(tnow);
					m_group[index].is_in_switched_off_devices = false;
					m_switched_off_devices.Remove(index);
				}
				else
				{
					return;
				}
			}
		}

		#region FbdNode Interface Implementation

		/// <summary>
		/// The clone gets fresh runtime state from its constructor. Only terminal settings are
		/// copied from this node.
		/// </summary>
		public override RALROVO.EvaluationEngine.FBD.FunctionNode VirtualClone(System.Guid guid)
		{
			T24_EmaxNode node = new T24_EmaxNode(guid);
			base.CopyTerminals(node);
			return node;
		}
		#endregion

		/// group of controlled equipment
		private class Group
		{
			/// <summary>
			/// These terminals are bound by the node's Initialize to the parameters, input and
			/// output with the group's 1-based number.
			/// </summary>
			public RALROVO.EvaluationEngine.FBD.Terminals.Terminal Tnmin;
			public RALROVO.EvaluationEngine.FBD.Terminals.Terminal Tfmin;
			public RALROVO.EvaluationEngine.FBD.Terminals.Terminal Tfmax;
			public RALROVO.EvaluationEngine.FBD.Terminals.Terminal bgrp;
			public RALROVO.EvaluationEngine.FBD.Terminals.Terminal bygrp;
			public RALROVO.EvaluationEngine.FBD.Terminals.Terminal d;
			/// <summary>
			/// Set by the node when it switches this group off for energy reasons. While set,
			/// AbleToSwitchOffImmediately refuses.
			/// </summary>
			public bool is_in_switched_off_devices;
			public bool forbidden_to_switch_off_this_period;
			/// <summary>
			/// Pending switch-on time on the continuous axis, or -1.0 when nothing is pending.
			/// </summary>
			public double t_on;
			/// <summary>
			/// Forced switch-on time set by Off from Tfmax, or -1.0 when there is none.
			/// </summary>
			public double t_on_Tfmax;
			public double t_last_on;
			public double t_last_off;
			/// <summary>
			/// Holds the group's 1-based output number, assigned by the node.
			/// </summary>
			public int name;

			public Group()
			{
				Initialize();
				name = 0;
			}

			public void OnInit(double tnow)
			{
				bygrp.Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
				t_last_on = tnow;
			}

			/// <summary>
			/// An output that is already on is left alone. For example, with Tfmin 60 and an Off at
			/// 100, a call at 130 only schedules t_on = 160.
			/// </summary>
			public void On(double tnow)
			{
				if (bygrp.Variable.GetBoolValue())
					return;
				if (t_last_off + Tfmin.Variable.GetDoubleValue() <= tnow)
				{
					bygrp.Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
					t_last_on = tnow;
					t_on_Tfmax = -1.0;
					return;
				}
				// minimum off time not yet elapsed, switch on later
				t_on = t_last_off + Tfmin.Variable.GetDoubleValue();
			}

			/// <summary>
			/// bgrp can block switching off only while its terminal status is Default. Otherwise
			/// its value is ignored. Tnmin must also have elapsed since the last switch-on.
			/// </summary>
			public bool AbleToSwitchOffImmediately(double tnow)
			{
				if (is_in_switched_off_devices)
					return false;
				if (bgrp.Status == TerminalStatus.Default && !bgrp.Variable.GetBoolValue())
					return false;
				if (forbidden_to_switch_off_this_period)
					return false;
				if (t_last_on + Tnmin.Variable.GetDoubleValue() <= tnow)
					return true;
				return false;
			}

			/// <summary>
			/// A Tfmax deadline is set only if Tfmax is at least Tfmin and positive. With the
			/// default Tfmax of 0, the group gets no forced switch-on time.
			/// </summary>
			public void Off(double tnow)
			{
				bygrp.Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
				t_last_off = tnow;
				double tfmax = Tfmax.Variable.GetDoubleValue();
				if (tfmax >= Tfmin.Variable.GetDoubleValue() && tfmax > 1e-06)
					t_on_Tfmax = tnow + tfmax;
			}

			/// <summary>
			/// A scheduled switch-on after Tfmin clears both pending times. A Tfmax forced
			/// switch-on also bans switching this group off again until the next period.
			/// </summary>
			public bool NaplanovaneZapnuti(double tlast, double tnow)
			{
				if (tlast < t_on && t_on <= tnow)
				{
					bygrp.Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
					t_last_on = tnow;
					t_on = -1.0;
					t_on_Tfmax = -1.0;
					return true;
				}
				if (tlast < t_on_Tfmax && t_on_Tfmax <= tnow)
				{
					bygrp.Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
					t_last_on = tnow;
					t_on_Tfmax = -1.0;
					forbidden_to_switch_off_this_period = true;
					return true;
				}
				return false;
			}

			/// <summary>
			/// The -1.0 sentinels stay outside (tlast, tnow] whenever tlast is non-negative, so no
			/// switch-on fires until Off or On sets a real time.
			/// </summary>
			public void Initialize()
			{
				t_on = t_on_Tfmax = t_last_on = t_last_off = -1.0;
				is_in_switched_off_devices = false;
				forbidden_to_switch_off_this_period = false;
			}
		}
	}
}
