/*
 * Names the three buttons that OnButtonPressedDelegate reports as pressed.
 */
namespace RALROVO.AlvoTix.Touchscreen
{
    public enum ButtonType { Plus, Minus ,INIT};
}
