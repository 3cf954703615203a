/*
 * Exposes an item's expiration time as a DateTime value.
 */
using System;

namespace RALROVO.Core.Collections.ExpirableCollections
{
  public interface IExpirableItem
  {    
    DateTime Expiration { get; }
  }
}
