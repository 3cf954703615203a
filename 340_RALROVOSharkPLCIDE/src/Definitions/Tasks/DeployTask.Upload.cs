/*
 * Runs the upload stage of deployment. A top-level task builds per-device child bundles and runs
 * them strictly in turn, each tracked, started and joined before the next: initialize, controller
 * non-image parts, controller image, finish for controllers, terminals, save, finish for all. It
 * folds their error flags into one flag that becomes the task's result. The controller image step
 * serializes the compiled image, checks it against the controller's reported variable and
 * program-size limits, sends it and asks the controller to accept it. Terminals upload through
 * whichever registered uploader supports their connection protocol.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	/// <summary>
	/// Tasks for 'Deploy' activity.
	/// </summary>
	public static partial class DeployTask
	{
		/// <summary>
		/// Task 'DeployUploadTerminalImageFinished'.
		/// </summary>
		[Task("DeployUploadTerminalImageFinished", "RALROVO.SharkPLC.IDE.Definitions.UploadTerminalImage", "RALROVO.SharkPLC.IDE.Definitions.UploadTerminalSingle", 72, @"C:\agent\_work\115\s\CaldelioIDE\RALROVO.SharkPLC.IDE.BuildEngine\Definitions\Tasks\DeployTask.Terminal.Upload.cs")]
		private static void UploadTerminalImageFinishedImpl(TerminalDeployAndUploadTaskParameters param)
		{
			// If no protocol is set, or no uploader supports it, the method returns without
			// setting an operation result or deleting local directories.
			TerminalConnectionParameters cp = TerminalProperties.ConnectionParameters.Get(param.Device);
			Protocol termProtocol = TerminalConnectionParameters.ConnectionTypeProperty.Get(cp);
			if (termProtocol != null)
			{
				// Matching is by protocol Name; when several uploaders list the same co-protocol,
				// the first one wins.
				var uploader = DevicePrototypeFactory.Current.ProtocolUploaders.FirstOrDefault(x => x.SupportedCoProtocols.Any(y => y.Name == termProtocol.Name));
				if (uploader != null)
				{
					// UploadFiles holds groups of files that are flattened into one array. A null
					// DeleteRemoteDirectories stays null rather than becoming an empty array.
					var uploadFileParameters = new UploadFileParameters
					{
						Device = param.Device,
						Files = param.UploadFiles.SelectMany(x => x).ToArray(),
						RestartAfterUpload = param.RestartRequired,
						DeleteDirectoryIds = param.DeleteRemoteDirectories != null ? param.DeleteRemoteDirectories.ToArray() : null,
						CT = param.CancellationToken
					};
					var result = uploader.UploadFiles(uploadFileParameters);
					DeployTaskUploadHmi.ProcessResultCode(param, result);
					// Local directories are deleted whatever result code came back. The list is
					// indexed directly, so it must not be null.
					for (int i = 0; i < param.DeleteLocalDirectories.Count; i++)
					{
						RALROVO.Core.Utility.FileAccessLock.DeleteDirectory(new System.IO.DirectoryInfo(param.DeleteLocalDirectories[i]));
					}

					// Only ErrorCodes.NoError counts as success; any other code marks the task
					// Failure.
					TaskInstance.Current.OperationResult = result == ErrorCodes.NoError ? TaskOperationResult.Success : TaskOperationResult.Failure;
				}
			}
		}

		/// <summary>
		/// Task 'RALROVO.SharkPLC.IDE.Definitions.UploadAllDevicesTask'.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.UploadAllDevicesTask", 135, @"C:\agent\_work\115\s\CaldelioIDE\RALROVO.SharkPLC.IDE.BuildEngine\Definitions\Tasks\DeployTask.Upload.cs")]
		private static void UploadAllDevicesTaskImpl(UploadTaskParameters[] param)
		{
			// The parent bundle's parameters supply the cancellation token for the finishing
			// bundles and the full parameter set for the save bundle.
			var tbp = TaskInstance.Current.ParentBundle.Parameters;
			// The flag starts true and is only ever lowered, so one failing stage makes the
			// overall result Failure even though later stages still run.
			var didsucceed = true;
			// Only controllers and terminals are initialized. ToArray builds every bundle before
			// the first one starts, and Join makes each run finish before the next begins.
			foreach (var itm in param.Where(itm => itm.Device.IsItem("controller") || itm.Device.IsItem("terminal")).Select(itm => UploadDeviceIntializeTaskBundle.Build(itm)).ToArray())
			{
				TaskInstance.Current.OperationStatus = SH.Format(GT._("Upload initialize for {0}"), ItemProperties.NameProperty.Get(itm.Parameters.Device));
				TaskInstance.Current.ParentBundle.TrackOtherBundle(itm);
				itm.Start();
				itm.Join();
				didsucceed &= itm.Parameters.ContainsError == false;
			}

			// Runs only for controllers that initialized without error and whose deploy platforms
			// have a non-program platform selected. Errors here do not lower the flag.
			foreach (var itm in param.Where(itm => itm.ContainsError == false && itm is ControllerUploadTaskParameters && itm.DeployPlatforms.IsSelectedNonProgramPlatform).Select(itm => UploadControllerNonImageTaskBundle.Build(itm)).ToArray())
			{
				TaskInstance.Current.OperationStatus = GT._("Uploading non-image parts");
				TaskInstance.Current.ParentBundle.TrackOtherBundle(itm);
				itm.Start();
				itm.Join();
			}

			// Image upload runs only where the "program" platform is selected; a missing key
			// counts as not selected.
			var uploadTaskBundles = param.Where(itm => itm.ContainsError == false && itm is ControllerUploadTaskParameters && itm.DeployPlatforms.TryGetValue("program", false)).Select(itm => UploadControllerTaskBundle.Build(itm)).ToArray();
			List<ControllerUploadTaskParameters> tbparray = new List<ControllerUploadTaskParameters>();
			foreach (var itm in uploadTaskBundles)
			{
				TaskInstance.Current.OperationStatus = GT._("Uploading image");
				TaskInstance.Current.ParentBundle.TrackOtherBundle(itm);
				itm.Start();
				itm.Join();
				// Parameters of every uploaded controller are collected, failed ones included, and
				// passed to the controllers' finishing bundle.
				tbparray.Add(itm.Parameters as ControllerUploadTaskParameters);
				didsucceed &= itm.Parameters.ContainsError == false;
			}

			// The upload-finished event is published with both arrays null.
			EventExtensions.Publish(Events.BuildEvents.UploadFinishedEvent, new Tuple<Item[], bool[]>(null, null));
			var bundle = UploadImageFinishedForAllControllersTaskBundle.Build(new TaskBundleParameters(tbp.CancellationToken), tbparray.ToArray());
			TaskInstance.Current.OperationStatus = GT._("Finishing deploy");
			TaskInstance.Current.ParentBundle.TrackOtherBundle(bundle);
			bundle.Start();
			bundle.Join();

			// Any finishing result other than Success lowers the flag.
			if (bundle.OperationResult != TaskOperationResult.Success)
			{
				didsucceed = false;
			}

			// Terminals whose protocol is null or named "None" are skipped and do not affect the
			// flag.
			var servicesTaskBundles = param.Where(itm => itm.ContainsError == false && itm is TerminalDeployAndUploadTaskParameters).Select(itm => UploadTerminalSingleBundle.Build(itm as TerminalDeployAndUploadTaskParameters)).ToArray();
			foreach (var itm in servicesTaskBundles)
			{
				TerminalConnectionParameters cp = TerminalProperties.ConnectionParameters.Get(itm.Parameters.Device);
				Protocol termProtocol = TerminalConnectionParameters.ConnectionTypeProperty.Get(cp);
				if (termProtocol != null && termProtocol.Name != "None")
				{
					TaskInstance.Current.OperationStatus = GT._("Uploading terminal");
					TaskInstance.Current.ParentBundle.TrackOtherBundle(itm);
					itm.Start();
					itm.Join();
					didsucceed &= itm.Parameters.ContainsError == false;
				}
			}

			// Saving runs only if every earlier stage succeeded. Only a Failure result from the
			// save lowers the flag; other non-success results do not.
			if (didsucceed)
			{
				var postTaskBundle = SaveTask.Bundle.Build(tbp, param.Where(x => x is ControllerUploadTaskParameters).Select(x => x.Device).ToArray());
				TaskInstance.Current.ParentBundle.TrackOtherBundle(postTaskBundle);
				postTaskBundle.Start();
				postTaskBundle.Join();
				didsucceed &= postTaskBundle.OperationResult != TaskOperationResult.Failure;
			}

			// The final finishing bundle runs whether or not the earlier stages succeeded, and it
			// receives the full parameter array.
			var uploadAllTaskBundle = UploadImageFinishedForAllTaskBundle.Build(new TaskBundleParameters(tbp.CancellationToken), param);
			TaskInstance.Current.OperationStatus = GT._("Finishing deploy");
			TaskInstance.Current.ParentBundle.TrackOtherBundle(uploadAllTaskBundle);
			uploadAllTaskBundle.Start();
			uploadAllTaskBundle.Join();

			if (bundle.OperationResult != TaskOperationResult.Success)
			{
				didsucceed = false;
			}

			// Tracking of the child bundles is cleared before the final result is set.
			TaskInstance.Current.ParentBundle.TrackOtherBundle(null);
			if (didsucceed)
			{
				TaskInstance.Current.OperationResult = TaskOperationResult.Success;
			}
			else
			{
				TaskInstance.Current.OperationResult = TaskOperationResult.Failure;
			}
		}

		/// <summary>
		/// Task 'RALROVO.SharkPLC.IDE.Definitions.UploadDeviceInitializeTask'.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.UploadDeviceInitializeTask", 270, @"C:\agent\_work\115\s\CaldelioIDE\RALROVO.SharkPLC.IDE.BuildEngine\Definitions\Tasks\DeployTask.Upload.cs")]
		static void UploadInitializeTaskImpl(UploadTaskParameters param)
		{
			DeployTask.CheckDefaulPlcConnectionCredentials(param.Device);
		}

		/// <summary>
		/// Emits a warning when the controller connection still uses the default user name and password.
		/// </summary>
		public static void CheckDefaulPlcConnectionCredentials(Item controller)
		{
			// Items that are not controllers, such as terminals, return without any check.
			if (!controller.IsItem("controller")) return;
			var connectionParamsGroup = ControllerProperties.ConnectionParamsGroup.Get(controller);
			var user = ConnectionParametersGroup.User.Get(connectionParamsGroup);
			var password = ConnectionParametersGroup.Password.Get(connectionParamsGroup);
			// The static String.Equals returns false for a null user or password instead of
			// throwing. A match only emits a warning, and the upload goes on.
			if (String.Equals("admin", user) && String.Equals("rw", password))
			{
				EmitWarning(controller, new[] { controller }, GT._("Default Username / Password for PLC Connection should be changed for security reasons."));
			}
		}

		/// <summary>
		/// Task 'RALROVO.SharkPLC.IDE.Definitions.UploadController'.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.UploadController", 292, @"C:\agent\_work\115\s\CaldelioIDE\RALROVO.SharkPLC.IDE.BuildEngine\Definitions\Tasks\DeployTask.Upload.cs")]
		static void UploadControllerTaskImpl(UploadTaskParameters param)
		{
		}

		/// <summary>
		/// Task 'RALROVO.SharkPLC.IDE.Definitions.UploadControllerNonImage'.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.UploadControllerNonImage", 297, @"C:\agent\_work\115\s\CaldelioIDE\RALROVO.SharkPLC.IDE.BuildEngine\Definitions\Tasks\DeployTask.Upload.cs")]
		static void UploadControllerNonImageTaskImpl(UploadTaskParameters param)
		{
		}

		/// <summary>
		/// Task 'RALROVO.SharkPLC.IDE.Definitions.UploadImageCheck'.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.UploadImageCheck", "RALROVO.SharkPLC.IDE.Definitions.UploadController", 302, @"C:\agent\_work\115\s\CaldelioIDE\RALROVO.SharkPLC.IDE.BuildEngine\Definitions\Tasks\DeployTask.Upload.cs")]
		static void UploadImageCheckImpl(UploadTaskParameters param)
		{
		}

		/// <summary>
		/// Task 'RALROVO.SharkPLC.IDE.Definitions.UploadImage'.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.UploadImage", "RALROVO.SharkPLC.IDE.Definitions.UploadImageCheck", "RALROVO.SharkPLC.IDE.Definitions.UploadController", 307, @"C:\agent\_work\115\s\CaldelioIDE\RALROVO.SharkPLC.IDE.BuildEngine\Definitions\Tasks\DeployTask.Upload.cs")]
		static void UploadImageImpl(UploadTaskParameters param)
		{
			// An error from an earlier stage stops the image upload before any connection is
			// opened.
			if (param.ContainsError)
			{
				EmitError(param.Device, null, GT._("Setup of executable image incomplete due to errors."));
				return;
			}

			try
			{
				EmitPhase(param.Device, GT._("Uploading image to controller"));
				// The first "deploy" parent supplies the retain flags. If there is none, nothing
				// is sent, yet the session is still closed and "Upload completed" is traced.
				Item deployment = param.Device.Parents("deploy").FirstOrDefault();
				byte login;
				// The login byte is the session handle passed to SendData, AcceptNewImageV3 and
				// Logout.
				var sharkClient = ConnectionParametersGroup.CreateClientAndLogin(param.Device, out login);
				var controller = param as ControllerUploadTaskParameters;
				sharkClient.OperationProgress += ProgressStatus;
				var etherStackCapabilities = ControllerProperties.HwCapabilities.Get(param.Device);
				// With no capabilities, or parameters that are not controller parameters, nothing
				// is sent and no error is set.
				if (etherStackCapabilities != null && controller != null && deployment != null)
				{
					using (MemoryStream msApp = new MemoryStream())
					{
						// The check is strict: an image with 500 variables fails against a maximum
						// of 500. A missing capability key gives 0, so every image fails.
						int numberOfVariablesUsedOnCompilingExec = controller.Image.VmImageSection.ParsedImage.Variables.Count;
						int maxNumberOfVariables = etherStackCapabilities.TryGetValue("capabilities.memory.ram.maxvariables", 0);

						if (numberOfVariablesUsedOnCompilingExec < maxNumberOfVariables)
						{
							// The image is written to memory first so its byte length can be
							// checked before anything is sent.
							controller.Image.WriteToStream(msApp, false);

							int maximumAllowedSizeOfProgramDuringDeploy = etherStackCapabilities.TryGetValue("capabilities.memory.program.size", 0);
							// This check is inclusive: an image of exactly the limit passes. A
							// missing key gives a limit of 0, so any non-empty image is rejected.
							if (msApp.Length <= maximumAllowedSizeOfProgramDuringDeploy)
							{
								sharkClient.SendData(login, msApp, @"/sys/sexm", (uint)msApp.Length, DateTime.UtcNow, param.CancellationToken);
								TaskInstance.Current.OperationStatus = GT._("Upload Successful");
								if (param.OnlineChanges)
								{
									EmitPhase(param.Device, GT._("Online changes enabled..."));
								}
								var persistenceFlags = CompilationProperties.RetainPersistenceFlags.Get(deployment);
								// Whether retained data is cleared depends on the deployment's
								// flag for this controller's hardware id.
								var doClear = persistenceFlags.GetFlag(controller.RealHwControllerUniqueId) == RetainPersistanceAction.DoClear;
								sharkClient.TimeoutForSystemCommandExecution = TimeSpan.FromSeconds(40.0);
								// An online change is requested only when the parameters ask for
								// it and the capability reads 1. A missing key defaults to 1, so
								// support is assumed.
								var requestOnlineChange = param.OnlineChanges && etherStackCapabilities.TryGetValue("capabilities.execute.onlinechanges.supported", 1) == 1;
								bool started;
								// The retain flag is cleared only when the controller accepts the
								// image, so a pending clear stays for the next deploy. The started
								// value sets CanAutoStart.
								if (sharkClient.AcceptNewImageV3(login, requestOnlineChange, doClear, requestOnlineChange, out started))
								{
									persistenceFlags.ClearFlag(controller.RealHwControllerUniqueId);
								}
								param.CanAutoStart = started;

							}
							else
							{
								// Limit failures set the error flag without emitting a message;
								// the check at the end then marks the task Failure.
								param.ContainsError = true;
							}
						}
						else
						{
							param.ContainsError = true;
						}
					}
				}
				// These steps run only on the normal path. When an exception is thrown, the catch
				// blocks below only report it.
				sharkClient.OperationProgress -= ProgressStatus;
				sharkClient.Logout(login);
				sharkClient.Disconnect();

				EmitTrace(param.Device, GT._("Upload completed"));
			}
			catch (System.ApplicationException e)
			{
				EmitError(param.Device, null, GT._("error during upload:{0}{1}"), Environment.NewLine, e.ToString());
				param.ContainsError = true;
			}
			catch (System.Net.Sockets.SocketException e)
			{
				EmitError(param.Device, null, GT._("error during upload:{0}{1}"), Environment.NewLine, e.ToString());
				param.ContainsError = true;
			}
			catch (SscpErrorException e)
			{
				// Protocol errors report only the exception message, while the two handlers above
				// log the full exception text.
				EmitError(param.Device, null, GT._("error during upload:{0}{1}"), Environment.NewLine, e.Message);
				param.ContainsError = true;
			}
			// The result is set only on error; otherwise this method leaves it unchanged.
			if (param.ContainsError)
			{
				TaskInstance.Current.OperationResult = TaskOperationResult.Failure;
			}
		}

		private static void ProgressStatus(object sender, double percent, object userData)
		{
			// The raw percent becomes the completion status. The "###" format rounds 45.6 to "46"
			// and prints nothing for 0.
			TaskInstance.Current.CompletionStatus = percent;
			TaskInstance.Current.OperationStatus = SH.Format(GT._("Uploading image: {0} % transferred"), percent.ToString("###"));
		}

		/// <summary>
		/// Task 'RALROVO.SharkPLC.IDE.Definitions.UploadAllDevicesTask.FinishedForAllControllers'.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.UploadAllDevicesTask.FinishedForAllControllers", 419, @"C:\agent\_work\115\s\CaldelioIDE\RALROVO.SharkPLC.IDE.BuildEngine\Definitions\Tasks\DeployTask.Upload.cs")]
		static void UploadAllImageFinishedForAllControllersTaskImpl(UploadTaskParameters[] param)
		{

		}

		/// <summary>
		/// Task 'RALROVO.SharkPLC.IDE.Definitions.UploadAllDevicesTask.FinishedForAll'.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.UploadAllDevicesTask.FinishedForAll", 424, @"C:\agent\_work\115\s\CaldelioIDE\RALROVO.SharkPLC.IDE.BuildEngine\Definitions\Tasks\DeployTask.Upload.cs")]
		static void UploadAllImageFinishedForAllTaskImpl(UploadTaskParameters[] param)
		{

		}

	}
}
