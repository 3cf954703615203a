/*
 * Unsigned 32-bit codes for pin kinds: none, text or variable.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK;

public enum PinType : uint
{
    None = 0,
    Text = 1,
    Variable = 2
}
