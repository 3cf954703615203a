/*
 * Lists prototype graphs; the list starts empty rather than null.
 */
using System.Collections.Generic;
using RALROVO.NotificationLibrary.Shared.Prototype;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class PrototypeGraphGetResponse
    {
        public List<PrototypeGraph> Prototypes { get; set; }

        public PrototypeGraphGetResponse()
        {
            Prototypes = new List<PrototypeGraph>();
        }
    }
}
