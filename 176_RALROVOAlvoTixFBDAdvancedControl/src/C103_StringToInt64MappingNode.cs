using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.AlvoTix.FBDAdvancedControl
{
    /// <summary>
    /// Set of terminals compatible with SMOD 5.1-106 mapping function (C-functions 101-180).
    /// </summary>
    public class C103_StringToInt64MappingNode : FunctionNode
    {
        /// <summary>
        /// m_inputs contains all input terminals for the functionnode. This is created in CreateTerminals
        /// method.
        /// </summary>
        private TerminalCollection m_inputs = null;

        /// <summary>
        /// m_outputs contains all output terminals for the functionnode. This is created in CreateTerminals
        /// method.
        /// </summary>
        private TerminalCollection m_outputs = null;

        /// <summary>
        /// m_parameters contains all parameters for the functionnode. This is created in CreateTerminals
        /// method.
        /// </summary>
        private TerminalCollection m_parameters = null;

        private Int64 m_DefaultNotMappedValue;
        private String m_FormatString;


        /// <summary>
        /// This method is used to create and configure the terminals for the functionnode, 
        /// and to add them to the collections m_inputs, m_outputs and m_parameters.
        /// </summary>
        private void CreateTerminals()
        {
            m_outputs = new TerminalCollection();

            Int64Variable varYName = new Int64Variable("y", "", "", this);
            m_outputs.AddTerminal(
                new OutputTerminal(
                TerminalParameters.CreateParameters(this, "y", varYName, IVariable.CreateVariable(varYName, "y_man_val"),
                    TerminalStatus.Required, TerminalPresence.Mandatory,
                    typeof(Int64Variable),typeof(DoubleVariable))));


            BoolVariable varMapErrorName = new BoolVariable("map_err", "", "", this);
            m_outputs.AddTerminal(
                new OutputTerminal(
                TerminalParameters.CreateParameters(this, "map_err", varMapErrorName, IVariable.CreateVariable(varMapErrorName, "map_err_man_val"),
                    TerminalStatus.Required, TerminalPresence.Optional,
                    typeof(BoolVariable))));
                

            // Create inputs
            m_inputs = new TerminalCollection();

            StringVariable varX = new StringVariable("x", "", 0, this);
            m_inputs.AddTerminal(
                new InputTerminal(
                TerminalParameters.CreateParameters(
                this, "x", null, IVariable.CreateVariable(varX, "x_default"),
                    TerminalStatus.Required,
                    TerminalPresence.Mandatory, typeof(StringVariable))));

 



            // Create parameters
            m_parameters = new TerminalCollection();
            StringVariable varMapping = new StringVariable("mapping", "", "=0", this);
            m_parameters.AddTerminal(
                new ParameterTerminal(
                TerminalParameters.CreateParameters(
                this, "mapping", varMapping, IVariable.CreateVariable(varMapping, "mapping_default"),
                    TerminalStatus.None, TerminalPresence.Optional, typeof(StringVariable))));
        }

        #region Declaration

        private Dictionary<String, Int64> m_MappingDictionary = new Dictionary<String, Int64>(100);
        #endregion
        #region Constructor

        public C103_StringToInt64MappingNode(Guid guid)
            : base(guid)
        {
            // The CreateTerminals function is used to create and configure the terminals
            // for the functionnode, and to add them to the collections
            CreateTerminals();
        }

        public C103_StringToInt64MappingNode()
            : this(Guid.Empty)
        {
        }

        #endregion
        #region FunctionNode implementation
        // ************************************************************
        // FunctionNode implementation
        // ************************************************************

        /// <summary>
        /// Initializes the function node. This is called before the evaluation begins, and never
        /// again. Some subclases can override this method for initializing special variables.
        /// </summary>
        /// <param name="environment">FBD environment information</param>
        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {
                // Clearing the cached mapping text forces the dictionary to be rebuilt on the
                // first Evaluate after initialisation.
                m_FormatString = String.Empty;
                m_DefaultNotMappedValue = 0;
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
            // The dictionary is parsed again only when the mapping text changes, so map_err is
            // written only on those cycles.
            if (m_FormatString != m_parameters["mapping"].Variable.GetStringValue(""))
            {
                m_FormatString = m_parameters["mapping"].Variable.GetStringValue("");
                bool map_err = !PrepareMappingDictionary();

                m_outputs["map_err"].Variable.SetBoolValue(map_err, ValueAttributes.NowAndGood);
            }

            String inputString = Inputs["x"].Variable.GetStringValue("");


            // An unknown input, or any input after a failed parse, yields the default value.
            if (m_MappingDictionary.ContainsKey(inputString))
            {
                Outputs["y"].Variable.SetInt64Value(m_MappingDictionary[inputString], ValueAttributes.NowAndGood);
            }
            else
            {
                Outputs["y"].Variable.SetInt64Value(m_DefaultNotMappedValue, ValueAttributes.NowAndGood);
            }
        }


        /// <summary>
        /// Reads one "name=value" entry from offset and leaves offset just past the separating
        /// comma. A doubled "==" or ",," stands for one literal '=' or ','. The first single '='
        /// switches to the value, and any later single '=' is dropped. For example, with
        /// "a==b=3,c=4" from 0 it gives name "a=b", value "3" and offset 7.
        /// </summary>
        public void GetNextNameValuePair(String input,
            out String name, out String value, ref int offset)
        {
            StringBuilder nameBuilder = new StringBuilder();
            StringBuilder valueBuilder = new StringBuilder();
            StringBuilder builder = nameBuilder;

            do
            {
                // Input must be non-empty from offset; an empty string throws here, which the
                // caller reports as a mapping error.
                if (input[offset] == '=')
                {
                    if (input.Length > (offset + 1) && input[offset + 1] == '=')
                    {
                        builder.Append(input[offset]);
                        offset++;
                    }
                    else
                    {
                        builder = valueBuilder;
                    }
                }
                else if (input[offset] == ',')
                {
                    if (input.Length > (offset + 1) && input[offset + 1] == ',')
                    {
                        builder.Append(input[offset]);
                        offset++;
                    }
                    else
                    {
                        offset++;
                        break;
                    }
                }
                else
                {
                    builder.Append(input[offset]);
                }

                offset++;
            } while (offset < input.Length);

            name = nameBuilder.ToString();
            value = valueBuilder.ToString();
        }
        /// <summary>
        /// Parses text such as "OPEN=1,CLOSED=2,=0" into the dictionary. An entry with an empty
        /// name sets the not-mapped default and is valid only as the last entry.
        /// </summary>
        public Boolean PrepareMappingDictionary()
        {
            m_MappingDictionary.Clear();
            m_DefaultNotMappedValue = 0;

            try
            {
                int offset = 0;

                do
                {
                    String name = String.Empty; 
                    String value = String.Empty;
                    GetNextNameValuePair(m_FormatString, out name, out value, ref offset);

                    // A missing or non-numeric value throws, which fails the whole mapping.
                    Int64 value64 = Convert.ToInt64(value);

                    if(name == String.Empty)
                    {
                        // A mapping with no empty-name entry uses a default value of 0.
                        if (offset == m_FormatString.Length)//default
                        {
                            m_DefaultNotMappedValue = value64;
                            break;
                        }
                        else
                        {
                            throw new FormatException();
                        }

                    }
                    // A duplicate name throws from Add, which fails the whole mapping.
                    m_MappingDictionary.Add(name, value64);

               } while (offset < m_FormatString.Length);
            }
            catch
            {
                // On any error no partial mapping is kept: the dictionary is emptied and the
                // default is set to 0.
                m_MappingDictionary.Clear();
                m_DefaultNotMappedValue = 0;
                return false;
            }
            return true;    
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
            C103_StringToInt64MappingNode node = new C103_StringToInt64MappingNode(guid);
            base.CopyTerminals(node);
            return (node);
        }

        #endregion
    }

}
