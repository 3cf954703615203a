/*
 * Holds DomainProjectsUserRights entries in a list that starts empty, so callers can add entries
 * without a null check.
 */
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.Data
{
    public class DomainProjectsRightTable
    {
        /// <summary>
        /// Only this class can replace the list, but callers can still change its contents.
        /// </summary>
        public List<DomainProjectsUserRights> Items { get; private set; }
        public DomainProjectsRightTable()
        {
            this.Items = new List<DomainProjectsUserRights>();
        }
    }
}
