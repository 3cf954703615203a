/*
 * Declares a serializable contract whose implementers expose a settable Guid DataId.
 */
using System;

using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.SCADA.Modules.Schemas.Occurrences
{
    public interface IDataOccurrence: IRalrovoSerializable
    {
        Guid DataId { get; set;}

    }
}
