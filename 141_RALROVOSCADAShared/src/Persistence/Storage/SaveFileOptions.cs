/*
 * Groups the settings that a file save takes, with mode, author and vacuum parameters always
 * present and the rest nullable.
 */
using RALROVO.SCADA.ProjectStorage.Shared;
using System;
namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    public struct SaveFileOptions
    {
        public SaveFileMode Mode;
        public DateTime? LastChange;
        public string Author;
        /// <summary>
        /// Packer and PackerAlg are separate nullables, so either can be left unset on its own.
        /// </summary>
        public FilePacker? Packer;
        public FilePackerAlg? PackerAlg;
        public TimeSpan? Timeout;
        public VacuumParams VacuumParams;
    }
}
