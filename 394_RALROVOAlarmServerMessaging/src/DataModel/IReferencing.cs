/*
 * Exposes a model's serializable references and whether they still need resolving.
 */
using System.Collections.Generic;
using RALROVO.DataModel;

namespace RALROVO.AlarmServer.Messaging.DataModel
{
    interface IReferencing
    {
        IEnumerable<SerializableReference> References { get; }
        bool NeedsResolving { get; }
    }
}
