/*
 * Plain storage record pairing a controller key with group and graph ids and versions and a string
 * payload.
 */
using System;


namespace RALROVO.NotificationLibrary.Shared.Store {
    public class StoreActionControllerData {
       
        public string ControllerKey { get; set; }
        public Guid GroupId { get; set; }
        public string GroupVersion { get; set; }
        public Guid GraphId { get; set; }
        public string GraphVersion { get; set; }
        public string Data { get; set; }
    }

}
