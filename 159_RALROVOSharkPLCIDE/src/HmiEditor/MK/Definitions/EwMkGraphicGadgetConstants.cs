/*
 * Defines one compile-time integer constant, GRID_SIZE, with the value 15.
 */
namespace RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions
{
    public static class EwMkGraphicGadgetConstants
    {
        public const int GRID_SIZE = 15;
    }
}
