namespace RALROVO.EvaluationEngine.FBD
{
    /// <summary>
    /// Description for compiler message.
    /// </summary>
    public struct CompilerMessage
    {
        /// <summary>
        /// Fields are public and mutable; CompilerMessage is a struct, so copies taken while
        /// enumerating do not change the stored message.
        /// </summary>
        public CompilerMessageType MessageType;
        public string ID;
        public string Message;
        public FunctionNode Node;
        public string Schema;

        #region ID constants

        /// <summary>
        /// An input must be connected to a link.
        /// </summary>
        public const string CME_MISSING_INPUT_CONNECTION = "E001";
        /// <summary>
        /// A parameter must be connected to a link.
        /// </summary>
        public const string CME_MISSING_PARAM_CONNECTION = "E002";
        /// <summary>
        /// An input is connected to a link with a bad type.
        /// </summary>
        public const string CME_INPUT_CONNECTION_BAD_TYPE = "E003";
        /// <summary>
        /// A parameter is connected to a link with a bad type.
        /// </summary>
        public const string CME_PARAM_CONNECTION_BAD_TYPE = "E004";
        /// <summary>
        /// A variable is written twice.
        /// </summary>
        public const string CME_VARIABLE_WRITTEN_MORE_THAN_ONCE = "E100";

        /// <summary>
        /// Message for input/output missing connection.
        /// </summary>
        public const string CMTE_MISSING_INPUT_CONNECTION = "The input {0} must be connected.";
        /// <summary>
        /// Message for parameter missing connection.
        /// </summary>
        public const string CMTE_MISSING_PARAM_CONNECTION = "The parameter {0} must be connected.";
        /// <summary>
        /// Message for input bad type.
        /// </summary>
        public const string CMTE_INPUT_CONNECTION_BAD_TYPE = "The input {0} is connected to an output with incompatibile type.";
        /// <summary>
        /// Message for parameter bad type.
        /// </summary>
        public const string CMTE_PARAM_CONNECTION_BAD_TYPE = "The parameter {0} is connected to an output with incompatibile type.";
        /// <summary>
        /// Message for multiple write.
        /// </summary>
        public const string CMTE_VARIABLE_WRITTEN_MORE_THAN_ONCE = "The variable \"{0}\" must not be connected more than once.";

        /// <summary>
        /// An automatic output should not be written.
        /// </summary>
        public const string CMW_AUTOMATIC_OUTPUT_VARIABLE_ON_THE_RIGHT_SIDE = "W001";

        /// <summary>
        /// Some deprecated node was used.
        /// </summary>
        public const string CMW_OBSOLETE_NODE_USED="W002";

        /// <summary>
        /// Some variable name is not unique.
        /// </summary>
        public const string CMW_COLLIDING_VARIABLE_NAMES="W003";

        /// <summary>
        /// Message for automatic output writen.
        /// </summary>
        public const string CMTW_AUTOMATIC_OUTPUT_VARIABLE_ON_THE_RIGHT_SIDE = "The variable \"{0}\" should not appear among the outputs.";

        /// <summary>
        /// Message for obsolete node used.
        /// </summary>
        public const string CMTW_OBSOLETE_NODE_USED="The node \"{0}\" is obsolete. Consider its replacement.";

        /// <summary>
        /// Message for variable names collision.
        /// </summary>
        public const string CMTW_COLLIDING_VARIABLE_NAMES="The name of the variable \"{0}\" is not unique.";

        #endregion

        public CompilerMessage(CompilerMessageType message_type, string id, string message, FunctionNode node)
        {
            MessageType = message_type;
            ID = id;
            Message = message;
            Node = node;
            // Messages with no node get "N/A" as schema, so Schema is never null when this
            // constructor is used.
            if (node != null)
                Schema = node.VariableNamePrefix;
            else
                Schema = "N/A";
        }
    }    

    /// <summary>
    /// Compiler results.
    /// </summary>
    public class CompilerResults : System.Collections.IEnumerable
    {
        /// <summary>
        /// Internal compiler messages list.
        /// </summary>
        private System.Collections.ArrayList m_results;

        /// <summary>
        /// Constructor.
        /// </summary>
        public CompilerResults()
        {
            m_results = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Add new compiler message.
        /// </summary>
        public void AddMessage(CompilerMessage message)
        {
            m_results.Add(message);
        }

        /// <summary>
        /// Get compiler results statistics
        /// </summary>
        /// <param name="errors">Number of errors</param>
        /// <param name="warnings">Number of warnings</param>
        /// <param name="hints">Number of hints</param>
        public void GetStatistics(out int errors, out int warnings, out int hints)
        {
            // Types other than Error, Warning and Hint are not counted.
            errors = warnings = hints = 0;
            foreach (CompilerMessage cmp_mes in m_results)
            {
                if (cmp_mes.MessageType == CompilerMessageType.Error)
                    errors++;
                else
                    if (cmp_mes.MessageType == CompilerMessageType.Warning)
                        warnings++;
                    else
                        if( cmp_mes.MessageType == CompilerMessageType.Hint )
                            hints++;                                        
            }
        }

        /// <summary>
        /// Obtain enumerator.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return m_results.GetEnumerator();
        }
    }
}
