/*
 * Red LED mode: off, on, or per module setting, coded 0 to 2.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public enum PiranhaRedLedsMode
    {
        Off = 0,
        On = 1,
        AccordingModuleSetting = 2
    }
}
