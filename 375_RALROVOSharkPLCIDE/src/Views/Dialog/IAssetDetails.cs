/*
 * Holds a settable sequence of X.509 assets whose details are presented.
 */
using RALROVO.SharkPLC.IDE.Definitions.Certificates;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public interface IAssetDetails
    {
        IEnumerable<IX509Asset> Assets { get; set; }
    }
}
