/*
 * Carries the inputs for importing a device definition: a cancellation token, the target device
 * item, the file name and the character that separates fields.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using System.Threading;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks.SimpleParser
{
    public class ImportDeviceDefinitionParams
    {
        public CancellationToken CancellationToken { get; set; }
        public char Delimiter { get; set; }
        public Item Device { get; set; }
        public string FileName { get; set; }

        /// <summary>
        /// Sets all four properties; each can still be changed afterwards.
        /// </summary>
        public ImportDeviceDefinitionParams(CancellationToken token, Item device, string fileName, char delimiter)
        {
            CancellationToken = token;
            Delimiter = delimiter;
            Device = device;
            FileName = fileName;
        }
    }
}
