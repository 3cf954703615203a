/*
 * Wi-Fi security modes with fixed values 0 to 3, from open through WEP and WPA to WPA2 personal.
 */
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public enum WifiSecurityType
    {
        Open        = 0,
        Wep         = 1,
        WpaPersonal = 2,
        Wpa2Personal = 3
    }
}
