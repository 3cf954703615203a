/*
 * Dialog logic that carries an exception for display; its Boolean result is set to true and marked
 * available at construction, before any display.
 */
using System;
using System.Windows;
using RALROVO.ApplicationModel.View.Dialog;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class UnhandledExceptionDialog : DialogLogicBase<Boolean>
    {
        public Exception Exception { get; private set; }                        
        public UnhandledExceptionDialog(Exception exc)
        {
            Result = true;
            Exception = exc;            
            HasResult = true;
        }
    }
}
