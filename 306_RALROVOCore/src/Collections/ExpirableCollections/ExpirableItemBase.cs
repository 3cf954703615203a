using System;

namespace RALROVO.Core.Collections.ExpirableCollections
{
    /// <summary>
    /// Skeletate implementation of IExpirableItem
    /// </summary>
    public abstract class ExpirableItemBase : IExpirableItem
    {
        /// <summary>
        /// represents expiration school of the Item. When the collection goes in clenaing mode it check this value of the item.
        /// </summary>
        protected DateTime m_Expiration;

        /// <summary>
        /// represents expiration school of the Item. When the collection goes in clenaing mode it check this value of the item.
        /// </summary>
        public DateTime Expiration { get { return m_Expiration; } }

        /// <summary>
        /// Expiration stays at default(DateTime), the minimum value, until a derived class sets
        /// m_Expiration. Such an item counts as expired at the first cleaning.
        /// </summary>
        public ExpirableItemBase()
        {
        }
    }
}
