/*
 * Looks up a Licence record by key in a fixed in-memory table, and returns one shared placeholder
 * Licence named "Unknown" when the key is not in the table.
 */
using System.Collections.Generic;
using WpfSetup.Model;

namespace WpfSetup.Controller
{
    public static class LicenceFormaterController
    {
        #region Private static Fields
        /// <summary>
        /// This one instance is returned for every key missing from _licences, so the same object
        /// reaches callers on each miss; its third constructor argument is empty, unlike the table
        /// entries.
        /// </summary>
        private static readonly Licence UnknownLicence = new Licence("Unknown", "Unknown licence file", "");
        #endregion

        #region Private Fields

        /// <summary>
        /// Each key repeats the first constructor argument of its entry, and lookups use the
        /// default case-sensitive string comparer.
        /// </summary>
        private static readonly Dictionary<string, Licence> _licences = new Dictionary<string, Licence>
            {
              {"ZalnofenAlarmServer", new Licence("ZalnofenAlarmServer", "Zalnofen Alarm Server", "MBALS")},
              {"ZalnofenSCADAServer", new Licence("ZalnofenSCADAServer", "Zalnofen SCADA Server", "MBSCS")},
              {"JalmeDor DB Server", new Licence("JalmeDor DB Server", "JalmeDor DB Server", "RCWDB")},
              
            };

        public static Licence GetLicenceByKey(string key)
        {            
            Licence licence;

            // Dictionary.TryGetValue throws ArgumentNullException for a null key, so a null key
            // does not fall through to UnknownLicence.
            bool containsKey = _licences.TryGetValue(key, out licence);

            if (containsKey)
            {
                return licence;
            }
            else
            {
                return UnknownLicence;
            }
        }
        #endregion
    }
}
