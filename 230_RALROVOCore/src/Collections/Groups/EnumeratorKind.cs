namespace RALROVO.Core.Collections.Groups
{
  /// <summary>
  /// Preorder/Postorder
  /// Je vysvetlen na http://en.wikipedia.org/wiki/Tree_traversal#Postorder 
  /// </summary>
  public enum EnumeratorKind
  {
    /// <summary>
    /// Enumeruj strom jako serazeny preorder
    /// </summary>
    Pre = 0,

    /// <summary>
    /// Enumeruj strom jako serazeny postorder
    /// </summary>
    Post = 1,
  }
}
