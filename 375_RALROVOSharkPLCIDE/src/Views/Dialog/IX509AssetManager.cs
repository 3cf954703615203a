/*
 * View-model contract for managing X.509 assets. It keeps an observable asset list, parses input
 * through its parser, reports whether anything changed, and writes the assets to a memory stream
 * for a certificate store target.
 */
using RALROVO.ApplicationModel;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.IDE.Definitions.Certificates;
using RALROVO.SharkPLC.IDE.Definitions.X509;
using System.Collections;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public interface IX509AssetManager : IViewModel
    {
        IObservableList<IX509Asset> Assets { get; }

        IX509AssetParser Parser { get; }

        string Content { get; }

        string CertStoreTarget { get; }

        string TargetUserFriendly { get; }

        bool HasChange { get; }

        void UpdateAssets(IEnumerable<IX509Asset> assets, X509AssetOrigin origin, ActionMediator.ActionContext context = null, bool isValidating = false);
        System.IO.MemoryStream StreamAssets();
    }
}
