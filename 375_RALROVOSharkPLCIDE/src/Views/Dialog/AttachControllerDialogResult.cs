/*
 * Holds the data gathered while attaching to a controller, such as the search and connection
 * settings, the controllers found and the hardware capabilities read back. It builds on the
 * controller item kept by the base class.
 */
namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	using System.Collections.Generic;
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using RALROVO.Drivers.SscpParser;
	using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
	using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

	public class AttachControllerDialogResult : ControllerOperationResultBase
	{
		/// <summary>
		/// Gets or sets Broadcast
		/// </summary>
		public bool Broadcast { get; set; }

		public byte StartAddress { get; set; }

		public byte EndAddress { get; set; }

		public IEnumerable<PlcBasicInfo> FoundControllers { get; set; }

		public PlcBasicInfo SelectedController { get; set; }

		public bool DownloadConfig { get; set; }

		public string Host { get; set; }

		public int Port { get; set; }


		public string Username { get; set; }

		public string Password { get; set; }

		public long SerialNumber { get; set; }

		public IControllerPlatform Platform { get; set; }

		/// <summary>
		/// Gets or sets DownloadHwCapsStatus
		/// </summary>
		public ErrorCodes DownloadHwCapsStatus { get; set; }

		/// <summary>
		/// Gets or sets RawHwCapabilities
		/// </summary>
		public byte[] RawHwCapabilities { get; set; }

		public AttachControllerDialogResult(Item controller)
			: base(controller)
		{
			if (controller != null)
			{
				// The user name and password are prefilled from the controller's connection
				// parameter group only when a controller item is given. With null, both stay null
				// until the caller sets them.
				var connectionParams = ControllerProperties.ConnectionParamsGroup.Get(controller);

				this.Username = ConnectionParametersGroup.User.Get(connectionParams);
				this.Password = ConnectionParametersGroup.Password.Get(connectionParams);
			}

		}
	}

}
