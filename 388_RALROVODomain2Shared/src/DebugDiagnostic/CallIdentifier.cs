/*
 * Produces short random tags of five characters drawn from 36 uppercase letters and digits, giving
 * 60,466,176 possible values.
 */
using System;
using RALROVO.Domain2.Shared.Extensions;
using System.Linq;

namespace RALROVO.Domain2.Shared.DebugDiagnostic
{
    public static class CallIdentifier
    {
        private const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        private static System.Random random = new Random();

        public static string GetRandomString()
        {
            // System.Random is not thread-safe, so all calls share one instance under this lock.
            lock (random)
            {
                return new string(Enumerable.Repeat(chars, 5)
                  .Select(s => s[random.Next(s.Length)]).ToArray());
            }
        }
    }
}
