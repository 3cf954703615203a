/*
 * Runs a runtime upload to a controller in the background as soon as the dialog is built. If the
 * upload succeeds, it downloads and parses the controller's capabilities and seeds
 * retain-configuration limits that still hold their default values. The steps run in sequence and
 * each gates the next. HasResult is set only when every step succeeds and both the retain
 * configuration and the hardware capabilities exist.
 */
using System;
using RALROVO.Core.Extensions;

using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Status;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	public class UploadRtUploadDialog : DialogLogicBase<ControllerOperationResultBase>
	{
		String m_ErrorMessage;
		String m_Hint;

		readonly TaskProgressViewHelper m_TaskView;

		public String ErrorMessage
		{
			get => m_ErrorMessage;
			set => DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value);
		}
		public String Hint => m_Hint;

		public TaskProgressViewHelper TaskView => m_TaskView;

		/// <summary>
		/// The constructor returns while the background work is still running, because the started
		/// task is discarded rather than awaited.
		/// </summary>
		public UploadRtUploadDialog(UploadRtDialogResult result)
		{
			m_TaskView = new TaskProgressViewHelper(100);

			Result = result;

			var uploadParams = new UploadRtParams(ApplicationModel.Infrastructure.CommandContext.CurrentToken, result.Controller, result.SelectedPlatform, false);
			// The cancellation token given to Task.Run can only stop the task before it starts.
			// The awaited calls inside are not handed that token.
			_ = System.Threading.Tasks.Task.Run(async () =>
			{
				var uploadResult = await UploadRtTask.Bundle.InvokeAsync(uploadParams);

				// Only these two codes have cases, so any other upload result leaves HasResult
				// unset.
				switch (uploadResult.TaskBundle.Result)
				{
					case Drivers.SscpParser.ErrorCodes.OperationDenied:
						/* update failed due to access denied -- IP address must be reserved for update */
						break;

					case Drivers.SscpParser.ErrorCodes.NoError:
						/* get capabilities and initialize retain configuration */
						var processCapsParams = new ProcessCapabilitiesParams(ApplicationModel.Infrastructure.CommandContext.CurrentToken, result.Controller);
						var processCapsDownloadResult = await ProcessCapabilitiesTask.BundleDownload.InvokeAsync(processCapsParams);
						if (processCapsDownloadResult.TaskBundle.Result == Drivers.SscpParser.ErrorCodes.NoError)
						{
							// force parsing
							var processCapsParseResult = await ProcessCapabilitiesTask.BundleParse.InvokeAsync(processCapsParams);

							if (processCapsParseResult.TaskBundle.Parameters.ParseResult)
							{
								var retainConfiguration = ControllerProperties.RetainConfiguration.Get(result.Controller);
								if (retainConfiguration != null)
								{
									var hwCapabilities = ControllerProperties.HwCapabilities.Get(result.Controller);
									if (hwCapabilities != null)
									{
										// Each limit is written only while it still has its
										// default value, so a value that has already been changed
										// is kept.
										if (RetainConfigurationParameters.UseCycleLimitProperty.HasDefaultValue(retainConfiguration))
										{
											bool useCycleLimitDefault = hwCapabilities.TryGetValue("capabilities.memory.retain.writelimits.cycles.force", 0) == 1;
											if (useCycleLimitDefault)
											{
												RetainConfigurationParameters.UseCycleLimitProperty.Set(retainConfiguration, true);
											}
										}

										if (RetainConfigurationParameters.CycleLimitForSaveProperty.HasDefaultValue(retainConfiguration))
										{
											// The minimum is passed as the fallback for the
											// default lookup. For example, a minimum of 500 with
											// no default entry yields 500 cycles.
											uint minCycles = (uint)hwCapabilities.TryGetValue("capabilities.memory.retain.writelimits.cycles.min", 0);
											uint defaultCycles = hwCapabilities.TryGetValue("capabilities.memory.retain.writelimits.cycles.default", minCycles);
											RetainConfigurationParameters.CycleLimitForSaveProperty.Set(retainConfiguration, defaultCycles);
										}

										if (RetainConfigurationParameters.UseTimeLimitProperty.HasDefaultValue(retainConfiguration))
										{
											bool useTimeLimitDefault = hwCapabilities.TryGetValue("capabilities.memory.retain.writelimits.time.force", 0) == 1u;
											if (useTimeLimitDefault)
											{
												RetainConfigurationParameters.UseTimeLimitProperty.Set(retainConfiguration, true);
											}
										}

										if (RetainConfigurationParameters.TimeLimitForSaveProperty.HasDefaultValue(retainConfiguration))
										{
											int minMs = hwCapabilities.TryGetValue("capabilities.memory.retain.writelimits.time.minms", 0);
											// The millisecond count becomes a TimeSpan; for
											// example, 2000 gives two seconds.
											TimeSpan defaultInterval = TimeSpan.FromMilliseconds(hwCapabilities.TryGetValue("capabilities.memory.retain.writelimits.time.defaultms", minMs));
											RetainConfigurationParameters.TimeLimitForSaveProperty.Set(retainConfiguration, defaultInterval);
										}

										// This is reached once both objects exist, even if no
										// limit was changed.
										HasResult = true;
									}
								}
							}
						}
						break;
				}
			}, result.CancellationToken);
		}
	}
}
