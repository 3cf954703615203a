using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.EvaluationEngine.FBD
{
	/// <summary>
	/// This is base class for all function logic and effective nodes
	/// </summary>
	public abstract class FunctionNode
	{
        /// <summary>
        /// MACHINE_EPSILON is the smallest x for which 1.0 + x is not equal to 1.0
        /// for subsequents additions. Default 1E-08
        /// </summary>
        public const double MACHINE_EPSILON = 1e-08;

        /// <summary>
        /// Upper bound on the number of inputs a node may expose.
        /// </summary>
        public const int MAX_NUMBER_OF_INPUTS = 16;

        /// <summary>
        /// Six hours.
        /// </summary>
        public static readonly TimeSpan DefaultFunctionNodeSaveDelay = TimeSpan.FromHours(6);

		#region Creators/Destructors
		/// <summary>
		/// Base calculation logic node
		/// </summary>
		public FunctionNode(Guid guid)
		{
			// An empty GUID means "assign one". Every node therefore ends up with a non-empty
			// identity.
			if (guid == Guid.Empty)
				m_guid = Guid.NewGuid();
			else
				m_guid = guid;
			
			// Placeholder name until the owner assigns one through NodeName.
			m_node_name = "???";
		}
		#endregion

		#region Public Data

		/// <summary>
		/// Node generation used for internal usage
		/// </summary>
		public uint Generation
		{
            get { return m_generation; }
            set { m_generation = value; }
        }
        /// <summary>
        /// The start value is uint.MaxValue - 1.
        /// </summary>
        private uint m_generation = uint.MaxValue - 1;

		/// <summary>
		/// User supplied node name
		/// </summary>
		public string NodeName
		{
			get { return m_node_name; }
			// Dots are turned into underscores, so a node name never contains a dot. For example
			// "a.b" is stored as "a_b". A null value throws here.
			set { m_node_name = value.Replace('.', '_'); }
		}
        private string m_node_name;

        /// <summary>
        /// When displaying calculation engine view, this is the prefix
        /// of the variables directly beloning to the node
        /// </summary>
        public string VariableNamePrefix
        {
            get
            {
                return m_variable_name_prefix;
            }
            set
            {
                m_variable_name_prefix = value;
            }
        }
        private string m_variable_name_prefix;

		/// <summary>
		/// Handle to the internal node description
		/// </summary>
		public Guid GUID
		{
			get
			{
				return m_guid;
			}
			set
			{
				m_guid = value;
			}
		}
        protected Guid m_guid;
		#endregion

		#region Public Methods
		/// <summary>
		/// Effective calculation logic-related evaluation oe the calculation
		/// </summary>
		public abstract void Evaluate(Environment environment);

		/// <summary>
		/// Calculation logic-related (Variable value initializations)
		/// </summary>
		public abstract void Initialize(Environment environment,
			InitializationReason reason);

        /// <summary>
        /// Virtual constructor that should return the instance of the current FBD object with
        /// all inner members cloned. This is in the scrope of virtual clone idiom. Also, the original
        /// and the clone must be the same type (cast-able to the same most-derived type), but this is
        /// responsibility of each specific virtual clone implementation.
        /// </summary>
        public abstract FunctionNode VirtualClone(Guid guid);
        #endregion

        #region Persistency - Save/Load Node Properties
        public static bool IsTerminatingTagOfProperties(XmlReader xml_reader)
        {
            // Both conditions are needed. The opening Properties tag has the same local name, and
            // only the closing tag may stop a load loop.
            return xml_reader.LocalName == "Properties" && xml_reader.NodeType == XmlNodeType.EndElement;
        }

        /// <summary>
        /// The default base implementations write nothing, return no state and read nothing. Nodes
        /// without persistent settings need no override.
        /// </summary>
        public virtual void SaveToXML(XmlWriter writer) { }

        public virtual IDictionary GetNodeStateProperties() { return null; }

        public virtual void LoadFromXML(System.Xml.XmlReader node_reader, Evaluation engine) { }
        #endregion

        #region UDFB Support 
        /// <summary>
        /// If true, this is the member of the UDFB engine node
        /// </summary>
        public bool IsUserNodeMember
        {
            get
            {
                // Always false at this level, whatever MemberOfUserNode holds.
                return false;
            }
        }

        /// <summary>
        /// If not null, this is the owner of this function node, meaning that the 
        /// one that should be notified about this node state change. The owner may not
        /// be UFDB descendant, but also someone else like drag and drop container and
        /// similar.
        /// Because some nodes can be UDFB mambers directly, this property has been
        /// added here.
        /// </summary>
		public virtual FunctionNode MemberOfUserNode
		{ 
			get { return null; } 
			// The base setter ignores the value. Only overrides keep an owner.
			set { } 
		}
        #endregion

        #region Manual Values Support - new draft
        /// <summary>
        /// Replaces output with the default value if the appropriate output mode
        /// is set to DO_NotCalc. Must be used after the calculation engine variable
        /// values are committed (Evaluation.CommitProcess()).
        /// </summary>
        public virtual void ReplaceManualOutputs()
        {
            // Nodes without outputs return null, so they skip this step.
            if (Outputs != null)
            {
                for (int i = 0; i < Outputs.TerminalsListLength; i++)
                {
                    OutputTerminal otm = Terminal.SafeTypeCastToOutputTerminal(Outputs.TerminalsList[i]);
                    // Outputs with no attached variable have nothing to replace or commit.
                    if (otm != null && otm.AttachedVariable != null)
                    {
                        // Since these outputs can also be alarm states, check if that
                        // is the case in order to be able to force the alarm state
                        // variable value even if it is cleared by runtime server.
                        if (otm.OutputMode.GetInt64Value() == (Int64)OutputMode.NotCalc)
                        {
                            // Alarm-state variables get the default through ForceValueImage
                            // instead of CopyTo. That forces the value even after the runtime
                            // server has cleared the alarm.
                            AlarmStateVariable asv = otm.AttachedVariable as AlarmStateVariable;
                            if (asv == null)
                            {
                                otm.DefaultValue.CopyTo(otm.AttachedVariable);
                            }
                            else
                            {
                                ValueAttributes attrs;
                                Int64 val = otm.DefaultValue.GetInt64Value(out attrs);
                                asv.ForceValueImage(val, attrs);
                            }
                        }

                        // And ask if images need to be copied into the actual, effective variable values.
                        IVariable v = otm.AttachedVariable;									
                        // Every attached output is committed, manual or not. The write flag is
                        // set, and bad communication quality is replaced only when the variable
                        // does not copy communication errors.
                        v.CommitValue(true, !v.CopyCommError);
                    }
                }
            }
        }
        #endregion

        #region New Breakpoint - support
        /// <summary>
        /// If this node should have some childs compiled, like expression, UDFB instances
        /// and other similar nodes, this method must be used in the way that the parent
        /// node pass its own activation object to all the childs that must be activated
        /// for evaluation. This is done over the node_activation object, which must
        /// also be passed as the argument to the Evaluate(), because of possible
        /// chained activations.
        /// </summary>
        public virtual void ActivateSubfunction(NodeActivation node_activation)
        {

        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Default type equivalence function - Compares the run-time types of two
        /// calculation nodes.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public virtual bool TypeEquals(FunctionNode other)
        {
            // Exact runtime types are compared, so a derived node never equals its base type. A
            // null argument throws.
            return this.GetType() == other.GetType();
        }

        /// <summary>
        /// Terminals are matched by name. Source terminals missing from the destination are
        /// skipped, and extra destination terminals are left as they were.
        /// </summary>
        private void CopyCollection(TerminalCollection src_collection, TerminalCollection dst_collection)
        {
            if (src_collection == null)
                return;

            foreach (DictionaryEntry entry in src_collection)
            {
                Terminal src_term = entry.Value as Terminal;
                if (src_term != null)
                {
                    Terminal dst_term = dst_collection[src_term.Name];
                    if (dst_term != null)
                    {
                        // Set common properties
                        dst_term.Status = src_term.Status;
                        if (dst_term.DefaultValue != null && src_term.DefaultValue != null)
                        {
                            dst_term.DefaultValue.Unit = src_term.DefaultValue.Unit;
                            // The unit is set before the copy, then a commit makes the copied
                            // default effective. Without the commit the destination would keep its
                            // old effective value.
                            src_term.DefaultValue.CopyTo(dst_term.DefaultValue);
                            dst_term.DefaultValue.CommitValue(false, true);
                        }

                        // Check for input and copy negation property if terminal is input
                        SlaveTerminal sterm_src = Terminal.SafeTypeCastToSlaveTerminal(src_term);
                        SlaveTerminal sterm_dst = Terminal.SafeTypeCastToSlaveTerminal(dst_term);

                        // Negation is copied only when both ends are slave terminals.
                        if (sterm_src != null && sterm_dst != null)
                            sterm_dst.Negated = sterm_src.Negated;

                        // Check for output and copy OutputMode property value if terminal is ouput
                        OutputTerminal oterm_src = Terminal.SafeTypeCastToOutputTerminal(src_term);
                        OutputTerminal oterm_dst = Terminal.SafeTypeCastToOutputTerminal(dst_term);

                        if (oterm_src != null && oterm_dst != null)
                        {
                            oterm_src.OutputMode.CopyTo(oterm_dst.OutputMode);
                            // Same copy-then-commit sequence, so the output mode takes effect
                            // straight away.
                            oterm_dst.OutputMode.CommitValue(false, true);
                            if (oterm_src.AttachedVariable != null && oterm_dst.AttachedVariable != null)
                            {
                                oterm_dst.AttachedVariable.Unit = oterm_src.AttachedVariable.Unit;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Copies terminal settings onto a node of the same shape. Connections and attached
        /// variables are not copied, only units.
        /// </summary>
        public void CopyTerminals(FunctionNode new_node)
        {
			CopyCollection(Inputs, new_node.Inputs);
			CopyCollection(Parameters, new_node.Parameters);
			CopyCollection(Outputs, new_node.Outputs);
        }

        #endregion

		public virtual bool IsObsoleteNode()
		{
			return false;
		}
		public abstract TerminalCollection Inputs
		{
			get ;
		}
		public abstract TerminalCollection Outputs
		{
			get ;
		}
		public abstract TerminalCollection Parameters
		{
			get ;
		}

        #region Helper classes

		/// <summary>
		/// Variable history memory - explicit integers
		/// </summary>
		public class Int64VariableMemory
		{
			public Int64VariableMemory(){ }

			/// <summary>
			/// Sets both slots to the same value, so IsChanged is false and Difference is 0 until
			/// the next assignment.
			/// </summary>
			public void Initialize(Int64 currentlast)
			{
				m_last = m_current = currentlast;
			}

			public void Initialize(Int64 current, Int64 last)
			{
				m_last = last;
				m_current = current;
			}

			public Int64 Difference
			{
				get
				{
					// Plain Int64 subtraction. Outside a checked context, extreme values wrap
					// around instead of throwing.
					return m_current - m_last;
				}
			}

			public Int64 Val
			{
				get
				{
					return m_current;
				}
				// Each assignment shifts the current value into last, so Difference and IsChanged
				// always describe the last two assignments.
				set
				{
					m_last = m_current;
					m_current = value;
				}
			}

			public Int64 LastVal
			{
				get
				{
					return m_last;
				}
			}

			public bool IsChanged
			{
				get
				{
					return m_last != m_current;
				}
			}

			#region Private members
			/// <summary>
			/// Variable last state memory
			/// </summary>
			Int64 m_last;

			/// <summary>
			/// Variable current state memory
			/// </summary>
			Int64 m_current;
			#endregion
		}

		/// <summary>
		/// Variable history memory - explicit doubles
		/// </summary>
		public class DoubleVariableMemory
		{
			public DoubleVariableMemory() {}
			public void Initialize(double currentlast)
			{
				m_last = m_current = currentlast;
			}

			public void Initialize(double current, double last)
			{
				m_last = last;
				m_current = current;
			}

			public double Difference
			{
				get
				{
					return m_current - m_last;
				}
			}

			public double Val
			{
				get
				{
					return m_current;
				}
				set
				{
					m_last = m_current;
					m_current = value;
				}
			}

			public double LastVal
			{
				get
				{
					return m_last;
				}
			}

			public bool IsChanged
			{
				get
				{
					// Values closer than MACHINE_EPSILON count as unchanged. For example 1.0
					// followed by 1.000000005 gives IsChanged false. NaN in either slot also gives
					// false.
					if (Math.Abs(m_last - m_current) >= MACHINE_EPSILON)
						return true;
					else
						return false;
				}
			}

			#region Private members
			/// <summary>
			/// Variable last state memory
			/// </summary>
			double m_last;

			/// <summary>
			/// Variable current state memory
			/// </summary>
			double m_current;
			#endregion
		}

		/// <summary>
		/// Variable history memory == explicit booleans
		/// </summary>
		public class BoolVariableMemory
		{
			public BoolVariableMemory() {}
			public void Initialize(bool currentandlast)
			{
				m_last = m_current = currentandlast;
			}

			public void Initialize(bool current, bool last)
			{
				m_last = last;
				m_current = current;
			}
			public bool Val
			{
				get
				{
					return m_current;
				}
				set
				{
					m_last = m_current;
					m_current = value;
				}
			}

			public bool LastVal
			{
				get
				{
					return m_last;
				}
			}

			#region Private members
			/// <summary>
			/// Variable last state memory
			/// </summary>
			bool m_last;

			/// <summary>
			/// Variable current state memory
			/// </summary>
			bool m_current;
			#endregion

			/// <summary>
			/// True only for the false-to-true step of the last assignment. Assigning true twice
			/// clears it.
			/// </summary>
			public bool IsRisingEdge
			{
				get
				{
					return !m_last && m_current;
				}
			}

			public bool IsFallingEdge
			{
				get
				{
					return m_last && !m_current;
				}
			}
		}

		/// <summary>
		/// (Time, Value) pair for internal storage
		/// </summary>
		public class TimeVal
		{
			private double time;
			public double Time
			{
				get
				{
					return time;
				}
			}

			private double val;
			public double Val
			{
				get
				{
					return val;
				}
			}

			public TimeVal()
			{
                time = val = 0;
			}
			public TimeVal(double time, double val)
			{
				this.time = time;
				this.val = val;
			}
		}

		/// <summary>
		/// Curve Calculation buffer (Borrowed from C++ legacy server)
		/// Could be used if other calculation nodes need to store needed
		/// values ind a FIFO way.
		/// </summary>
		public class C2_Buffer
		{
			private double buffer = 0;
			private double buffer_t = 0;
			private long buffer_count = 0;

            public double AverageValue
            {
                get
                {
                    // An empty buffer gives 0 instead of dividing by zero. For example, samples
                    // (1,10) and (3,20) give AverageTime 2 and AverageValue 15.
                    if (buffer_count == 0)
                        return 0;
                    else
                        return buffer / buffer_count;
                }
            }

            public double AverageTime
            {
                get
                {
                    if (buffer_count == 0)
                        return 0;
                    else
                        return buffer_t / buffer_count;
                }
            }

            public TimeVal AverageTimeVal
            {
                get
                {
                    if (buffer_count == 0)
                        return new TimeVal(0, 0);
                    else
                        return new TimeVal(buffer_t / buffer_count, buffer / buffer_count);
                }
            }

            public long BufferCount
			{
				get
				{
					return buffer_count;
				}
			}

			public C2_Buffer()
			{
				Clear();
			}
			public void Clear()
			{
				buffer = buffer_t = 0;
				buffer_count = 0;
			}

			public void Add(double time, double val)
			{
				buffer_t += time;
				buffer += val;
				buffer_count++;
			}
			public void Add(TimeVal val)
			{
				this.Add(val.Time, val.Val);
			}
		}
        #endregion
    }
}
