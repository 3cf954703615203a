/*
 * Lists prototype actions; the list starts empty rather than null.
 */
using System.Collections.Generic;
using RALROVO.NotificationLibrary.Shared.Prototype;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class PrototypeActionsGetResponse
    {
        public List<PrototypeActions> Prototypes { get; set; }

        public PrototypeActionsGetResponse()
        {
            Prototypes = new List<PrototypeActions>();
        }
    }
}
