/*
 * Implements two alarm channel kinds, Gsm and Smtp, behind IAlarmChannelType. Each kind creates
 * its own parameter object, recognizes that object by its runtime type, opens its editor view, and
 * turns a channel definition into an executable-image section during deploy. CreateImageSection
 * takes the controller and parameter-file ids from the deploy parameters, which are passed as
 * object. Problems are reported through DeployTask.EmitError and the ContainsError flag, not by
 * throwing. The Gsm path checks the serial settings and claims the port before it copies anything.
 * Two small holder types follow: a variable paired with its metadata, and a project paired with
 * its symbol table, compared by project reference.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.ControllerEditor;
using AlarmChannelGsmCommand = RALROVO.SharkPLC.IDE.Definitions.SolutionModel.AlarmChannelGsmCommand;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class GsmAlarmChannelType : IAlarmChannelType
    {
        /// <summary>
        /// The class has no instance fields, so this one shared instance can serve every lookup of
        /// the Gsm kind.
        /// </summary>
        public static IAlarmChannelType m_GsmChannelType = new GsmAlarmChannelType();

        public string DefinitionName => "Gsm";

        public GsmAlarmChannelType()
        {
        }

        public AlarmChannelParameters CreateParameters()
        {
            return new AlarmChannelGsmParameters();
        }

        public bool MatchWithParametersType(AlarmChannelParameters parameters)
        {
            return parameters is AlarmChannelGsmParameters;
        }

        public AlarmChannelParametersView GetView(AlarmChannelParameters parameters)
        {
            return ViewsManager.GetView<AlarmChannelGsmParametersView>("mapping_editor", parameters);
        }

        public AlarmChannelV4p CreateImageSection(AlarmsSectionV4p parent, AlarmChannelDefinition definition, object deployTaskParameters)
        {
            // Both as-casts give null on a type mismatch, and both results are dereferenced
            // without a check. Callers must therefore pass DeployTaskParameters and a definition
            // whose Parameters are AlarmChannelGsmParameters.
            DeployTaskParameters taskParameters = deployTaskParameters as DeployTaskParameters;
            AlarmChannelGsmParameters gsmParameters = definition.Parameters as AlarmChannelGsmParameters;
            ControllerHwResources hwResources = ControllerProperties.HwResources.Get(taskParameters.Controller);
            // This stays null on both failure branches, so a null return means an error was
            // emitted and no section was built.
            AlarmGsmChannelV4p alarmGsmChannelV4p = null;
            string errors;
            // The configuration check runs before the port is claimed, so a channel whose settings
            // are invalid never holds the port. When the check fails, errors receives the text
            // shown in the final else branch.
            if (SerialPortHelpers.CheckPortConfiguration(taskParameters.Controller, gsmParameters, gsmParameters.PortNumber, includeDynamicPorts: true, "messaging", AlarmChannelGsmParameters.BaudRateProperty, AlarmChannelGsmParameters.DataBitsProperty, AlarmChannelGsmParameters.ParityProperty, AlarmChannelGsmParameters.StopBitsProperty, AlarmChannelGsmParameters.FlowControlProperty, AlarmChannelGsmParameters.ModeProperty, out errors))
            {
                // The resource key is "serial:" plus the port number, so port 2 gives "serial:2".
                // A second channel on the same controller that asks for port 2 gets false and
                // falls into the port-in-use error.
                if (hwResources.TryToAlloc(HwResourceType.Communication, "serial:" + gsmParameters.PortNumber))
                {
                    alarmGsmChannelV4p = new AlarmGsmChannelV4p(parent, 4u);
                    alarmGsmChannelV4p.Name = definition.Name;
                    SerialPortParameters portParameters = default(SerialPortParameters);
                    portParameters.CommPortNumber = gsmParameters.PortNumber;
                    // BaudRate is converted through int before it is stored in the uint field.
                    portParameters.BaudRate = (uint)(int)gsmParameters.BaudRate;
                    portParameters.DataBits = gsmParameters.DataBits;
                    portParameters.Parity = gsmParameters.Parity;
                    portParameters.StopBits = gsmParameters.StopBits;
                    // Mode, FlowControl and PinCode are read through their property definitions
                    // instead of plain accessors.
                    portParameters.Mode = AlarmChannelGsmParameters.ModeProperty.Get(gsmParameters);
                    portParameters.FlowControl = AlarmChannelGsmParameters.FlowControlProperty.Get(gsmParameters);
                    alarmGsmChannelV4p.PortParameters = portParameters;
                    alarmGsmChannelV4p.PinCode = AlarmChannelGsmParameters.PinCodeProperty.Get(gsmParameters);
                    // Slots 32 to 36 each point to a parameter-file entry named after the channel.
                    // For a channel "Modem1" the names are "Modem1.ComPort", "Modem1.Baudrate" and
                    // so on, each typed as a 32-bit signed integer.
                    alarmGsmChannelV4p.ParametersMapping.Add(32, taskParameters.GetParameterFileId(taskParameters.Controller, definition.Name + ".ComPort", OemKeyDataType.SignedInteger32));
                    alarmGsmChannelV4p.ParametersMapping.Add(33, taskParameters.GetParameterFileId(taskParameters.Controller, definition.Name + ".Baudrate", OemKeyDataType.SignedInteger32));
                    alarmGsmChannelV4p.ParametersMapping.Add(34, taskParameters.GetParameterFileId(taskParameters.Controller, definition.Name + ".Databits", OemKeyDataType.SignedInteger32));
                    alarmGsmChannelV4p.ParametersMapping.Add(35, taskParameters.GetParameterFileId(taskParameters.Controller, definition.Name + ".Parity", OemKeyDataType.SignedInteger32));
                    alarmGsmChannelV4p.ParametersMapping.Add(36, taskParameters.GetParameterFileId(taskParameters.Controller, definition.Name + ".Stopbits", OemKeyDataType.SignedInteger32));
                    AlarmChannelGsmCommand[] commands = AlarmChannelGsmParameters.CommandsProperty.Get(gsmParameters);
                    // Initialization commands are grouped by Order. Any shared Order value leaves
                    // fewer groups than commands.
                    IEnumerable<IGrouping<int, AlarmChannelGsmCommand>> initializationOrderGroups = from x in commands
                        where x.Type == AlarmGsmChannelCommandType.Initialization
                        group x by x.Order;
                    IEnumerable<AlarmChannelGsmCommand> initializationCommands = commands.Where((AlarmChannelGsmCommand x) => x.Type == AlarmGsmChannelCommandType.Initialization);
                    // Orders 1, 2 and 2 give 2 groups for 3 commands, which is an error. No
                    // initialization commands gives 0 and 0, which passes. The error does not stop
                    // the build: the commands are still copied and the section is still returned.
                    if (initializationOrderGroups.Count() != initializationCommands.Count())
                    {
                        taskParameters.ContainsError = true;
                        DeployTask.EmitError(taskParameters.Controller, null, SH.Format(GT._("Messaging channel '{0}' has invalid order of initialization commands"), definition.Name));
                    }
                    // Every command is copied, not only initialization ones, and each keeps its
                    // Type and Order.
                    for (int i = 0; i < commands.Length; i++)
                    {
                        RALROVO.SharkPLC.ExecutableImage.AlarmChannelGsmCommand alarmChannelGsmCommand = new RALROVO.SharkPLC.ExecutableImage.AlarmChannelGsmCommand();
                        alarmChannelGsmCommand.Type = commands[i].Type;
                        alarmChannelGsmCommand.Order = commands[i].Order;
                        string command = commands[i].Command;
                        // The literal "\\r\\n" is the four characters backslash, r, backslash, n,
                        // not the control characters. "AT" therefore becomes "AT" followed by that
                        // four-character text, and a command that already ends with it is left as
                        // is.
                        if (!command.EndsWith("\\r\\n"))
                        {
                            command += "\\r\\n";
                        }
                        alarmChannelGsmCommand.Command = command;
                        alarmChannelGsmCommand.ExpectedResponse = commands[i].ExpectedResponse;
                        alarmGsmChannelV4p.Commands.Add(alarmChannelGsmCommand);
                    }
                }
                else
                {
                    // Unlike the order error, this error names the controller as an affected item.
                    DeployTask.EmitError(taskParameters.Controller, new Item[] { taskParameters.Controller }, SH.Format(GT._("Port number {0} already used, please select other port"), gsmParameters.PortNumber));
                    taskParameters.ContainsError = true;
                }
            }
            else
            {
                // errors holds the message produced by CheckPortConfiguration.
                DeployTask.EmitError(taskParameters.Controller, new Item[] { taskParameters.Controller }, SH.Format(GT._("Messaging channel {0} has wrong serial port configuration: {1}"), definition.Name, errors));
                taskParameters.ContainsError = true;
            }
            return alarmGsmChannelV4p;
        }
    }
    public class SmtpAlarmChannelType : IAlarmChannelType
    {
        public static IAlarmChannelType m_SmtpChannelType = new SmtpAlarmChannelType();

        public string DefinitionName => "Smtp";

        public SmtpAlarmChannelType()
        {
        }

        public AlarmChannelParameters CreateParameters()
        {
            return new AlarmChannelSmtpParameters();
        }

        public bool MatchWithParametersType(AlarmChannelParameters parameters)
        {
            return parameters is AlarmChannelSmtpParameters;
        }

        public AlarmChannelParametersView GetView(AlarmChannelParameters parameters)
        {
            return ViewsManager.GetView<AlarmChannelSmtpParametersView>("mapping_editor", parameters);
        }

        /// <summary>
        /// Unlike the Gsm path there is no validation and no port allocation here, so a section is
        /// always returned. The same casts must succeed, or the dereferences below throw.
        /// </summary>
        public AlarmChannelV4p CreateImageSection(AlarmsSectionV4p parent, AlarmChannelDefinition definition, object deployTaskParameters)
        {
            DeployTaskParameters taskParameters = deployTaskParameters as DeployTaskParameters;
            AlarmChannelSmtpParameters alarmChannelSmtpParameters = definition.Parameters as AlarmChannelSmtpParameters;
            AlarmSmtpChannelV4p alarmSmtpChannelV4p = new AlarmSmtpChannelV4p(parent, 4u);
            alarmSmtpChannelV4p.Name = definition.Name;
            alarmSmtpChannelV4p.Host = alarmChannelSmtpParameters.Host;
            alarmSmtpChannelV4p.Port = alarmChannelSmtpParameters.Port;
            alarmSmtpChannelV4p.UseAuth = alarmChannelSmtpParameters.UseAuthentication;
            alarmSmtpChannelV4p.Username = alarmChannelSmtpParameters.Username;
            alarmSmtpChannelV4p.Password = alarmChannelSmtpParameters.Password;
            alarmSmtpChannelV4p.UseSsl = alarmChannelSmtpParameters.UseSsl;
            alarmSmtpChannelV4p.CertificateValidation = alarmChannelSmtpParameters.CertificateValidation;
            // Slots 144 to 150 point to parameter-file entries named "<channel>.Host", ".Port",
            // ".UseAuth", ".Username", ".Password", ".Ssl" and ".CertificateValidation", each with
            // the data type given here.
            alarmSmtpChannelV4p.ParametersMapping.Add(144, taskParameters.GetParameterFileId(taskParameters.Controller, definition.Name + ".Host", OemKeyDataType.String));
            alarmSmtpChannelV4p.ParametersMapping.Add(145, taskParameters.GetParameterFileId(taskParameters.Controller, definition.Name + ".Port", OemKeyDataType.SignedInteger32));
            alarmSmtpChannelV4p.ParametersMapping.Add(146, taskParameters.GetParameterFileId(taskParameters.Controller, definition.Name + ".UseAuth", OemKeyDataType.Bool));
            alarmSmtpChannelV4p.ParametersMapping.Add(147, taskParameters.GetParameterFileId(taskParameters.Controller, definition.Name + ".Username", OemKeyDataType.String));
            alarmSmtpChannelV4p.ParametersMapping.Add(148, taskParameters.GetParameterFileId(taskParameters.Controller, definition.Name + ".Password", OemKeyDataType.String));
            alarmSmtpChannelV4p.ParametersMapping.Add(149, taskParameters.GetParameterFileId(taskParameters.Controller, definition.Name + ".Ssl", OemKeyDataType.Bool));
            alarmSmtpChannelV4p.ParametersMapping.Add(150, taskParameters.GetParameterFileId(taskParameters.Controller, definition.Name + ".CertificateValidation", OemKeyDataType.Bool));
            return alarmSmtpChannelV4p;
        }
    }
    public class VariableModelWithMeta
    {
        public VariableModel VariableModel
        {
            get;
            set;
        }

        public Metadata Metadata
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Pairs a project with its symbol table. Because the setters are protected, outside code can
    /// set both only through the constructor.
    /// </summary>
    public class ProjectAndSymbolTable
    {
        public object Project
        {
            get;
            protected set;
        }

        public CompoundTable SymbolTable
        {
            get;
            protected set;
        }

        /// <summary>
        /// Equality ignores SymbolTable, so two pairs with the same project object but different
        /// tables compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ProjectAndSymbolTable projectAndSymbolTable)
            {
                // Two null projects count as equal.
                return object.ReferenceEquals(Project, projectAndSymbolTable.Project);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // This agrees with Equals: the same project reference always yields the same hash, and
            // a null project hashes to 0.
            return (Project != null) ? Project.GetHashCode() : 0;
        }

        public ProjectAndSymbolTable(object project, CompoundTable symbolTable)
        {
            Project = project;
            SymbolTable = symbolTable;
        }
    }
}
