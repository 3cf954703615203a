/*
 * Finds a user in a sequence by partial information using UserInfo.PartialComparer, returning
 * either null or an exception when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

namespace RALROVO.JalmeDor.Domain.Shared.Extensions
{
  public static class Extensions
  {
    /// <summary>
    /// Wraps MatchingOrDefault and throws ApplicationException when no element matches.
    /// </summary>
    public static UserInfo Matching (this IEnumerable<UserInfo> users, 
                                     UserInfo partial)
    {
      UserInfo user = users.MatchingOrDefault (partial);
      if (user == null)
        throw new ApplicationException ();
      return user;
    }

    public static UserInfo MatchingOrDefault (this IEnumerable<UserInfo> users, 
                                              UserInfo partialInformation)
    {
      // The first match in sequence order wins, so if several users share a field, the earlier one
      // is returned.
      return users.FirstOrDefault (x => UserInfo.PartialComparer.Equals (x, partialInformation));
    }
  }
}
