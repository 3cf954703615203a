/*
 * Breaks one string input into typed outputs, driven by a mapping parameter in which each {name}
 * placeholder marks a piece of the input and names the output it goes to. CreateTerminals builds
 * the string input x, sixteen double outputs dy1..dy16, sixteen bool outputs by1..by16, sixteen
 * Int64 outputs iy1..iy16, a succeeded flag and the mapping parameter. Evaluate turns the mapping
 * into a regular expression with one named group per placeholder, caching it until the mapping
 * text changes. It then matches the input and writes each captured piece to the output of the same
 * name, converted by the first letter of that name. A missing match, unknown name or failed
 * conversion clears succeeded, while the other pieces are still written.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using System.Text.RegularExpressions;
using System.Xml;

namespace RALROVO.AlvoTix.FBDAdvancedControl
{
    /// <summary>
    /// Set of terminals compatible with 61499 AlvoTix S-Func.
    /// </summary>
    public class C100_StringDecompositionNode : FunctionNode
    {
        private TerminalCollection m_inputs = null;
        private TerminalCollection m_outputs = null;
        private TerminalCollection m_parameters = null;

        /// <summary>
        /// Cached regex and the mapping text it was built from; both start empty, so an empty
        /// mapping keeps this empty pattern, which matches any input with no groups and leaves
        /// succeeded true.
        /// </summary>
        private Regex m_Regex = new Regex("");
        private String m_LastRegex = "";



        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="guid">A guid to provide to this node</param>
        public C100_StringDecompositionNode(Guid guid)
            : base(guid)
        {
            CreateTerminals();
        }
        public C100_StringDecompositionNode()
            : this(Guid.Empty)
        {
        }

        private void CreateTerminals()
        {
            m_inputs = new TerminalCollection();

            ///input
            StringVariable varInput = new StringVariable("x", "", 0, this);
            m_inputs.AddTerminal(
                new InputTerminal(
                    TerminalParameters.CreateParameters(
                    this, varInput.Name, null, IVariable.CreateVariable(varInput, varInput.Name + "_default"),
                        TerminalStatus.Required, TerminalPresence.Mandatory, typeof(StringVariable))));


            ///outputs
            m_outputs = new TerminalCollection();

            ///dx
            for (int i = 1; i < 17; ++i)
            {
                // XmlConvert.ToString gives culture-independent digits, so names run dy1 to dy16;
                // only the first of each group of sixteen is Required, and the rest may stay
                // unconnected.
                String varNameDX = "dy" + XmlConvert.ToString(i);
                DoubleVariable varOutputDX = new DoubleVariable(varNameDX, "", 0, this);
                m_outputs.AddTerminal(
                    new OutputTerminal(
                        TerminalParameters.CreateParameters(
                        this, varNameDX, varOutputDX, IVariable.CreateVariable(varOutputDX, varNameDX + "_man_val"),
                            (i == 1) ? TerminalStatus.Required : TerminalStatus.None,
                            TerminalPresence.Optional, typeof(DoubleVariable))));
            }


            ///by
            for (int i = 1; i < 17; ++i)
            {
                String varNameBY = "by" + XmlConvert.ToString(i);
                BoolVariable varOutputBY = new BoolVariable(varNameBY, "", false, this);
                m_outputs.AddTerminal(
                    new OutputTerminal(
                    TerminalParameters.CreateParameters(
                    this, varNameBY, varOutputBY, IVariable.CreateVariable(varOutputBY, varNameBY + "_man_val"),
                        (i == 1) ? TerminalStatus.Required : TerminalStatus.None, 
                        TerminalPresence.Optional, typeof(BoolVariable))));
            }

            ///iy
            for (int i = 1; i < 17; ++i)
            {
                String varNameIY = "iy" + XmlConvert.ToString(i);
                Int64Variable varOutputIY = new Int64Variable(varNameIY, "", 0, this);
                m_outputs.AddTerminal(
                    new OutputTerminal(
                        TerminalParameters.CreateParameters(
                        this, varNameIY, varOutputIY, IVariable.CreateVariable(varOutputIY, varNameIY + "_man_val"),
                            (i == 1) ? TerminalStatus.Required : TerminalStatus.None,
                            TerminalPresence.Optional, typeof(Int64Variable))));
            }

            // succeeded is written on every Evaluate that gets past the regex build, and reports
            // whether all captured pieces landed in outputs.
            BoolVariable varSuccess = new BoolVariable("succeeded", "", false, this);
            m_outputs.AddTerminal(
                new OutputTerminal(
                    TerminalParameters.CreateParameters(
                    this, varSuccess.Name, varSuccess, IVariable.CreateVariable(varSuccess, varSuccess.Name + "_man_val"),
                        TerminalStatus.Required, TerminalPresence.Optional, typeof(BoolVariable))));


            ///Parameters
            m_parameters = new TerminalCollection();

            ///Mapping
            StringVariable varMapping = new StringVariable("mapping", "", "{dx1}, {bx1}, {ix1}", this);
            // Placeholder names in the mapping must equal output names such as dy1, by3 or iy16 to
            // be written; a name without a matching output clears succeeded.
            m_parameters.AddTerminal(
                new ParameterTerminal(
                    TerminalParameters.CreateParameters(
                    this, varMapping.Name, varMapping, IVariable.CreateVariable(varMapping, varMapping.Name + "_default"),
                        TerminalStatus.None, TerminalPresence.Optional, typeof(StringVariable))));

        }


        #region Functionnode implementation
        /// <summary>
        /// Initializes the function node. This is called before the evaluation begins, and never
        /// again. Some subclases can override this method for initializing special variables.
        /// </summary>
        /// <param name="environment">FBD environment information</param>
        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {
        }

        /// <summary>
        /// The custom inputs of the binding.
        /// </summary>
        public override TerminalCollection Inputs
        {
            get { return m_inputs; }
        }

        /// <summary>
        /// The standard outputs of the binding.
        /// </summary>
        public override TerminalCollection Outputs
        {
            get { return m_outputs; }
        }

        /// <summary>
        /// The parameters of the binding.
        /// </summary>
        public override TerminalCollection Parameters
        {
            get { return m_parameters; }
        }

        /// <summary>
        /// Evaluate the logic of this function node
        /// </summary>
        /// <param name="environment">FBD environment information</param>
        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
        {
            Boolean succeed = true;
            
            ///Split mapping string into regex
            String mapping = Parameters["mapping"].Variable.GetStringValue("");

            // The regex is rebuilt only when the mapping text changes, not on every cycle.
            if (mapping != m_LastRegex)
            {
                // Example: mapping "{dy1};{iy2}" becomes "(?<dy1>.*?);(?<iy2>.*?)$". Empty braces
                // become a group named dummy that consumes text but is skipped below. Text outside
                // braces is not escaped, so characters such as '.' or '(' keep their regex
                // meaning.
                String sregex = mapping.Replace("{}", "{dummy}");
                sregex = sregex.Replace("{", "(?<");
                sregex = sregex.Replace("}", ">.*?)");
                // The trailing anchor forces the last lazy group to run to the end of the input;
                // the start is not anchored, so a mapping that begins with literal text may match
                // after leading characters.
                sregex += @"$"; /// value must go until the end of string

                // An invalid pattern makes this constructor throw out of Evaluate before
                // m_LastRegex is updated, so the build is retried on the next call and succeeded
                // is not written.
                m_Regex = new Regex(sregex);
                m_LastRegex = mapping;
            }


            ///Split input value into raw variables
            String input = Inputs["x"].Variable.GetStringValue("");
            // Tracing the example above, input "3.5;7" yields dy1 = "3.5" and iy2 = "7"; input
            // without a ';' fails to match, and only succeeded changes.
            Match m = m_Regex.Match(input);
            if (m.Success)
            {

                // Group 0 is the whole match, so captures start at 1; GroupNameFromNumber gives
                // back the placeholder name for each numbered group.
                for (int i = 1; i < m.Groups.Count; ++i)
                {
                    String val = m.Groups[i].Value;
                    String name = m_Regex.GroupNameFromNumber(i);

                    if (name == "dummy")
                    {
                        continue;
                    }

                    Terminal terminal = null;
                    // Linear search by name over all 49 outputs; succeeded itself can be found
                    // here, but its first letter falls to the default case.
                    foreach (Terminal t in this.Outputs.TerminalsList)
                    {
                        if (t.Name == name)
                        {
                            terminal = t;
                            break;
                        }
                    }

                    if (terminal != null)
                    {
                        try
                        {
                            // The first letter of the name picks the conversion; XmlConvert uses
                            // the invariant XML format, so "3.5" parses but "3,5" throws.
                            switch (name[0])
                            {
                                case 'd':
                                    {
                                        terminal.Variable.SetDoubleValue(XmlConvert.ToDouble(val), ValueAttributes.NowAndGood);
                                        break;
                                    }
                                case 'i':
                                    {
                                        terminal.Variable.SetInt64Value(XmlConvert.ToInt64(val), ValueAttributes.NowAndGood);
                                        break;
                                    }
                                case 'b':
                                    {
                                        // Lowering the case lets "TRUE" parse;
                                        // XmlConvert.ToBoolean accepts true, false, 1 and 0.
                                        terminal.Variable.SetBoolValue(XmlConvert.ToBoolean(val.ToLower()), ValueAttributes.NowAndGood);
                                        break;
                                    }
                                default:
                                    {
                                        succeed = false;
                                        break;
                                    }
                            }
                        }
                        catch
                        {
                            succeed = false;
                            // A failed conversion sets the output to 0 with MinAndBad quality;
                            // outputs not named in the mapping keep their previous values.
                            terminal.Variable.SetDoubleValue(0, ValueAttributes.MinAndBad);
                        }
                    }
                    else
                    {
                        succeed = false;
                    }
                }


            }
            else
            {
                succeed = false;
            }

            Outputs["succeeded"].Variable.SetBoolValue(succeed, ValueAttributes.NowAndGood);
        }

        /// <summary>
        /// Creates a copy of the binding. This is passed to Function Block Control to allow 
        /// transferrence of objects. Subclasses of FunctionNode can override this method to copy
        /// extra data fields in the subclass.
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public override FunctionNode VirtualClone(Guid guid)
        {
            // The copy gets fresh terminals and an empty cached mapping, so it builds its own
            // regex on its first Evaluate.
            C100_StringDecompositionNode node = new C100_StringDecompositionNode(guid);
            base.CopyTerminals(node);
            return (node);
        }

        #endregion
    }
}
