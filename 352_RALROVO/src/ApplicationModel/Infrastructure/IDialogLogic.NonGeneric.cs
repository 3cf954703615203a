using System;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// The logic behind a dialog (shown by the dialog window; disposing it closes the dialog).
    /// </summary>
    public interface IDialogLogic : IDisposable
    {
    }
}
