namespace Resources.Dialogs
{
    /// <summary>
    /// Interaction logic for DialogAttachHwCapabilities.xaml
    /// </summary>
    public partial class DialogAttachHwCapabilities
    {
    }
}
