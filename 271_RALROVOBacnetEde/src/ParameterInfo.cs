/*
 * Describes one record column: its id, whether records must supply it, and alternative header
 * spellings that map to it.
 */
using System.Collections.Generic;

namespace RALROVO.Bacnet.Ede
{
    public class ParameterInfo
    {
        public string Id { get; private set; }

        public bool IsMandatory { get; private set; }

        public IEnumerable<string> IdEquivalents { get; private set; }

        /// <summary>
        /// With no equivalents given, params makes IdEquivalents an empty array, not null.
        /// </summary>
        public ParameterInfo(string id, bool isMandatory, params string[] idEquivalents)
        {
            this.Id = id;
            this.IsMandatory = isMandatory;
            this.IdEquivalents = idEquivalents;
        }
    }
}
