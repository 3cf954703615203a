/*
 * Unsigned 32-bit codes for three button kinds: icon, image, text.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK;

public enum ButtonType : uint
{
    Icon = 0,
    Image = 1,
    Text = 2
}
