/*
 * Extends INotifyDataErrorInfo with WPF validation errors kept per property path and a handler for
 * binding error events.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Controls.Validation
{
    public interface IBindingNotifyDataErrorInfo : INotifyDataErrorInfo
    {
        Dictionary<string, ICollection<ValidationError>>  ValidationErrors { get; }
        void HandleErrorEvent(ValidationErrorEventArgs args, string path);
    }
}
