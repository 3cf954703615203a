using System;

namespace RALROVO.Domain2.Shared.Config
{
    /// <summary>
    /// Settings for rejecting call identifiers that repeat recently seen ones.
    /// </summary>
    public class CallIdentifierConfig
    {
        public CallIdentifierConfig()
        {
            EnabledHistoryCheck = true;
            // Two minutes; call identifiers are checked for duplicates only within this window.
            HistoryCheckInterval = new TimeSpan(0, 2, 0);
        }

        /// <summary>
        /// Jestli se bude provadet kontrola na duplicitni s historickyma callIdentifier.
        /// </summary>
        public bool EnabledHistoryCheck { set; get; }

        /// <summary>
        /// Default = 2 minuty. Interval pro ktery se budou callidentifiery kontrolovat na duplicity a bude se ukladat k datum a cas.
        /// </summary>
        public TimeSpan HistoryCheckInterval { set; get; }
    }
}
