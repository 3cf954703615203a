/*
 * Declares and exports four routed commands for certificate management, with the certificates
 * class itself as the owner type and names under a HwTools prefix. With no access modifier the
 * class is internal.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
	static class ManageCertificatesCommands
	{
		[Export]
		public static readonly RoutedCommand DownloadFromUrl = new RoutedCommand("RALROVO.SharkPLC.IDE.HwTools.ManageCertificatesCommands.DownloadFromUrl", typeof(ManageCertificatesCommands));

		[Export]
		public static readonly RoutedCommand UploadCertificates = new RoutedCommand("RALROVO.SharkPLC.IDE.HwTools.ManageCertificatesCommands.UploadCertificates", typeof(ManageCertificatesCommands));

		[Export]
		public static readonly RoutedCommand DownloadCertificates = new RoutedCommand("RALROVO.SharkPLC.IDE.HwTools.ManageCertificatesCommands.DownloadCertificates", typeof(ManageCertificatesCommands));


		[Export]
		public static readonly RoutedCommand InspectAsset = new RoutedCommand("RALROVO.SharkPLC.IDE.HwTools.ManageCertificatesCommands.InspectAsset", typeof(ManageCertificatesCommands));
	}
}
