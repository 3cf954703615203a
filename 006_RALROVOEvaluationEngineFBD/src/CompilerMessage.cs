/*
 * Collects the diagnostics produced while checking an FBD schema. Each CompilerMessage holds a
 * severity, a short code such as "E001" or "W002", its text and the node it refers to, and
 * CompilerResults keeps the messages in the order they were added so callers can enumerate or
 * count them. The error and warning code constants pair by name with the text templates below
 * them, and each template has one {0} placeholder.
 */
using System.Collections;
using System.Collections.Generic;
using RALROVO.EvaluationEngine.FBD;

namespace RALROVO.EvaluationEngine.FBD
{
public struct CompilerMessage
{
  /// <summary>
  /// Error codes; each has a text template with the same suffix, e.g. CME_MISSING_INPUT_CONNECTION
  /// goes with CMTE_MISSING_INPUT_CONNECTION.
  /// </summary>
  public const string CME_MISSING_INPUT_CONNECTION              = "E001";
  public const string CME_MISSING_PARAM_CONNECTION              = "E002";
  public const string CME_INPUT_CONNECTION_BAD_TYPE             = "E003";
  public const string CME_PARAM_CONNECTION_BAD_TYPE             = "E004";
  public const string CME_VARIABLE_WRITTEN_MORE_THAN_ONCE       = "E100";
  
  public const string CMTE_MISSING_INPUT_CONNECTION             = "The input {0} must be connected.";
  public const string CMTE_MISSING_PARAM_CONNECTION             = "The parameter {0} must be connected.";
  public const string CMTE_INPUT_CONNECTION_BAD_TYPE            = "The input {0} is connected to an output with incompatibile type.";
  public const string CMTE_PARAM_CONNECTION_BAD_TYPE            = "The parameter {0} is connected to an output with incompatibile type.";
  public const string CMTE_VARIABLE_WRITTEN_MORE_THAN_ONCE      = "The variable \"{0}\" must not be connected more than once.";

  /// <summary>
  /// Warning codes, paired the same way with the CMTW_ templates.
  /// </summary>
  public const string CMW_AUTOMATIC_OUTPUT_VARIABLE_ON_THE_RIGHT_SIDE = "W001";
  public const string CMW_OBSOLETE_NODE_USED                          = "W002";
  public const string CMW_COLLIDING_VARIABLE_NAMES                    = "W003";
  
  public const string CMTW_AUTOMATIC_OUTPUT_VARIABLE_ON_THE_RIGHT_SIDE = "The variable \"{0}\" should not appear among the outputs.";
  public const string CMTW_OBSOLETE_NODE_USED                          = "The node \"{0}\" is obsolete. Consider its replacement.";
  public const string CMTW_COLLIDING_VARIABLE_NAMES                    = "The name of the variable \"{0}\" is not unique.";

  public CompilerMessageType MessageType;
  public string ID;
  public string Message;
  public FunctionNode Node;
  /// <summary>
  /// Set from the node's VariableNamePrefix; as a struct field it stays null when the struct is
  /// created with default instead of this constructor.
  /// </summary>
  public string Schema;

  public CompilerMessage(CompilerMessageType message_type, string id, string message, FunctionNode node)
  {
    MessageType = message_type;
    ID = id;
    Message = message;
    Node = node;

    // Without a node there is no prefix to use, so the schema is shown as "N/A".
    if (node != null)
    {
      Schema = node.VariableNamePrefix;
    }
    else
    {
      Schema = "N/A";
    }
  }
}

public class CompilerResults : IEnumerable
{
  /// <summary>
  /// Holds boxed copies of the CompilerMessage structs, so changing a message after AddMessage does
  /// not alter the stored one.
  /// </summary>
  private ArrayList       m_results;

  public CompilerResults()
  {
    m_results = new ArrayList();
  }

  public void AddMessage(CompilerMessage message)
  {
    m_results.Add(message);
  }

  /// <summary>
  /// Recounts with one pass over all messages on every call; a message whose type is none of Error,
  /// Warning or Hint is counted in no total.
  /// </summary>
  public void GetStatistics(out int errors, out int warnings, out int hints)
  {
    errors   = 0;
    warnings = 0;
    hints    = 0;

    foreach (CompilerMessage message in m_results)
    {                   
      if (message.MessageType == CompilerMessageType.Error)
        ++errors;
      else if (message.MessageType == CompilerMessageType.Warning)
        ++warnings;
      else if (message.MessageType == CompilerMessageType.Hint)
        ++hints;
    }
  }

  /// <summary>
  /// Yields the boxed messages in the order they were added.
  /// </summary>
  public IEnumerator GetEnumerator()
  {
    return m_results.GetEnumerator();
  }
}

}
