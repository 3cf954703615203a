/*
 * Builds a text output y from a mapping parameter whose placeholders, such as {dx1}, {bx3}, {ix2}
 * or {sx16}, name one of 64 inputs: 16 each of double, bool, Int64 and string.
 * PrepareFormatStringAndArgs turns the mapping into a .NET composite format string and a list of
 * input variables. Evaluate then fills an argument array from those variables on each call and
 * runs String.Format. Evaluate rebuilds the prepared state only when the mapping text differs from
 * m_CurrentFormatString, which Initialize clears. If preparation fails or formatting throws,
 * SafeFormatting instead replaces each bracketed name with that input's plain string value.
 */
using System;
using System.Xml;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using System.Text;
using System.Text.RegularExpressions;


namespace RALROVO.AlvoTix.FBDAdvancedControl
{
    public class C101_StringCompositionNode : FunctionNode
    {
        TerminalCollection m_inputs;
        TerminalCollection m_outputs;
        TerminalCollection m_parameters;
        string m_CurrentFormatString; // remember the current format string between evaluations
        string m_PreparedFormatString; // are stored here already prepared
        object[] m_FormatArgs; // array with format arguments prepared between the evaluations
        /// <summary>
        /// Parallel to m_FormatArgs: entry i is the input variable whose value fills placeholder
        /// {i} of m_PreparedFormatString; there is one entry per match, so an input used twice
        /// takes two slots.
        /// </summary>
        RALROVO.EvaluationEngine.FBD.Variables.IVariable[] m_InvolvedInputs;
        bool m_DoAdvancedFormatting; // advanced format when true, simple safe format when false
        
        /// <summary>
        /// The names created here are the ones that mapping placeholders, and the regex in
        /// PrepareFormatStringAndArgs, must match.
        /// </summary>
        private void CreateTerminals()
        {
			m_outputs = new TerminalCollection();

			StringVariable varYOut = new StringVariable("y", "", "", this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "y", varYOut, IVariable.CreateVariable(varYOut, "y_man_val"), TerminalStatus.CreationLocked, TerminalPresence.Mandatory, new Type[] { typeof(StringVariable) }  )));
            m_inputs = new TerminalCollection();

