/*
 * Declares the outcome of checking an item: not applicable, success, warning or error. The
 * implicit values rise from 0 to 3 in that order, so any numeric comparison of results depends on
 * this order.
 */
using System.Net.NetworkInformation;
using RALROVO.ApplicationModel.Views;
using RALROVO.ApplicationModel.Views.SolutionTree;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.View;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public enum CheckItemValidationResult
    {
        NotApplicable,
        Success,
        Warning,
        Error
    }
    
}
