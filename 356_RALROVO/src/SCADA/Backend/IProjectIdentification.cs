/*
 * Read-only contract exposing a project's Guid id, name and domain string.
 */
using System;

namespace RALROVO.SCADA.Backend
{
    public interface IProjectIdentification
    {
        Guid Id { get; }
        string Name { get; }
        string Domain { get; }
    }
}
