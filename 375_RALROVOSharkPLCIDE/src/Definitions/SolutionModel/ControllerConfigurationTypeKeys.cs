/*
 * Lists the string keys naming controller configuration parameter sets: emulator, generic, Shark,
 * Winruntime, and Freertos in full and limited form.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class ControllerConfigurationTypeKeys
    {
        public const string EmulatorParameters = "config.param.Emulator";
        public const string GenericParameters = "config.param.Generic";
        public const string SharkParameters = "config.param.Shark";
        public const string WinRuntimeParameters = "config.param.Winruntime";
        public const string FreertosRuntimeParameters = "config.param.Freertos";
        public const string FreertosRuntimeLimitedParameters = "config.param.FreertosLimited";
    }
}
