using System;

namespace RALROVO.Core.Extensibility
{
    /// <summary>
    /// Common dialog contract.
    /// </summary>
    public interface ICommonDialog
    {
        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <returns>True if dialog reports positive result; otherwise false.</returns>
        Nullable<bool> ShowDialog();
    }
}
