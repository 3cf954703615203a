/*
 * Carries the application context for a DS3 sequence caller.
 */
using RALROVO.Core.DI.ApplicationContext;

namespace RALROVO.DS3.Client
{
    public class DS3SequenceCallerSettings
    {
        public IApplicationContext ApplicationContext { get; set; }
    }
}
