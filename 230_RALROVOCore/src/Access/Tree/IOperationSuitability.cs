/*
 * Decides whether an operation suits the given tree node.
 */
using RALROVO.Core.Collections.Tree;

namespace RALROVO.Core.Access.Tree
{
  public interface IOperationSuitability<T>
  {
    bool IsSuitable(TreeNode<T> tn);
  }
}
