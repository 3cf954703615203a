/*
 * Builds display wrappers for every VariableItem held in a variables storage, skipping entries of
 * other types.
 */
using System.Collections;

using RALROVO.EvaluationEngine.FBD.Variables;


namespace RALROVO.AlvoTix.IDE.VariablesAccess
{
/// <summary>Class serving as variable visibility collection.</summary>
public class VariablesList
{
  private VariablesStorage m_storage;
  private ArrayList m_variables;

  public ArrayList List{ get {return m_variables;} }

  public VariablesList(VariablesStorage storage)
  {
    m_variables = new ArrayList();
    m_storage = storage;
    this.Refill();
  }

  /// <summary>
  /// Replaces the list with a new ArrayList rather than clearing it, so a reference taken earlier
  /// from List keeps its old contents; a null storage gives an empty list.
  /// </summary>
  internal void Refill()
  {
    m_variables = new ArrayList();
    if(m_storage != null)
    {
      foreach(DictionaryEntry entry in m_storage)
      {
        VariableItem item = entry.Value as VariableItem;
        if(item != null)
          m_variables.Add(new Variable(item));

      }
    }
  } 

} /* end of VariablesList */

} /* namespace RALROVO.AlvoTix.IDE.VariablesAccess */
