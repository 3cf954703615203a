using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.Config
{
    /// <summary>
    /// Settings for TimePerformanceVer2; keys in KeyTimeGates are matched as prefixes of the parent
    /// key, values are limits in ms.
    /// </summary>
    public class TimePerfVer2Config
    {
        public TimePerfVer2Config()
        {
            // Disabled by default; with Enabled false every TimePerformanceVer2 call returns at
            // once.
            Enabled = false;
            EnabledRatingDiag = false;
            // Empty by default, which means no parent matches a prefix and nothing is measured
            // even when enabled.
            KeyTimeGates = new Dictionary<string, uint>();
            // Two minutes after start no warnings are written, avoiding startup slowness being
            // reported.
            StartDelay = new TimeSpan(0, 2, 0); // 2 min
        }

        /// <summary>
        /// Jestli se bude pouzivat TimePerformanceVer2 k uzahrazeni a mereni casu operaci pote je zapsat do logu.
        /// </summary>
        public bool Enabled { set; get; }

        /// <summary>
        /// Jestli se bude pouzivat TimePerformanceVer2 k mereni casu Rating operaci.
        /// </summary>
        public bool EnabledRatingDiag { set; get; }

        /// <summary>
        /// Definice casove brany v ms jako <Tcp request path, timeGate ms>
        /// Jestlize se tato brana prekroci ve vysledku ze diagnostiky, tato info budou zapsana kromme klasicke diag ve Warning levelu.
        /// Tcp request path = nazev Tcp operace + InstanceId. Pokud je definice Tcp request path pouze s nazvem operace, InstanceId se automaticky pridava tz. pro jeden nazev operace muze byt nastaveno nekolik diag casovych bran.
        /// </summary>
        public Dictionary<string, uint> KeyTimeGates { set; get; }

        /// <summary>
        /// Jedna se o zpozdeni od startu serveru, po ktere se vysledky TimePerformanceVer2.StopWholeParent jeste nezapisuji.
        /// Teprve pak se kontroluje, jestli nebyl prekrocen cas v KeyTimeGates na konci te operace.
        /// </summary>
        public TimeSpan StartDelay { set; get; }
    }
}
