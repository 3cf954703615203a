using System;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Collections.Groups;

namespace RALROVO.Core.Collections.ExpirableCollections
{
    /// <summary>
    /// Interface pro zjištění expirace dané položky.
    /// </summary>
    public interface IExpirableItem
    {
        /// <summary>
        /// Doba expirace. Defaultně DateTime.MinValue, čili není definována.
        /// </summary>
        DateTime Expiration { get; } 
    }
}
