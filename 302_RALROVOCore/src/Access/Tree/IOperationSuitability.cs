using RALROVO.Core.Collections.Tree;

namespace RALROVO.Core.Access.Tree
{
    /// <summary>
    /// Represents an object which can determines whether a tree node is suitable (has valid values) for an operation.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IOperationSuitability<T>
    {
        /// <summary>
        ///  Determines whether a tree node is suitable (has valid values) for an operation.
        /// </summary>
        /// <param name="tn">Tree node to check for validness.</param>
        bool IsSuitable(TreeNode<T> tn);
    }
}
