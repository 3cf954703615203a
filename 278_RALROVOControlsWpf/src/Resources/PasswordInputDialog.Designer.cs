namespace RALROVO.Controls.Wpf.Resources
{
	// In this class resources are exposed as static read-only strings.
    static partial class PasswordInputDialog
    {
		public static readonly string Title = "Enter Password";
		public static readonly string Label = "_Label:";
    }
}
