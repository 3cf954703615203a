using RALROVO.Core.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    /// <remarks>
    /// An empty instance returns the whole list of known projects without any detail nor rights.
    /// A null-valued filter is ignored.
    /// Filters are evaluation before view data composition.
    /// </remarks>
    public class ReadProjectsViewOutputFilter
    {
        /// <summary>
        /// The Return* flags choose which parts of each project are included. All false gives the
        /// bare list.
        /// </summary>
        public bool ReturnDetailsForScada;
        public bool ReturnProjectOwner;
        public bool ReturnProjectRights;
        public bool ReturnEffectivePermissions;
        public bool ReturnProjectLocation;

        /// <summary>
        /// Filter fields that are null are skipped. Bool? and Guid? make "not set" distinct from
        /// false and Guid.Empty.
        /// </summary>
        public List<Guid> FilterByProjectIds;
        public Boolean? FilterByProjectEnable;
        public ProjectMessageOwner FilterByOwnerAccess;
        public String FilterByScadaServerExecId;
        public String FilterByProjectStorageId;
        public Guid? FilterByDomainId;
    }

    /// <summary>
    /// The request uses the filter fields without adding any of its own.
    /// </summary>
    public class ReadProjectsViewInput : ReadProjectsViewOutputFilter
    {
        
    }
}
