/*
 * Shows a set of X509 assets in a details view chosen by their kind, and keeps that view's
 * selection in step with the tree controls. SetAssets picks a certificate view when any
 * Certificate is present and a key view otherwise, reusing the current View if it is already that
 * kind, and makes it the DataContext. The selection handlers act only when the view shows
 * certificates.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RALROVO.SharkPLC.IDE.Definitions.Certificates;
using RALROVO.SharkPLC.IDE.Definitions.X509;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Resources
{
    public partial class AssetInspector
    {
        private IEncodingStrategy m_Encoding;

        public AssetInspector(IEnumerable<IX509Asset> assets, IEncodingStrategy strategy)
        {
            // Stored before SetAssets runs, because a new key view needs the encoding strategy.
            m_Encoding = strategy;
            InitializeComponent();
            SetAssets(assets);
        }

        public IAssetDetails View { get; set; }

        public void SetAssets(IEnumerable<IX509Asset> assets)
        {
            var certificates = assets.OfType<Certificate>().ToList();
            if(certificates.Count > 0)
            {
                if(View is CertificateDetailsView crt) crt.Assets = certificates;
                else View = new CertificateDetailsView(certificates);
            }
            else
            {
                var keys = assets.OfType<Key>();
                if(View is KeyDetailsView key) key.Assets = keys;
                else View = new KeyDetailsView(keys, m_Encoding);
            }
            DataContext = View;
        }

        private void CertificateView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if(!(View is CertificateDetailsView vw) || !(e.NewValue is Certificate crt)) return;
            vw.SelectedItem = crt;
            // Selecting a certificate also selects its first property, or null when it has none.
            vw.SelectedProperty = crt.Properties.FirstOrDefault();
        }

        private void PropertyView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!(View is CertificateDetailsView vw) || !(e.NewValue is CertificateProperty prp)) return;
            vw.SelectedProperty = prp;
        }
    }
}
