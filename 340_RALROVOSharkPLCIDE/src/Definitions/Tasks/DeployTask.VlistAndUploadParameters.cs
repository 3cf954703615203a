/*
 * Holds the data passed around while deploying and uploading to controllers and terminals.
 * VlistExtension is a priority-tagged set of keys and per-identifier string arrays, and VlistItem
 * describes one variable entry by module, name, type, communication uid, offset and length.
 * UploadTaskParameters carries the deploy target, PLC status, active configuration and a few
 * flags; the controller variant adds an executable image and a one-time-settable hardware id,
 * while the terminal variant adds file and directory lists. Some flags latch: once true, their
 * setters ignore false. A static metadata class supplies localized result messages keyed by task
 * name and outcome.
 */
using System;
using System.IO;
using System.Xml;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.Core.ErrorReporting;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.Compiler.Frontend;
using RALROVO.SharkPLC.Compiler.Frontend.Ast;
using RALROVO.SharkPLC.Compiler.Frontend.Metadata;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.Core.Persistence;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Application;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Views.DockedWindow.Communication;
using RALROVO.Drivers.SscpParser;
using ElementPropertyPair = System.Tuple<RALROVO.ApplicationModel.Infrastructure.Document.Item, RALROVO.SharkPLC.Compiler.Backend.CompoundTable>;
using CompilationResult = System.Tuple<object, RALROVO.SharkPLC.Compiler.Backend.CompoundTable>;

