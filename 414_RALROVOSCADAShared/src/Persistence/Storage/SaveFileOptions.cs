/*
 * Options for SaveFileAsync. When the struct is left at its default, every nullable field is null,
 * Author is null and Mode holds its zero value.
 */
using System;
using RALROVO.SCADA.ProjectStorage.Shared;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    public struct SaveFileOptions
    {
        public SaveFileMode Mode;
        public DateTime? LastChange;
        public string Author;
        public FilePacker? Packer;
        public FilePackerAlg? PackerAlg;
        public TimeSpan? Timeout;//general option

        //for file-based storage (xml or zip):
        public VacuumParams VacuumParams;
    }
}
