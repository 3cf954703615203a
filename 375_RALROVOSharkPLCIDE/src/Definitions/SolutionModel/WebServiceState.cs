/*
 * Web service modes as bit flags: Http, Https and Redirect are single bits (1, 2, 4), and the
 * combined members OR them; for example, Https_WithRedirect = 2 | 4 = 6.
 */
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public enum WebServiceState
    {
        Disabled            = 0,
        Http                = 1,
        Https               = 2,
        Redirect            = 4,
        Http_Https          = Http | Https,
        Https_WithRedirect  = Https | Redirect
    }
}
