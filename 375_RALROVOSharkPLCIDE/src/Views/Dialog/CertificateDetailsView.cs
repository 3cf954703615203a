/*
 * View model for a certificate detail pane. The constructor publishes the certificates as Assets,
 * then selects the first certificate and its first property. Each setter goes through
 * ChangeProperty so bindings are notified.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.Certificates;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class CertificateDetailsView : ViewModelBase, IAssetDetails
    {
        Certificate m_SelectedItem;
        CertificateProperty m_SelectedProperty;
        IEnumerable<IX509Asset> m_Assets;

        public Certificate SelectedItem
        {
            get => m_SelectedItem;

            set
            {
                ChangeProperty(ref m_SelectedItem, value);
            }
        }

        public CertificateProperty SelectedProperty
        {
            get => m_SelectedProperty;

            set
            {
                ChangeProperty(ref m_SelectedProperty, value);
            }
        }

        public IEnumerable<IX509Asset> Assets
        {
            get => m_Assets;

            set
            {
                ChangeProperty(ref m_Assets, value);
            }
        }

        public CertificateDetailsView(IEnumerable<Certificate> assets)
        {
            Assets = assets;

            // First throws InvalidOperationException on an empty sequence, so at least one
            // certificate is required; SelectedProperty is null when that certificate has no
            // properties.
            SelectedItem = assets.First();
            SelectedProperty = SelectedItem.Properties.FirstOrDefault();
        }
    }
}
