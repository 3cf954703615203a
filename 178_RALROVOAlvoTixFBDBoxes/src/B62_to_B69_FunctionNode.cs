using System;
using System.Collections;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.AlvoTix.FBDBoxes {
	///<summary>
	///Implementation of Math function nodes POW, SQRT, ...
	///</summary>
	public class B62_to_B69_FunctionNode : FunctionNode {

		///<summary>
		///All math fuctions
		///</summary>
		public enum OperationType {
			///<summary>
			///Operation pow(x,n), x - double,n - int.
			///</summary>
			pow,
			///<summary>
			///Operation sqrt(x,n), x - double,n - int.
			///</summary>
			sqrt,
			///<summary>
			///Operation log(x), x - double.
			///</summary>
			log,
			///<summary>
			///Operation pow(10,x), x - double.
			///</summary>
			exp10,
			///<summary>
			///Operation ln(x), x - double.
			///</summary>
			ln,
			///<summary>
			///Operation exp(x), x - double.
			///</summary>
			exp,
			///<summary>
			///Operation sin(x), x - double.
			///</summary>
			sin,
			///<summary>
			///Operation cos(x), x - double.
			///</summary>
			cos
		}

		///<summary>
		///Input terminals collections.
		///</summary>
		TerminalCollection m_inputs_pow;
		TerminalCollection m_inputs_sqrt;
		TerminalCollection m_inputs_log;
		TerminalCollection m_inputs_exp10;
		TerminalCollection m_inputs_ln;
		TerminalCollection m_inputs_exp;
		TerminalCollection m_inputs_sin;
		TerminalCollection m_inputs_cos;

		///<summary>
		///Output terminals collections.
		///</summary>
		TerminalCollection m_outputs_pow;
		TerminalCollection m_outputs_sqrt;
		TerminalCollection m_outputs_log;
		TerminalCollection m_outputs_exp10;
		TerminalCollection m_outputs_ln;
		TerminalCollection m_outputs_exp;
		TerminalCollection m_outputs_sin;
		TerminalCollection m_outputs_cos;

		///<summary>
		///Parameters terminals collections.
		///</summary>
		TerminalCollection m_parameters_pow;
		TerminalCollection m_parameters_sqrt;
		TerminalCollection m_parameters_log;
		TerminalCollection m_parameters_exp10;
		TerminalCollection m_parameters_ln;
		TerminalCollection m_parameters_exp;
		TerminalCollection m_parameters_sin;
		TerminalCollection m_parameters_cos;

		///<summary>
		///Operation.
		///</summary>
		OperationType m_operation;
		///<summary>
		///Operation.
		///</summary>
		public OperationType Operation {
			get {
				return m_operation;
			}
			set {
				m_operation = value;
			}
		}

		///<summary>
		///Create all terminals.
		///</summary>
		void CreateTerminals() {
			#region Inputs
			InputTerminal x_pow;

			m_inputs_pow = new TerminalCollection();
			m_inputs_sqrt = new TerminalCollection();
			m_inputs_log = new TerminalCollection();
			m_inputs_exp10 = new TerminalCollection();
			m_inputs_ln = new TerminalCollection();
			m_inputs_exp = new TerminalCollection();
			m_inputs_sin = new TerminalCollection();
			m_inputs_cos = new TerminalCollection();

			x_pow = 
				new InputTerminal(
					TerminalParameters.CreateParameters(
						this,
						"x",
						null,
						IVariable.CreateVariable(
							new DoubleVariable(
								"x",
								"",
								0,
								this),
							"x_default"),
						TerminalStatus.ShowAndEnable,
						TerminalPresence.Obligatory,
						typeof(DoubleVariable),
						typeof(Int64Variable)	));
			// The same x terminal object goes into every operation's input collection, so
			// switching the operation keeps its connection and value. It accepts DoubleVariable or
			// Int64Variable and is always read as a double.
			m_inputs_pow.AddTerminal(x_pow);
			m_inputs_sqrt.AddTerminal(x_pow);
			m_inputs_log.AddTerminal(x_pow);
			m_inputs_exp10.AddTerminal(x_pow);
			m_inputs_ln.AddTerminal(x_pow);
			m_inputs_exp.AddTerminal(x_pow);
			m_inputs_sin.AddTerminal(x_pow);
			m_inputs_cos.AddTerminal(x_pow);
			#endregion Inputs
			
			#region Outputs
			OutputTerminal y;

			OutputTerminal bs;
			OutputTerminal bsn;
			OutputTerminal err;

			DoubleVariable y_variable;
			BoolVariable bs_variable;
			BoolVariable bsn_variable;
			BoolVariable err_variable;

			m_outputs_pow = new TerminalCollection();
			m_outputs_sqrt = new TerminalCollection();
			m_outputs_log = new TerminalCollection();
			m_outputs_exp10 = new TerminalCollection();
			m_outputs_ln = new TerminalCollection();
			m_outputs_exp = new TerminalCollection();
			m_outputs_sin = new TerminalCollection();
			m_outputs_cos = new TerminalCollection();

			// Y
			y_variable =
				new DoubleVariable(
					"y",
					"",
					0,
					this);
			y =
				new OutputTerminal(
					TerminalParameters.CreateParameters(
						this,
						"y",
						y_variable,
						IVariable.CreateVariable(
							y_variable,
							"y_man_val"),
						TerminalStatus.ShowAndEnable,
						TerminalPresence.NotPresent,
						typeof(DoubleVariable)	));
			m_outputs_pow.AddTerminal(y);
			m_outputs_sqrt.AddTerminal(y);
			m_outputs_log.AddTerminal(y);
			m_outputs_exp10.AddTerminal(y);
			m_outputs_ln.AddTerminal(y);
			m_outputs_exp.AddTerminal(y);
			m_outputs_sin.AddTerminal(y);
			m_outputs_cos.AddTerminal(y);

			// bs
			bs_variable =
				new BoolVariable(
					"bs",
					"",
					true,
					this);
			bs =
				new OutputTerminal(
					TerminalParameters.CreateParameters(
						this,
						"bs",
						bs_variable,
						IVariable.CreateVariable(
							bs_variable,
							"bs_man_val"),
						TerminalStatus.Hide,
						TerminalPresence.NotPresent,
						typeof(BoolVariable)	));

			// bs and bsn are left out of the exp10 and exp collections, so those operations expose
			// no sign outputs; SetOutput checks for them before writing.
			m_outputs_pow.AddTerminal(bs);
			m_outputs_sqrt.AddTerminal(bs);
			m_outputs_log.AddTerminal(bs);
			m_outputs_ln.AddTerminal(bs);
			m_outputs_sin.AddTerminal(bs);
			m_outputs_cos.AddTerminal(bs);

			// bsn
			bsn_variable =
				new BoolVariable(
					"bsn",
					"",
					false,
					this);
			bsn =
				new OutputTerminal(
					TerminalParameters.CreateParameters(
						this,
						"bsn",
						bsn_variable,
						IVariable.CreateVariable(
							bsn_variable,
							"bsn_man_val"),
						TerminalStatus.Hide,
						TerminalPresence.NotPresent,
						typeof(BoolVariable)	));
			m_outputs_pow.AddTerminal(bsn);
			m_outputs_sqrt.AddTerminal(bsn);
			m_outputs_log.AddTerminal(bsn);
			m_outputs_ln.AddTerminal(bsn);
			m_outputs_sin.AddTerminal(bsn);
			m_outputs_cos.AddTerminal(bsn);

			// err
			err_variable =
				new BoolVariable(
					"err",
					"",
					false,
					this);
			err =
				new OutputTerminal(
					TerminalParameters.CreateParameters(
						this,
						"err",
						err_variable,
						IVariable.CreateVariable(
							err_variable,
							"err_man_val"),
						TerminalStatus.Hide,
						TerminalPresence.NotPresent,
						typeof(BoolVariable)	));
			// err exists only for pow, sqrt, log and ln, the operations with a domain check. The
			// others call the one-argument SetOutput, which never touches err.
			m_outputs_pow.AddTerminal(err);
			m_outputs_sqrt.AddTerminal(err);
			m_outputs_log.AddTerminal(err);
			m_outputs_ln.AddTerminal(err);
			#endregion Outputs
			
			#region Parameters
			ParameterTerminal n;
			Int64Variable n_variable;

			m_parameters_pow = new TerminalCollection();
			m_parameters_sqrt = new TerminalCollection();
			m_parameters_log = new TerminalCollection();
			m_parameters_exp10 = new TerminalCollection();
			m_parameters_ln = new TerminalCollection();
			m_parameters_exp = new TerminalCollection();
			m_parameters_sin = new TerminalCollection();
			m_parameters_cos = new TerminalCollection();

			// Default n is 2, so pow squares x and sqrt takes the square root until n is changed.
			// Only pow and sqrt carry this parameter.
			n_variable =
				new Int64Variable(
					"n",
					"",
					2,
					this);
			n =
				new ParameterTerminal(
					TerminalParameters.CreateParameters(
						this,
						"n",
						n_variable,
						IVariable.CreateVariable(
							n_variable,
							"n_default"),
						TerminalStatus.Hide,
						TerminalPresence.NotPresent,
						typeof(Int64Variable)	));
			m_parameters_pow.AddTerminal(n);
			m_parameters_sqrt.AddTerminal(n);
			#endregion Parameters

			// A freshly built node starts as pow; LoadFromXML or ActivateSubfunction may change it
			// afterwards.
			m_operation = OperationType.pow;
		}

		///<summary>
		///Constructor.
		///</summary>
		///<param name="guid">Unique identifier of the new FBD Box source code object.</param>
		public B62_to_B69_FunctionNode(Guid guid) : base(guid) {
			CreateTerminals();
		}

		///<summary>
		///Constructor.
		///</summary>
		public B62_to_B69_FunctionNode() : this(Guid.Empty) {
		}
		
		///<summary>
		///Initialization.
		///</summary>
		public override void Initialize(
			RALROVO.EvaluationEngine.FBD.Environment environment, 
			InitializationReason reason) {}

		///<summary>
		///Inputs collection for current operation.
		///</summary>
		public override TerminalCollection Inputs {
			get {
				// Each of these getters picks the collection for the current operation, so
				// Evaluate and SetOutput see only the terminals valid for it.
				if (m_operation == OperationType.pow) {
					return m_inputs_pow;
				} else if (m_operation == OperationType.sqrt) {
					return m_inputs_sqrt;
				} else if (m_operation == OperationType.log) {
					return m_inputs_log;
				} else if (m_operation == OperationType.exp10) {
					return m_inputs_exp10;
				} else if (m_operation == OperationType.ln) {
					return m_inputs_ln;
				} else if (m_operation == OperationType.exp) {
					return m_inputs_exp;
				} else if (m_operation == OperationType.sin) {
					return m_inputs_sin;
				} else if (m_operation == OperationType.cos) {
					return m_inputs_cos;
				} else {
					throw new Exception("B62_to_B69_FunctionNode.Inputs: This point in the source code should never be reached!");
				}
			}
		}

		///<summary>
		///Outputs collection for current operation.
		///</summary>
		public override TerminalCollection Outputs {
			get {
				if (m_operation == OperationType.pow) {
					return m_outputs_pow;
				} else if (m_operation == OperationType.sqrt) {
					return m_outputs_sqrt;
				} else if (m_operation == OperationType.log) {
					return m_outputs_log;
				} else if (m_operation == OperationType.exp10) {
					return m_outputs_exp10;
				} else if (m_operation == OperationType.ln) {
					return m_outputs_ln;
				} else if (m_operation == OperationType.exp) {
					return m_outputs_exp;
				} else if (m_operation == OperationType.sin) {
					return m_outputs_sin;
				} else if (m_operation == OperationType.cos) {
					return m_outputs_cos;
				} else {
					throw new Exception("B62_to_B69_FunctionNode.Outputs: This point in the source code should never be reached!");
				}
			}
		}
		
		///<summary>
		///Parameters collection for current operation.
		///</summary>
		public override TerminalCollection Parameters {
			get {
				if (m_operation == OperationType.pow) {
					return m_parameters_pow;
				} else if (m_operation == OperationType.sqrt) {
					return m_parameters_sqrt;
				} else if (m_operation == OperationType.log) {
					return m_parameters_log;
				} else if (m_operation == OperationType.exp10) {
					return m_parameters_exp10;
				} else if (m_operation == OperationType.ln) {
					return m_parameters_ln;
				} else if (m_operation == OperationType.exp) {
					return m_parameters_exp;
				} else if (m_operation == OperationType.sin) {
					return m_parameters_sin;
				} else if (m_operation == OperationType.cos) {
					return m_parameters_cos;
				} else {
					throw new Exception("B62_to_B69_FunctionNode.Parameters: This point in the source code should never be reached!");
				}
			}
		}

		///<summary>
		///Code of box.
		///</summary>
		public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment) {
			// x is read through Inputs, which at this point already reflects the current
			// operation.
			double x = Inputs["x"].Variable.GetDoubleValue();
			switch (m_operation) {
				case OperationType.pow:
				case OperationType.sqrt:
				{	
					long n = Parameters["n"].Variable.GetInt64Value();	
					
					// POW
					if (m_operation == OperationType.pow) {
						// Zero to a negative power has no finite result, so y becomes 1e150 with
						// err set instead of the infinity Math.Pow would give.
						if ((x == 0)&&(n < 0)) {
							SetOutput(Math.Pow(10, 150), true);
							return;
						}
						
						// Checked after the zero-base case, so 0 to the power 0 gives 1 with no
						// error.
						if (n == 0) {
							SetOutput(1, false);
							return;
						}

						SetOutput(Math.Pow(x, n), false);
						return;
					}

					// SQRT
					if (m_operation == OperationType.sqrt) {
						// Negative x or n of zero or less sets y to 0 with err. This also keeps
						// 1.0/n from dividing by zero.
						if ((x < 0)||(n <= 0)) {
							SetOutput(0, true);
							return;
						}
						
						// The n-th root is computed as x to the power 1/n, e.g. x = 27, n = 3
						// gives 3.
						SetOutput(Math.Pow(x, 1.0/n), false);
						return;
					}
				}
				break;
				case OperationType.log:	// LOG
				{
					// Log10 is defined only for x > 0; otherwise y is 0 with err. Example: x = 100
					// gives 2.
					if (x <= 0) {
						SetOutput(0, true);
						return;
					}
						
					SetOutput(Math.Log10(x), false);
					return;
				}
				case OperationType.exp10: // pow(10, x)
				{	
					// No domain check here; overflow or underflow comes out as the double that
					// Math.Pow returns.
					SetOutput(Math.Pow(10, x));
					return;
				}
				case OperationType.ln:	// ln(x)
				{	
					// ln is defined only for x > 0; otherwise y is 0 with err.
					if (x <= 0) {
						SetOutput(0, true);
						return;
					}
					
					SetOutput(Math.Log(x), false);
					return;					
				}
				case OperationType.exp:	// exp(x)
				{
					SetOutput(Math.Exp(x));
					return;					
				}
				case OperationType.sin:	// sin(x)
				{
					SetOutput(Math.Sin(x));
					return;					
				}
				case OperationType.cos:	// cos(x)
				{
					SetOutput(Math.Cos(x));
					return;					
				}
			}
		}

		///<summary>
		///Gets state properties and values for diagnostic purposes.
		///</summary>
		///<returns>The dictionary of ("property-name","property-value") entries.</returns>
		public override IDictionary GetNodeStateProperties() {
			IDictionary d = new Hashtable();
			d.Add("OperationType", m_operation.ToString());
			return d;
		}

		///<summary>
		///Saves FBD Box object to XmlWriter.
		///</summary>
		///<param name="writer">The XmlWriter object.</param>
		public override void SaveToXML(XmlWriter writer) {
			// Only the operation is saved; terminal values are not written here.
			writer.WriteElementString("OperationType", m_operation.ToString());
		}

		///<summary>
		///Loads FBD Box object from XmlReader.
		///</summary>
		///<param name="node_reader">XmlReader.</param>
		///<param name="engine">The FBD source code evaluation engine.</param>
		public override void LoadFromXML(XmlReader node_reader, RALROVO.EvaluationEngine.FBD.Evaluation engine) {
			try {
				// Reads elements until the closing tag of this node's properties and picks up
				// OperationType from a non-empty element. An empty element leaves the operation as
				// it was.
				while (Auxiliary.ReadAndMoveToContent(node_reader)) {
					// reading if starting tag is a not empty one
					if (node_reader.NodeType == XmlNodeType.Element) {
						if (!node_reader.IsEmptyElement) {
							if (node_reader.LocalName == "OperationType") {
								// The stored text is the enum name written by SaveToXML, e.g.
								// "sqrt".
								m_operation = (OperationType)Auxiliary.EnumParse(typeof(OperationType), node_reader.ReadString());
							}
						}
					}
					
					if (IsTerminatingTagOfProperties(node_reader)) break;
				}
			} catch {}	
		}

		///<summary>
		///Sets current outputs.
		///</summary>
		///<param name="m_y">The value of output "y".</param>
		///<param name="merr">The value of output "err".</param>
		private void SetOutput(double m_y, bool merr) {
			// err is written before y and the sign outputs, so every path that reports a domain
			// result sets err and y in the same call.
			Outputs["err"].Variable.SetBoolValue(merr, ValueAttributes.NowAndGood);
			SetOutput(m_y);
		}

		///<summary>
		///Sets current outputs.
		///</summary>
		///<param name="m_y">The value of output "y".</param>
		private void SetOutput(double m_y) {
			// exp10 and exp have no bs or bsn, so this pair is written only when both are present
			// in the current collection.
			Terminal t_bs = Outputs["bs"];
			Terminal t_bsn = Outputs["bsn"];

			if ((t_bs != null)&&(t_bsn != null)) {
				// Zero counts as non-negative: y = 0 gives bs true and bsn false.
				if (m_y >= 0) {
					t_bs.Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
					t_bsn.Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
				} else {
					t_bs.Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
					t_bsn.Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
				}
			}

			Outputs["y"].Variable.SetDoubleValue(m_y, ValueAttributes.NowAndGood);
		}

		///<summary>
		///Virtual method. Changes current subfunction.
		///</summary>
		///<param name="node_activation">Subfunction parameters</param>
		public override void ActivateSubfunction(NodeActivation node_activation) {
			// The operation is the first element of the activation's parameter array. A value
			// matching no case leaves the current operation unchanged.
			switch ((OperationType)(((object[])(node_activation.Parameters))[0])) {	
				case OperationType.pow:
					m_operation = OperationType.pow;
					break;
				case OperationType.sqrt:
					m_operation = OperationType.sqrt;
					break;
				case OperationType.log:
					m_operation = OperationType.log;
					break;
				case OperationType.exp10:
					m_operation = OperationType.exp10;
					break;
				case OperationType.ln:
					m_operation = OperationType.ln;
					break;
				case OperationType.exp:
					m_operation = OperationType.exp;
					break;
				case OperationType.sin:
					m_operation = OperationType.sin;
					break;
				case OperationType.cos:
					m_operation = OperationType.cos;
					break;
			}
		}

		///<summary>
		///Checks the equality of two FBD Box objects.
		///</summary>
		///<param name="other">The FBD Box object to compare this instance of FBD Box object to. </param>
		///<returns>true if objects are equal, false if objects are not equal.</returns>
		public override bool TypeEquals(FunctionNode other) {
			// Two nodes of this type are equal only when they also run the same operation, since
			// it decides which terminals exist.
			if (base.TypeEquals(other)) {
				B62_to_B69_FunctionNode n = other as B62_to_B69_FunctionNode;
				if (n != null) {
					return (n.Operation == this.Operation);
				}
			}
			return false;
		}

		///<summary>
		///Creates a copy of FBD Box object.
		///</summary>
		///<param name="guid">Unique identifier of the new FBD Box source code object.</param>
		///<returns>Copy of this FBD Box object.</returns>
		public override FunctionNode VirtualClone(Guid guid) {
			B62_to_B69_FunctionNode n = new B62_to_B69_FunctionNode(guid);
			// The operation is set before the terminals are copied, so the clone selects the same
			// collections as this node while copying.
			n.Operation = this.m_operation;

			// using conventional CopyTerminals function to create a copy
			CopyTerminals(n);
			return n;
		}
	}
}
