/*
 * Carries the inputs for one device-definition import in a single object: the cancellation token,
 * the target document item, the file name and the field delimiter. The constructor sets all four,
 * and each remains publicly settable afterwards.
 */
using System.Threading;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks.Zalrator
{
    public class ImportDeviceDefinitionParams
    {
        public CancellationToken CancellationToken { get; set; }

        public char Delimiter { get; set; }

        public Item Device { get; set; }

        public string FileName { get; set; }

        public ImportDeviceDefinitionParams(CancellationToken token, Item device, string fileName, char delimiter)
        {
            CancellationToken = token;
            Delimiter = delimiter;
            Device = device;
            FileName = fileName;
        }
    }
}
