using System.Collections.Generic;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Bacnet;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Utils;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// BACnet is offered as a communication protocol that runs together with the UDP link protocol.
    /// </summary>
    public class BacnetProtocol : Protocol
    {
        /// <summary>
        /// Single shared instance; menu predicates and device parameters compare protocols against
        /// this key by equality.
        /// </summary>
        public static readonly Protocol Key = new BacnetProtocol();

        private Protocol[] m_SupportedCoProtocols = { UdpLinkProtocol.Key };

        public override string Kind => "communication";

        public override string Name => "BACnet";

        public override IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols;

        /// <summary>
        /// Currently accepts exactly the data types the base protocol accepts; kept as an override
        /// point for BACnet-specific rules.
        /// </summary>
        public override bool IsSupportedDataType(LibraryElement type)
        {
            return base.IsSupportedDataType(type);
        }

        /// <summary>
        /// (written from its callers: the data point's value-type choices and the deploy's check of the
        /// chosen one; the schedule export takes the first): the BACnet value tags a value of the ST type can be
        /// exchanged as, the type's natural one first; none for a type that isn't elementary. Chosen: BOOL as
        /// enumerated (a binary object's value), boolean or unsigned; the integers as signed or unsigned (the
        /// type's own sign first) or enumerated; the bit strings as bit string, unsigned or enumerated; REAL and
        /// LREAL as real and double (the type's own width first); DATE as date and TOD as time.
        /// </summary>
        public static IEnumerable<BacnetTag> GetValueTypesForDataType(LibraryElement type)
        {
            switch (type?.TryToGetElementaryType(false)?.Type)
            {
                case ElementaryType.Kind.BOOL:
                    return new[] { BacnetTag.Enumerated, BacnetTag.BoolApl, BacnetTag.Uint };
                case ElementaryType.Kind.SINT: case ElementaryType.Kind.INT: case ElementaryType.Kind.DINT: case ElementaryType.Kind.LINT:
                    return new[] { BacnetTag.Sint, BacnetTag.Uint, BacnetTag.Enumerated };
                case ElementaryType.Kind.USINT: case ElementaryType.Kind.UINT: case ElementaryType.Kind.UDINT: case ElementaryType.Kind.ULINT:
                    return new[] { BacnetTag.Uint, BacnetTag.Sint, BacnetTag.Enumerated };
                case ElementaryType.Kind.BYTE: case ElementaryType.Kind.WORD: case ElementaryType.Kind.DWORD: case ElementaryType.Kind.LWORD:
                    return new[] { BacnetTag.BitString, BacnetTag.Uint, BacnetTag.Enumerated };
                case ElementaryType.Kind.REAL:
                    return new[] { BacnetTag.Real, BacnetTag.Double };
                case ElementaryType.Kind.LREAL:
                    return new[] { BacnetTag.Double, BacnetTag.Real };
                case ElementaryType.Kind.DATE:
                    return new[] { BacnetTag.Date };
                case ElementaryType.Kind.TOD:
                    return new[] { BacnetTag.Time };
                default:
                    return new BacnetTag[0];
            }
        }
    }
}
