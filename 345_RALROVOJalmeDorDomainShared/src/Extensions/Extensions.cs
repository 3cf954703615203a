/*
 * Finds a user in a sequence by partial details, calling UserInfo.PartialComparer with each
 * candidate as first argument and the partial record as second; the first match in sequence order
 * wins.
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
        /// Throws ApplicationException, carrying no message, when no user matches.
        /// </summary>
        public static UserInfo Matching(this IEnumerable<UserInfo> users, UserInfo @partial)
        {
            var user = users.MatchingOrDefault(@partial);

            if (user == null)
            {
                throw new ApplicationException();
            }

            return user;
        }

        public static UserInfo MatchingOrDefault(this IEnumerable<UserInfo> users, UserInfo partialInformation)
        {
            return users.FirstOrDefault(x => UserInfo.PartialComparer.Equals(x, partialInformation));
        }
    }
}
