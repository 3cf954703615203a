namespace RALROVO.Core.Collections.Groups
{
    /// <summary>
    /// Defines type of prune operation used in <c>PruneBranches</c> method.
    /// </summary>
    public enum PruneBehavior
    {
        /// <summary>
        /// Do not prune anything.
        /// </summary>
        None,
        /// <summary>
        /// Prune only if there are no simple elements under certain group branch. 
        /// This means, if any children are group elements, it traverses all their children and tries to search for a simple element.
        /// If it finds none, it prunes them too.
        /// </summary>
        PruneBranchesWithoutSimpleElems,
        /// <summary>
        /// Prune only those branches, which are marked with tag <tt>NoElementsRepresentSuccess</tt> and have no child elements.
        /// </summary>
        PruneEmptyBranchesOnlyWhenAllowedByTag
    }
}
