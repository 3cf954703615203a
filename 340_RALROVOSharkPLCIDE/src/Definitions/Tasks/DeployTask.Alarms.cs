/*
 * Turns the controller's alarm configuration into deploy-image content.
 * ProcessAlarmPointsForController appends an alarms list to the image's version-2 XML metadata,
 * with one entry per alarm point. SetupAlarms calls it first, then builds an alarms section of
 * SMTP and GSM messaging channels and checks them against the controller's hardware capability
 * limits. A failed check emits an error and sets param.ContainsError, but the loop keeps going, so
 * all problems found in one pass are reported. Each channel setting is also paired, under a fixed
 * numeric key, with a parameter file id obtained from param.
 */
#pragma warning disable CS8618 // Non-nullable field is uninitialized.

using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;
using System.Linq;
using System.Xml;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	static partial class SetupImage
	{
		/// <summary>
		/// Appends an &lt;alarms&gt; element of &lt;a&gt; entries to the metadata document's first
		/// child, which CreateMetadataSectionVersion2 makes the &lt;metadata&gt; root. If the image
		/// metadata is not a MetadataSectionV2, for example because it was not built yet, the alarm
		/// points are still found but nothing is written.
		/// </summary>
		static void ProcessAlarmPointsForController (DeployTaskParameters param)
		{
			var alarmPoints = AlarmHelpers.FindAlarmPoints(param.Controller, true);

			if ((param.Image.Metadata is MetadataSectionV2 metaSectionV2))
			{
				var xmlDoc = metaSectionV2.MetadataDocument;

				var xmlAlarms = xmlDoc.CreateElement("alarms");

				foreach (var point in alarmPoints)
				{
					var xmlAlarm = xmlDoc.CreateElement("a");
					// The name is the escaped full path of the variable and field the alarm refers
					// to. It is written for every point, even when the id attributes below are
					// absent.
					xmlAlarm.Attributes.Append(xmlDoc.CreateAttribute("", "name", "", point.VariableWithFieldPathRef.GetFullPathIdent().OptEscapedValue));

					// id, offset and tId are written only when the point carries VM info: the
					// variable section UID, the offset and the data type section UID.
					if (point.VmInfo != null)
					{
						var vmInfo = point.VmInfo;
						xmlAlarm.Attributes.Append(xmlDoc.CreateAttribute("", "id", "", XmlConvert.ToString(vmInfo.VariableSection.UID)));
						xmlAlarm.Attributes.Append(xmlDoc.CreateAttribute("", "offset", "", XmlConvert.ToString(vmInfo.Offset)));
						xmlAlarm.Attributes.Append(xmlDoc.CreateAttribute("", "tId", "", XmlConvert.ToString(vmInfo.DataTypeSection.UID)));
					}

					// The description is read from the referenced element only when the reference
					// resolved. An empty or missing description adds no attribute.
					if (point.VariableWithFieldPathRef.IsResolved)
					{
						var description = CommonMetadataProperties.DescriptionProperty.Get(point.VariableWithFieldPathRef.Element);
						if (!string.IsNullOrEmpty(description))
						{
							xmlAlarm.Attributes.Append(xmlDoc.CreateAttribute("", "description", "", description));
						}
					}

					xmlAlarms.AppendChild(xmlAlarm);
				}

				xmlDoc.FirstChild!.AppendChild(xmlAlarms);
			}
		}

		[Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode")]
		static void SetupAlarms (DeployTaskParameters param)
		{
			// если были ошибки - не продолжаем
			if (param.ContainsError) return;

			DeployTask.EmitTrace(param.Controller, GT._("Processing alarms definitions..."));

			try
			{
				AlarmsSectionV4p alarmSection;

				// Alarm points are written to the metadata before any channel check, so they end
				// up in the image even if channel validation fails below.
				ProcessAlarmPointsForController(param);

				// hwres tracks allocated controller resources. The GSM branch reserves a serial
				// port through it, and a port that is already taken fails the channel.
				var hwres = ControllerProperties.HwResources.Get(param.Controller);

				// проверка лимитов каналов оповещения
				if (AlarmChannels.AlarmChannelsProperty.Get(param.Controller) != null)
				{
					var channels = AlarmChannels.AlarmChannelsProperty.Get(param.Controller)!.ToArray();
					// With a null or empty channel list, no alarms section is created here and
					// AlarmsDefinition is left as it was.
					if (channels.Length > 0)
					{
						alarmSection = new AlarmsSectionV4p(param.Image, 4);
						param.Image.AlarmsDefinition = alarmSection;

						var hwCapabilities = ControllerProperties.HwCapabilities.Get(param.Controller);

						// Each limit defaults to 0 when the capability is missing, so a controller
						// that does not declare it rejects every channel of that kind. For
						// example, one SMTP channel with no smtp.maxcount entry fails the check
						// smtpIdx < 0.
						var messagingMaxChannelsCount = hwCapabilities.TryGetValue("capabilities.execute.messaging.maxcount", 0);
						var gsmMaxChannelsCount = hwCapabilities.TryGetValue("capabilities.execute.messaging.gsm.maxcount", 0);
						var smtpMaxChannelsCount = hwCapabilities.TryGetValue("capabilities.execute.messaging.smtp.maxcount", 0);

						var gsmIdx = 0;
						var smtpIdx = 0;

						// The total count is checked first. If it is exceeded, no channel is added
						// at all and a single error is emitted. Channels whose parameters are
						// neither SMTP nor GSM are skipped without a message.
						if (channels.Length <= messagingMaxChannelsCount)
						{
							for (int i = 0; i < channels.Length; i++)
							{
								if (channels[i].Parameters is AlarmChannelSmtpParameters)
								{
									var smtpPrms = channels[i].Parameters as AlarmChannelSmtpParameters;

									var smtpCh = new AlarmSmtpChannelV4p(alarmSection, 4);
									smtpCh.Name = channels[i].Name;
									smtpCh.Host = smtpPrms!.Host;
									smtpCh.Port = smtpPrms.Port;
									smtpCh.UseAuth = smtpPrms.UseAuthentication;
									smtpCh.Username = smtpPrms.Username;
									smtpCh.Password = smtpPrms.Password;
									smtpCh.UseSsl = smtpPrms.UseSsl;
									smtpCh.CertificateValidation = smtpPrms.CertificateValidation;

									// Each setting is paired with a fixed key (0x90–0x96 for SMTP)
									// and with the parameter file id named '<channel
									// name>.<setting>' of the given data type.
									smtpCh.ParametersMapping.Add(0x90, param.GetParameterFileId(param.Controller, $"{channels[i].Name}.Host", OemKeyDataType.String));
									smtpCh.ParametersMapping.Add(0x91, param.GetParameterFileId(param.Controller, $"{channels[i].Name}.Port", OemKeyDataType.SignedInteger32));
									smtpCh.ParametersMapping.Add(0x92, param.GetParameterFileId(param.Controller, $"{channels[i].Name}.UseAuth", OemKeyDataType.Bool));
									smtpCh.ParametersMapping.Add(0x93, param.GetParameterFileId(param.Controller, $"{channels[i].Name}.Username", OemKeyDataType.String));
									smtpCh.ParametersMapping.Add(0x94, param.GetParameterFileId(param.Controller, $"{channels[i].Name}.Password", OemKeyDataType.String));
									smtpCh.ParametersMapping.Add(0x95, param.GetParameterFileId(param.Controller, $"{channels[i].Name}.Ssl", OemKeyDataType.Bool));
									smtpCh.ParametersMapping.Add(0x96, param.GetParameterFileId(param.Controller, $"{channels[i].Name}.CertificateValidation", OemKeyDataType.Bool));

									// The channel is fully built before the per-kind limit is
									// checked, and once smtpIdx reaches the limit each further
									// SMTP channel raises its own error. For example, with limit 1
									// and three SMTP channels, the first is added and the next two
									// each report an error.
									if (smtpIdx < smtpMaxChannelsCount)
									{
										alarmSection.AddChannels(new[] { smtpCh });
										smtpIdx++;
									}
									else
									{
										DeployTask.EmitError(param.Controller, new Item[] { param.Controller },
											SH.Format(GT._("SMTP messaging channels count exceeded limit for target controller ({0}) "), smtpMaxChannelsCount));
										param.ContainsError = true;
									}
								}
								else if (channels[i].Parameters is AlarmChannelGsmParameters)
								{
									var gsmPrms = channels[i].Parameters as AlarmChannelGsmParameters;

									string? msg = null;
									// The serial port settings are validated first. When the check
									// fails, msg receives the reason, which goes into the error
									// text.
									if (SerialPortHelpers.CheckPortConfiguration(param.Controller, gsmPrms!, gsmPrms!.PortNumber,
										true,
										"messaging",
										AlarmChannelGsmParameters.BaudRateProperty,
										AlarmChannelGsmParameters.DataBitsProperty,
										AlarmChannelGsmParameters.ParityProperty,
										AlarmChannelGsmParameters.StopBitsProperty,
										AlarmChannelGsmParameters.FlowControlProperty,
										AlarmChannelGsmParameters.ModeProperty,
										out msg))
									{
										// The port is reserved under the key 'serial:<port
										// number>', so a second GSM channel on the same port fails
										// with 'already used'.
										if (hwres.TryToAlloc(HwResourceType.Communication, $"serial:{gsmPrms.PortNumber}"))
										{
											var gsmCh = new AlarmGsmChannelV4p(alarmSection, 4);
											gsmCh.Name = channels[i].Name;
											var prms = new SerialPortParameters
											{
												CommPortNumber = gsmPrms!.PortNumber,
												BaudRate = (uint)gsmPrms.BaudRate,
												DataBits = gsmPrms.DataBits,
												Parity = gsmPrms.Parity,
												StopBits = gsmPrms.StopBits,
												Mode = AlarmChannelGsmParameters.ModeProperty.Get(gsmPrms),
												FlowControl = AlarmChannelGsmParameters.FlowControlProperty.Get(gsmPrms),
											};

											gsmCh.PortParameters = prms;
											gsmCh.PinCode = AlarmChannelGsmParameters.PinCodeProperty.Get(gsmPrms);

											// маппинги значений параметров контроллера
											gsmCh.ParametersMapping.Add(0x20, param.GetParameterFileId(param.Controller, $"{channels[i].Name}.ComPort", OemKeyDataType.SignedInteger32));
											gsmCh.ParametersMapping.Add(0x21, param.GetParameterFileId(param.Controller, $"{channels[i].Name}.Baudrate", OemKeyDataType.SignedInteger32));
											gsmCh.ParametersMapping.Add(0x22, param.GetParameterFileId(param.Controller, $"{channels[i].Name}.Databits", OemKeyDataType.SignedInteger32));
											gsmCh.ParametersMapping.Add(0x23, param.GetParameterFileId(param.Controller, $"{channels[i].Name}.Parity", OemKeyDataType.SignedInteger32));
											gsmCh.ParametersMapping.Add(0x24, param.GetParameterFileId(param.Controller, $"{channels[i].Name}.Stopbits", OemKeyDataType.SignedInteger32));

											// варианты передачи пакетов
											var cmds = AlarmChannelGsmParameters.CommandsProperty.Get(gsmPrms);

											// Initialization commands must have distinct Order
											// values: the number of Order groups equals the number
											// of commands only when no order repeats. For example,
											// orders 1, 2, 2 give 2 groups for 3 commands, which
											// is an error. The error does not stop the channel
											// from being built and added.
											var initCmdsForOrder = cmds
												.Where(x => x.Type == AlarmGsmChannelCommandType.Initialization)
												.GroupBy(x => x.Order);
											var initCmdsForOrderCount = cmds
												.Where(x => x.Type == AlarmGsmChannelCommandType.Initialization)
												.Count();
											if (initCmdsForOrder.Count() != initCmdsForOrderCount)
											{
												param.ContainsError = true;
												DeployTask.EmitError(param.Controller, null, SH.Format(GT._("Messaging channel '{0}' has invalid order of initialization commands"), channels[i].Name));
											}

											for (int k = 0; k < cmds.Length; k++)
											{
												var cmd = new RALROVO.SharkPLC.ExecutableImage.AlarmChannelGsmCommand();
												cmd.Type = cmds[k].Type;
												cmd.Order = cmds[k].Order;
												var cmdStr = cmds[k].Command;
												// Both the test and the suffix are verbatim strings:
												// the four characters backslash, r, backslash, n,
												// not a CR LF pair. A command that already ends in
												// that text is left unchanged.
												if (!cmdStr.EndsWith(@"\r\n"))
												{
													// если в конфигурации пользователь не добавил признак конца строки - добавляем автоматом
													cmdStr += @"\r\n";
												}
												cmd.Command = cmdStr;

												cmd.ExpectedResponse = cmds[k].ExpectedResponse;
												gsmCh.Commands.Add(cmd);
											}

											// The GSM limit is checked only after the port was
											// reserved, so a rejected channel still holds its
											// serial port in hwres.
											if (gsmIdx < gsmMaxChannelsCount)
											{
												alarmSection.AddChannels(new[] { gsmCh });
												gsmIdx++;
											}
											else
											{
												DeployTask.EmitError(param.Controller, new Item[] { param.Controller },
													SH.Format(GT._("GSM messaging channels count exceeded limit for target controller ({0}) "), gsmMaxChannelsCount));
												param.ContainsError = true;
											}
										}
										else
										{
											DeployTask.EmitError(param.Controller, new Item[] { param.Controller },
												SH.Format(GT._("Port number {0} already used, please select other port"), gsmPrms.PortNumber));
											param.ContainsError = true;
										}
									}
									else
									{
										DeployTask.EmitError(param.Controller, new Item[] { param.Controller },
											SH.Format(GT._("Messaging channel {0} has wrong serial port configuration: {1}"), channels[i].Name, msg));
										param.ContainsError = true;
									}
								}
							}
						}
						else
						{
							DeployTask.EmitError(param.Controller, new Item[] { param.Controller },
								SH.Format(GT._("Messaging channels count exceeded limit for target controller ({0}) "), messagingMaxChannelsCount));
							param.ContainsError = true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception ends channel processing and is emitted only as a trace.
				// ContainsError is not set here, so later tasks that test it still run.
				DeployTask.EmitTrace(param.Controller, GT._("Alarms definitions setup error: {0}"), ex.ToString());
			}

			// Progress is set to complete on every path except the early return for earlier
			// errors.
			TaskInstance.Current.CompletionStatus = 100.0;
		}
	}
}
