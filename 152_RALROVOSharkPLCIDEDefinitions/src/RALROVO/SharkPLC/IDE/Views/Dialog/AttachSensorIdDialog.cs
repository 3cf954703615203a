/*
 * Dialog logic with a bool result, opened by the AttachSensorId command; it declares only an empty
 * constructor and adds no behavior.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class AttachSensorIdDialog: DialogLogicBase<bool>, ILocallyCommandable, ICommandable
    {
        public AttachSensorIdDialog()
        {
            
        }
        
    }
}
