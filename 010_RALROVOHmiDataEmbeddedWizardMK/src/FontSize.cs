/*
 * Unsigned 32-bit codes for four text sizes, from title to caption.
 */
namespace RALROVO.HmiData.EmbeddedWizard.MK;

public enum FontSize : uint
{
    Title = 0,
    Header = 1,
    Body = 2,
    Caption = 3
}
