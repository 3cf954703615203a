using System.Linq;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Bacnet;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public partial class BacnetCoreFBExporter
    {
        /// <summary>
        /// (this half of the class never came; written from its caller): the BACnet tag and the image's
        /// target type of a scheduler's output ($out$): the tag is the type's natural BACnet value type
        /// (BacnetProtocol.GetValueTypesForDataType); false for a type with none.
        /// </summary>
        static bool TryGetTpgType(ElementaryType type, out BacnetTag tag, out StTargetType targetType)
        {
            var tags = BacnetProtocol.GetValueTypesForDataType(type).ToArray();
            tag = tags.FirstOrDefault();
            targetType = tags.Length > 0 ? type.GetStTargetType(false) : StTargetType.NotAvailable;
            return tags.Length > 0;
        }
    }
}