			// Each group counts 1 to 16, giving dx1..dx16 and so on; only the first of each group
			// is CreationLocked, and the rest start Unassigned.
			for (int i = 1; i < 17; i++)
			{
			    string name = "dx" + XmlConvert.ToString(i);			// e.g. "dx" + XmlConvert.ToString(2)
				DoubleVariable dxsignal = new DoubleVariable(name,"",0,this);
				m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this,name,null,IVariable.CreateVariable(dxsignal, name+"_default"), i == 1 ? TerminalStatus.CreationLocked : TerminalStatus.Unassigned, TerminalPresence.Mandatory, new Type[] {typeof(DoubleVariable) } )));
			}
			for (int i = 1; i < 17; i++)
			{
                string name = "bx" + XmlConvert.ToString(i);			
                BoolVariable bxsignal = new BoolVariable(name, "", false, this);
				m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, name, null, IVariable.CreateVariable(bxsignal, name + "_default"), i == 1 ? TerminalStatus.CreationLocked : TerminalStatus.Unassigned, TerminalPresence.Mandatory, new Type[] { typeof(BoolVariable) })));
			}
			for (int i = 1; i < 17; i++)
			{
                string name = "ix" + XmlConvert.ToString(i);			
                Int64Variable ixsignal = new Int64Variable(name, "", 0, this);
				m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, name, null, IVariable.CreateVariable(ixsignal, name + "_default"), i == 1 ? TerminalStatus.CreationLocked : TerminalStatus.Unassigned, TerminalPresence.Mandatory, new Type[] { typeof(Int64Variable) })));
			}
			for (int i = 1; i < 17; i++)
			{
                string name = "sx" + XmlConvert.ToString(i);			
                StringVariable sxsignal = new StringVariable(name, "",  0, this);
				m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, name, null, IVariable.CreateVariable(sxsignal, name + "_default"), i == 1 ? TerminalStatus.CreationLocked : TerminalStatus.Unassigned, TerminalPresence.Mandatory, new Type[] { typeof(StringVariable) })));
			}

			m_parameters = new TerminalCollection();

            StringVariable varMapping = new StringVariable("mapping", "", "{dx1}, {bx1}, {ix1}", this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "mapping", varMapping, IVariable.CreateVariable(varMapping, "mapping_default"), TerminalStatus.Unassigned,  TerminalPresence.Mandatory,new Type[] { typeof(StringVariable) } )));
 
        }
        

        public C101_StringCompositionNode(Guid guid) : base(guid)
        {
           CreateTerminals();
        }

        public C101_StringCompositionNode() : this(System.Guid.Empty) {}

        /// <summary>
        /// Clearing the cache first means a failed preparation leaves m_CurrentFormatString empty,
        /// so for any non-empty mapping the first Evaluate sees a difference and prepares again; on
        /// success the mapping is cached and Evaluate reuses the prepared state.
        /// </summary>
        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {
            m_CurrentFormatString = string.Empty;

            if (reason == InitializationReason.AfterLoad)
            {
                m_DoAdvancedFormatting = PrepareFormatStringAndArgs(); 
                if (m_DoAdvancedFormatting)
                   m_CurrentFormatString = m_parameters["mapping"].Variable.GetStringValue("");
            }

        }

        #region FunctionNode Implementation

        public override TerminalCollection Inputs
        {
            get { return m_inputs; }
        }

        public override TerminalCollection Outputs
        {
            get { return m_outputs; }
        }

        public override TerminalCollection Parameters
        {
            get { return m_parameters; }
        }


        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
        {
            // A freshly constructed or cloned node has a null cache, which differs from any
            // non-null mapping text, so preparation runs on its first evaluation.
            if (m_CurrentFormatString != m_parameters["mapping"].Variable.GetStringValue(""))
            {
                m_DoAdvancedFormatting = PrepareFormatStringAndArgs(); 
                m_CurrentFormatString = m_parameters["mapping"].Variable.GetStringValue("");
            }

            if (m_DoAdvancedFormatting)
            {
                try
                {
                    // Values are read anew on every call, so the cached format string is reused
                    // while the arguments follow the current inputs; index i matches placeholder
                    // {i} from preparation.
                    for (int i = 0; i < m_InvolvedInputs.Length; i++)
                    {
					   m_FormatArgs[i] = m_InvolvedInputs[i].GetValue();
                    }

				    string  formatedString = String.Format(m_PreparedFormatString, m_FormatArgs);
                    Outputs["y"].Variable.SetStringValue(formatedString, ValueAttributes.NowAndGood);
                }
                catch
                {
                    // Any failure, for example a literal brace left in the prepared string that
                    // String.Format rejects, falls back to plain substitution.
                    SafeFormatting();
                    m_DoAdvancedFormatting = false; // don't try to do it anymore, until the format string is changed
                }
            }
            else
            {
                SafeFormatting();
            }

        }// Evaluate()

        //
        // Replaces each string in curly brackets with the respective input value
        public void SafeFormatting()
        {
            // perform safe manual simple formatting with each expression involved
            string strMapping = Parameters["mapping"].Variable.GetStringValue("");
            StringBuilder os = new StringBuilder();

            try
            {
                for (int i = 0; i < strMapping.Length; i++)
                {
                    if (strMapping[i] != '{')
                    {
                        os.Append(strMapping[i]);
                    }
                    else
                    {
                        // Starting at the '{' itself, the inner loop moves i to the next '}' or to
                        // the end, and the outer loop's i++ then steps past the '}'. Example:
                        // "T={dx2}C" gives inputName "dx2" and the output "T=", then dx2's text,
                        // then "C".
                        int begin = i + 1;
                        for (; (i < strMapping.Length) && (strMapping[i] != '}'); i++) ; // search for }
                        // Everything between the brackets is taken as the name, so "{dx1:f2}"
                        // looks up "dx1:f2", which no input has, and an unclosed '{' takes the
                        // rest of the mapping as the name.
                        string inputName = strMapping.Substring(begin, Math.Max(0, i - begin));
                        // identify referenced input
                        Terminal referencedInput = null;
                        foreach (Terminal e in Inputs.TerminalsList) if (e.Name == inputName) { referencedInput = e; break; }

                        if (referencedInput != null)
                        {
                            os.Append(referencedInput.Variable.GetStringValue(""));
                        }
                        else
                        {
                            // Unknown names show as ??? instead of stopping the whole output.
                            os.Append("???");
                        }

                    }
                }
                // The output is written only after the scan completes; an exception leaves y
                // holding its previous value.
                Outputs["y"].Variable.SetStringValue(os.ToString(), ValueAttributes.NowAndGood);
            }
            catch { }

        }

        // The formatting mapping "{dx1:f2}: pressure"
        // becomes the .Net format string "{0:f2}: pressure" and the corresponding Term to be evaluated. 
        //  In case of any trouble false is returned and the safe formatting is used instead
        public bool PrepareFormatStringAndArgs()
        {
           try
           {
               m_PreparedFormatString = m_parameters["mapping"].Variable.GetStringValue("");
               // Group 1 captures the input name (type letter, x, digits) and group 2 the optional
               // ":spec"; a name such as dx17 matches here but is rejected by the lookup below.
               Regex MatchFormatMapping = new Regex("\\{([ibds]x\\d+)(:[^}]+)?\\}"); // \{([ibds]x\d+[^}]+)\} matches "{dx10:f2}" as a whole

               MatchCollection Matches = MatchFormatMapping.Matches(m_PreparedFormatString);
               // Only 1 to 48 placeholders are accepted; a mapping with none or with more is left
               // to SafeFormatting.
               if ((Matches.Count > 48) || (Matches.Count == 0)) 
				   return false;

               m_InvolvedInputs = new RALROVO.EvaluationEngine.FBD.Variables.IVariable[Matches.Count];
               m_FormatArgs = new object[Matches.Count];
               for (int i = 0; i < Matches.Count; i++)
               {
                  string varName = Matches[i].Groups[1].Value;
                  // A null result means the name is not one of the created inputs.
                  if (m_inputs[varName] == null) 
				      return false;
                  m_InvolvedInputs[i] = m_inputs[varName].Variable;
               }
   
               int match_sequence = 0;
               // match_sequence is captured and incremented once per replacement. Regex.Replace
               // visits matches left to right, the same order as Matches, so the nth placeholder
               // becomes {n} and lines up with m_InvolvedInputs[n]. Only the name inside the match
               // text is replaced, so the braces and format spec stay. Example: "{ix2} of {sx1}"
               // becomes "{0} of {1}".
               MatchEvaluator ReplaceEvaluator = new MatchEvaluator(delegate(Match m) {
					   string inputName = m.Groups[1].Value;
					   return m.Value.Replace(inputName, String.Format("{0}", match_sequence++)); // "sx1:f2" -> "{0:f2}" 
			   });

               m_PreparedFormatString = MatchFormatMapping.Replace(m_PreparedFormatString, ReplaceEvaluator); 
           }
           catch
           {
              // An exception from the regex or the lookups reports failure, so callers use
              // SafeFormatting.
              return false;
           }
           return true;
        } // PrepareFormatStringAndArgs()

 
        public override FunctionNode VirtualClone(Guid guid)
        {
            // The format cache fields are private to this class and start unset in the clone, so
            // the clone's first Evaluate rebuilds them from the copied mapping.
            C101_StringCompositionNode clone = new C101_StringCompositionNode(guid);
            this.CopyTerminals(clone);
            return clone;
        }

        #endregion FunctionNode Implementation
        
    } // class C101_StringCompositionNode 
} // namespace RALROVO.AlvoTix.FBDAdvancedControl
