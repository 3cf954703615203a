/*
 * Holds Byte version constants, one per executable image section kind; because they are const,
 * their values are compiled into every assembly that references them.
 */
using System;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class DeployDefinitionsInt
    {
        public const Byte ExecutableImagePlatformIOSectionVersion = 5;
        public const Byte ExecutableImageI2CChannelSectionVersion = 1;
        public const Byte ExecutableImageOneWireChannelSectionVersion = 1;
        public const Byte ExecutableImageSPIChannelSectionVersion = 1;
        public const Byte ExecutableImageGPIOChannelSectionVersion = 1;
    }
}
