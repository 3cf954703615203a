/*
 * Value type that bundles an ElementType with its TpgSpecs and an array of EnumSpecs strings.
 */
using RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SscpNative;

namespace RALROVO.SharkPLC.IDE.Definitions.Task
{
    struct WellKnownTypeDescription
    {
        public ElementType ElementType;

        public TpgSpecs TpgSpecs;

        public string[] EnumSpecs;

    }
}
