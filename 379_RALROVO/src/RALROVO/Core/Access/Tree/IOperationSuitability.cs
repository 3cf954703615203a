using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Access.Authentication;

namespace RALROVO.Core.Access.Tree
{
    /// <summary>
    /// Vhodnost operace
    /// </summary>
    /// <typeparam name="T">Typ objektu pro operaci</typeparam>
    public interface IOperationSuitability<T>
    {
        /// <summary>
        /// Vrati true pokud je preda node vhody pro provedeni operace
        /// </summary>
        bool IsSuitable(TreeNode<T> tn);
    }
}
