/*
 * Stored payload for one controller key, tied to a group and graph by id and version.
 */
using System;

namespace RALROVO.NotificationLibrary.Shared.Store
{
    public class StoreActionControllerData
    {
        public string ControllerKey { get; set; }

        public Guid GroupId { get; set; }
        public string GroupVersion { get; set; }
        public Guid GraphId { get; set; }
        public string GraphVersion { get; set; }

        public string Data { get; set; }
    }
}