using P1 = RALROVO.SharkPLC.IDE.Definitions.ItemProperties;
using P2 = RALROVO.SharkPLC.IDE.Definitions.CompilationModel.CompilationProperties;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.Compiler.Frontend.Types;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using Type = System.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	public static partial class DeployTask {
	}

	/// <summary>
	/// Priority is fixed at construction. Keys and Values expose the same collections created with
	/// the object and have no setters, so callers fill them in place.
	/// </summary>
	[DebuggerDisplay("P:{Priority} Keys:{KeysString} ValueCount:{Values?.Count}")]
	public class VlistExtension
	{
		public int Priority { get; private set; }
		public List<string> Keys { get { return m_Keys; } }
		/// <summary>
		/// Keyed by IIdentifier, so lookups use that type's equality; adding an identifier already
		/// present throws, as Dictionary.Add does for duplicate keys.
		/// </summary>
		public Dictionary<IIdentifier, string[]> Values { get { return m_Values; } }

		List<string> m_Keys = new List<string>();
		Dictionary<IIdentifier, string[]> m_Values = new Dictionary<IIdentifier,string[]>();
		
		public VlistExtension(int priority)
		{
			this.Priority = priority;
		}
	}

	/// <summary>
	/// A mutable record; the constructor copies each argument unchanged and does no validation.
	/// Offset and Length are uint, so they cannot be negative.
	/// </summary>
	public class VlistItem
	{
		public string Module { get; set; }
		public IIdentifier Name { get; set; }
		public string DataType { get; set; }
		public uint CommUid { get; set; }
		public uint Offset { get; set; }
		public uint Length { get; set; }
		public string ParentTypeFamily { get; set; }

		public VlistItem(string module, IIdentifier name, string dataType, uint commUid, uint offset, uint length, string parentTypeFamily)
		{
			Module = module;
			Name = name;
			DataType = dataType;
			CommUid = commUid;
			Offset = offset;
			Length = length;
			ParentTypeFamily = parentTypeFamily;
		}
	}

	/// <summary>
	/// Adds terminal-specific lists and a restart flag on top of the common upload parameters.
	/// </summary>
	public class TerminalDeployAndUploadTaskParameters : UploadTaskParameters {

		private bool m_RestartRequired;
		public bool RestartRequired {
			get {return m_RestartRequired;}
			// Latches: assigning true sets the flag, and assigning false is ignored. If one step
			// sets it true and a later one sets false, it stays true.
			set {if (value) m_RestartRequired = true;}
		}
		/// <summary>
		/// Each list element is an array of UploadFile. The list starts empty.
		/// </summary>
		public List<UploadFile[]> UploadFiles { get; private set; }
		/// <summary>
		/// Unlike the other two lists, this one has a public setter, so callers may replace the
		/// whole list, not just add to it.
		/// </summary>
		public List<KnownDirectoryId> DeleteRemoteDirectories { get; set; }
		public List<String> DeleteLocalDirectories { get; private set; }

		/// <summary>
		/// All three lists are created here, so callers can add to them straight away.
		/// </summary>
		public TerminalDeployAndUploadTaskParameters(DeployResultItem deployPlatforms, CancellationToken token) : base(deployPlatforms, token) {
			UploadFiles = new List<UploadFile []>();
			DeleteRemoteDirectories = new List<KnownDirectoryId>();
			DeleteLocalDirectories = new List<string>();
		}
	}

	public class UploadTaskParameters : TaskBundleParameters {

		/// <summary>
		/// PlcStatus and ActiveConfiguration are public fields with no initializer; they stay null
		/// until a caller assigns them.
		/// </summary>
		public PlcBasicInfo PlcStatus;
		public System.Xml.WBXmlDocument ActiveConfiguration;
		bool m_ContainsError;
		public bool ContainsError {
			get { return m_ContainsError; }
			// Same latch as RestartRequired: after any true assignment, ContainsError reads true
			// for the rest of this object's life.
			set { if (value) m_ContainsError = true; }
		}

		bool m_OnlineChanges;
		/// <summary>
		/// Unlike ContainsError, this flag can be cleared again by assigning false.
		/// </summary>
		public bool OnlineChanges {
			get { return m_OnlineChanges; }
			set { m_OnlineChanges = value; }
		}
		private readonly DeployResultItem m_DeployPlatforms;

		public Item Device {
			// Returns null when no deploy target was given, instead of throwing.
			get { return (m_DeployPlatforms == null) ? null : m_DeployPlatforms.ControllerOrTerminal; }
		}
		bool m_CanAutoStart;
		public bool CanAutoStart {
			get { return m_CanAutoStart; }
			set { m_CanAutoStart = value; }
		}
		public DeployResultItem DeployPlatforms {
			get { return m_DeployPlatforms; }
		}

		public UploadTaskParameters(DeployResultItem deployPlatforms, CancellationToken cancellationToken) : base(cancellationToken) {
			this.m_ContainsError = false;
			this.m_DeployPlatforms = deployPlatforms;
		}
	}

	public class ControllerUploadTaskParameters : UploadTaskParameters {
		public SharkExecutableImage Image { get; set; }
		public string RealHwControllerUniqueId {
			get { return m_RealHwControllerUniqueId; }
			// Only the first assignment through this setter takes effect; it stores the value and
			// closes the flag, and later assignments are silently ignored. The constructor writes
			// the field directly, so its default does not use up that one assignment.
			set { if (m_CanSetRealHwControllerUniqueId) { m_RealHwControllerUniqueId = value; m_CanSetRealHwControllerUniqueId = false; } }
		}
		bool m_CanSetRealHwControllerUniqueId = true;
		string m_RealHwControllerUniqueId = "";

		public ControllerUploadTaskParameters(DeployResultItem deployPlatforms, SharkExecutableImage image, CancellationToken cancellationToken) : base(deployPlatforms, cancellationToken) {
			this.Image = image;
			// The default id is the device's Id property as a string. Unlike the base Device
			// getter, this line requires deployPlatforms to be non-null.
			m_RealHwControllerUniqueId = P1.IdProperty.Get(deployPlatforms.ControllerOrTerminal).ToString();
		}
	}

	/// <summary>
	/// Registers metadata for TaskBundle that maps each pair of task key and outcome to a message
	/// translated through GT._. Five task keys each get a cancelled, a failure and a success text,
	/// and the controller and terminal deploy tasks share the same build messages.
	/// </summary>
	static class DeployTaskMetadata
	{	[ItemDefinition, Definition(typeof(Type))]
		static readonly MetadataDefinition m_TaskBundleMetadata = MetadataDefinition.Create(typeof(TaskBundle),
			MetadataProperties.ResultStringGenerator, new TaskResultTranslations{
			{ "RALROVO.SharkPLC.IDE.Definitions.DeployTask.CheckHwPrototypes", TaskOperationResult.Cancelled, GT._("Check HW prototypes failed (cancelled by an user)")},
			{ "RALROVO.SharkPLC.IDE.Definitions.DeployTask.CheckHwPrototypes", TaskOperationResult.Failure, GT._("Check HW prototypes failed") },
			{ "RALROVO.SharkPLC.IDE.Definitions.DeployTask.CheckHwPrototypes", TaskOperationResult.Success, GT._("Check HW prototypes succeeded") },
			{ "RALROVO.SharkPLC.IDE.Definitions.DeployControllersTask", TaskOperationResult.Cancelled, GT._("Solution build failed (cancelled by user)")},
			{ "RALROVO.SharkPLC.IDE.Definitions.DeployControllersTask", TaskOperationResult.Failure, GT._("Solution build failed") },
			{ "RALROVO.SharkPLC.IDE.Definitions.DeployControllersTask", TaskOperationResult.Success, GT._("Solution build succeeded") },
			{ "RALROVO.SharkPLC.IDE.Definitions.UploadAllDevicesTask", TaskOperationResult.Cancelled, GT._("Solution upload failed (cancelled by user)")},
			{ "RALROVO.SharkPLC.IDE.Definitions.UploadAllDevicesTask", TaskOperationResult.Failure, GT._("Solution upload failed") },
			{ "RALROVO.SharkPLC.IDE.Definitions.UploadAllDevicesTask", TaskOperationResult.Success, GT._("Solution upload was succesfull") },
			{ "RALROVO.SharkPLC.IDE.Definitions.UploadController", TaskOperationResult.Cancelled, GT._("Controller upload failed (cancelled by user)")},
			{ "RALROVO.SharkPLC.IDE.Definitions.UploadController", TaskOperationResult.Failure, GT._("Controller upload failed") },
			{ "RALROVO.SharkPLC.IDE.Definitions.UploadController", TaskOperationResult.Success, GT._("Controller upload was succesfull") },
			{ "RALROVO.SharkPLC.IDE.Definitions.DeployTerminalsTask", TaskOperationResult.Cancelled, GT._("Solution build failed (cancelled by user)")},
			{ "RALROVO.SharkPLC.IDE.Definitions.DeployTerminalsTask", TaskOperationResult.Failure, GT._("Solution build failed") },
			{ "RALROVO.SharkPLC.IDE.Definitions.DeployTerminalsTask", TaskOperationResult.Success, GT._("Solution build succeeded") },
		});
	}

}
