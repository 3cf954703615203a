/*
 * Exposes a readable and writable Guid identifier for data objects.
 */
using System;

namespace RALROVO.NotificationLibrary.Shared.Data
{
    public interface IDataWithId
    {
        Guid Id { get; set; }
    }
}
