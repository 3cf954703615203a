/*
 * Exports the Modbus server data points of a channel item to a comma-separated text file, writing
 * one row per point. The task reads the device parameters once and each point's parameters,
 * resolves the mapped variable's type, and skips points whose type is neither elementary nor
 * enumerated. Each row holds station, sanitized name, one-based element, count, function, type,
 * byte order, writable flag and scale/offset columns. Progress and outcome go to
 * TaskInstance.Current, and failures are emitted as deploy errors against the channel's controller
 * ancestor. The file also declares model classes describing Modbus addresses, points, maps,
 * stations and point groups.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Tasks;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
using static RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DataPointProperties;
using static RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DeviceProperties;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DocumentStructure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks.Modbus
{
	/// <summary>
	/// Input for the export task: the channel item whose data points are written, the target file
	/// name and encoding, a cancellation token, and merge settings that get defaults in the
	/// constructor.
	/// </summary>
	public class ImportDeviceDefinitionParams
	{
		public System.Threading.CancellationToken CancellationToken { get; set; }
		public char Delimiter { get; set; }
		public Item Channel { get; set; }
		public string FileName { get; set; }
		public System.Text.Encoding FileEncoding { get; set; }
		public IEnumerable<Item> AddedDevices { get; internal set; }
		public bool MergeOverEmptySpace { get; set; }
		public int MergePercentThreshold { get; set; }
		public int MaxElementCount { get; set; }
		public ImportDeviceDefinitionParams(
			System.Threading.CancellationToken token, 
			Item channel, 
			string fileName,
			System.Text.Encoding fileEncoding,
			char delimiter)
		{
			this.CancellationToken = token;
			this.Delimiter = delimiter;
			this.Channel = channel;
			this.FileName = fileName;
			this.FileEncoding = fileEncoding;

			// defaults
			MergeOverEmptySpace = true;
			MergePercentThreshold = 75;
			MaxElementCount = 32;
		}
	}


	public static class ExportServerDeviceDefinitionTask
	{
		#region Bundle

		public const string ExportServerDeviceDefinitionBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.Modbus.ExportServerDeviceDefinition";
		[Task(ExportServerDeviceDefinitionBundleKey, 40)]
		static bool ExportServerDeviceDefinition(ImportDeviceDefinitionParams param)
		{
			TaskInstance.Current.OperationStatus = GT._("Exporting...");
			TaskInstance.Current.CompletionStatus = 0;

			bool result = false;
			try
			{
				// Nearest "controller" ancestor of the channel, used as the target item when
				// skipped points are reported as warnings.
				Item solutionItem = param.Channel.ParentsFirstOrDefault("controller");
				// The writer is opened with append set to false, so an existing file is
				// overwritten, and it is disposed before result is set, so a failure while
				// flushing still lands in the catch block.
				using (StreamWriter file = new StreamWriter(param.FileName, false, param.FileEncoding))
				{
					// Ten columns; each row below must write its fields in this order, separated
					// by nine commas.
					file.WriteLine("StationNumber,Name,Element,Count,Function,StType,ByteOrder,Writable,K,Q");

					ModbusDeviceParameters devParams = DeviceParameters.Get(param.Channel) as ModbusDeviceParameters;

					foreach (var dataPoint in param.Channel.Children.WhereIsItem("hw.server.datapoint"))
					{
						ModbusDataPointParameters dpParams = DataPointParameters.Get(dataPoint) as ModbusDataPointParameters;
						ModbusDataPointSimpleTransform transform = ModbusDataPointParameters.SimpleTransformProperty.Get(dpParams);

						var modelReference = ModbusDataPointParameters.MappedVariableProperty.Get(dpParams);

						// Null when the reference is unresolved or the resolved type is not
						// elementary; such points go through the enumerated-type check below.
						ElementaryType elementaryType = modelReference.IsResolved ? modelReference.Element.Type as ElementaryType : null;
						if (elementaryType == null)
						{
							bool skip = true;
							RALROVO.SharkPLC.Compiler.STLib.Type t = modelReference.IsResolved ? modelReference.Element.Type as RALROVO.SharkPLC.Compiler.STLib.Type : null;
							// Enumerated variables are exported as Uint when a scaling transform
							// applies and as Udint otherwise.
							if (t != null && t is EnumeratedType)
							{
								if (transform != ModbusDataPointSimpleTransform.Identity)
									elementaryType = ElementaryType.Uint;
								else
									elementaryType = ElementaryType.Udint;
								skip = false;
							}
							if (skip)
							{
								DeployTask.EmitWarning(solutionItem, new[] { param.Channel }, SH.Format(GT._("Variable '{0}' skipped because of incompatible type"), modelReference.EnclosingGlobalOrSelfIdentifier.EscapedValue));
								// Skipping happens before anything is written for this point, so
								// the file never gets a partial row.
								continue;
							}
						}

						// The station number is the device address, so it is the same on every row
						// of one export.
						file.Write(ModbusDeviceParameters.DeviceAddressProperty.Get(devParams).ToString() + ",");

						// Joins the global path with the field name, then the replacements below
						// make it an identifier, for example "Main.Motor" with field "Speed"
						// becomes "Main_Motor_Speed".
						string name = modelReference.IsResolved ? string.Join(".", modelReference.EnclosingGlobalOrSelfIdentifier.Value) + (modelReference.Element.FieldName != null ? "." + modelReference.Element.FieldName : "") : "unknown";
						name = name.Replace('.', '_');
						name = name.Replace(' ', '_');
						name = name.Replace('$', '_');

						file.Write(name);
						file.Write(",");

						// The register property is written plus one, so register 0 is exported as
						// element 1.
						file.Write((ModbusDataPointParameters.RegisterProperty.Get(dpParams) + 1).ToString() + ",");

						var function = ModbusDataPointParameters.ModbusFunctionProperty.Get(dpParams);
						// Coils and discrete inputs count one element per bit of the type, so a
						// 16-bit type gives 16. Registers count 16-bit words, so a 32-bit Udint
						// gives 2, while a transformed value always takes one register.
						switch (function)
						{
							case ModbusVariableType.Coil:
							case ModbusVariableType.DiscreteInput:
								file.Write(BackendHelpers.GetTypeSize(elementaryType).ToString() + ",");
								break;
							case ModbusVariableType.InputRegister:
							case ModbusVariableType.HoldingRegister:
								if (transform != ModbusDataPointSimpleTransform.Identity)
									file.Write("1,");
								else
									file.Write((BackendHelpers.GetTypeSize(elementaryType) / 16).ToString() + ",");
								break;
						}

						file.Write(function.ToString() + ",");

						// Transformed points are exported with a generic bool, int or uint type
						// rather than the variable's own type name.
						if (transform != ModbusDataPointSimpleTransform.Identity)
						{
							if (elementaryType.Equals(ElementaryType.Bool))
								file.Write("bool");
							else
								file.Write(BackendHelpers.IsTypeSigned(elementaryType) ? "int" : "uint");
						}
						else
						{
							file.Write(elementaryType.FullNameIdentifier.OptEscapedValue);
						}
						file.Write(",");

						// The byte order string has one digit per byte of the type: a 32-bit type
						// is 4 bytes and gives "1234", a 64-bit type gives "12345678".
						if (transform == ModbusDataPointSimpleTransform.Identity)
						{
							var size = BackendHelpers.GetTypeSize(elementaryType) / 8;
							if (size > 4)
								file.Write("12345678");
							else if (size > 2)
								file.Write("1234");
							else if (size > 1)
								file.Write("12");
							else
								file.Write("1");
						}
						else
						{
							// bool has no byte order property
							if (!elementaryType.Equals(ElementaryType.Bool))
								file.Write("12");
						}

						file.Write(",");

						// Only coils and holding registers are marked writable.
						file.Write(function == ModbusVariableType.Coil || function == ModbusVariableType.HoldingRegister ? "1" : "0");

						file.Write(",");

						// K is the multiplier and Q the offset; for None and Identity only the
						// separator is written, leaving both columns empty.
						switch (transform)
						{
							case ModbusDataPointSimpleTransform.Multiple10:
								file.Write("10,0");
								break;
							case ModbusDataPointSimpleTransform.None:
							case ModbusDataPointSimpleTransform.Identity:
								file.Write(",");
								break;
							case ModbusDataPointSimpleTransform.Multiple100:
								file.Write("100,0");
								break;
							case ModbusDataPointSimpleTransform.Divide10:
								file.Write("0.1,0");
								break;
							case ModbusDataPointSimpleTransform.Divide100:
								file.Write("0.01,0");
								break;
						}

						file.WriteLine();
					}
				}
				// Reached only after every row is written and the file is closed.
				result = true;
			}
			catch (Exception ex)
			{
				result = false;
				// Reports the exception message against the controller ancestor of the channel.
				DeployTask.EmitError(param.Channel.ParentsFirstOrDefault("controller"), new[] { param.Channel }, ex.Message);
				TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
				TaskInstance.Current.CompletionStatus = 100;
			}

			// These final assignments run on both paths, so the outcome is taken from result and
			// overrides what the catch block set.
			TaskInstance.Current.OperationStatus = GT._("Operation finished.");
			TaskInstance.Current.OperationResult = result ? TaskOperationResult.Completed : TaskOperationResult.Failed;
			TaskInstance.Current.CompletionStatus = 100;
			return result;
		}
		static Factory m_Factory = Factory.Current;


		/// <summary>
		/// Registers the task bundle, passing the same key as both of its constructor's arguments.
		/// </summary>
		[TaskBundle]
		public static readonly TaskBundleDefinition<TaskBundleParameters, bool, System.Tuple<ImportDeviceDefinitionParams>> Bundle =
			new TaskBundleDefinition<TaskBundleParameters, bool, System.Tuple<ImportDeviceDefinitionParams>>(ExportServerDeviceDefinitionBundleKey, ExportServerDeviceDefinitionBundleKey);
		#endregion
	}

	#region class ModbusHWAddress
	/// <summary>
	/// Hardware address of one point: station, first element, element count, Modbus element kind,
	/// elementary type, sign flag and byte order.
	/// </summary>
	internal class ModbusHWAddress
	{
		public byte StationNumber { get; set; }
		public ushort Element { get; set; }
		public ushort Count { get; set; }
		public ModbusElement Function { get; set; }
		public RALROVO.SharkPLC.Compiler.STLib.ElementaryType StType { get; set; }
		public bool Signed { get; set; }
		public int ByteOrder { get; set; }
	} 
	#endregion

	#region class ModbusPoint
	internal class ModbusPoint
	{
		public override string ToString()
		{
			// Adds " (W)" for writable points and the multiply and add factors only when they
			// differ from the neutral 1.0 and 0.
			return Name + " - " + this.HwAddress.ToString() + (Writable ? " (W)" : "") + ((Multiply != 1.0 || Addition != 0) ? " M:" + Multiply + " A:" + Addition : "");
		}
		public string Name;
		public ModbusHWAddress HwAddress;
		public bool Writable;
		public bool DontGenerateReadMapping;
		public double Multiply = 1.0;
		public double Addition = 0;

		/// <summary>
		/// Last element covered by the point, for example Element 100 with Count 2 gives 101;
		/// without an address it is 0.
		/// </summary>
		public ushort LastAddress { get { return HwAddress != null ? (ushort)(this.HwAddress.Element + this.HwAddress.Count - 1) : (ushort)0; } }
	} 
	#endregion

	#region class ModbusMap
	/// <summary>
	/// Holds a host and port with lists of points grouped by Modbus element kind.
	/// </summary>
	internal class ModbusMap
	{
		public string Host { get { return m_Host; } set { m_Host = value; } }
		string m_Host;
		public int Port { get { return m_Port; } set { m_Port = value; } }
		int m_Port;

		public Dictionary<ModbusElement, List<ModbusPoint>> Registers { get { return m_Map; } }

		Dictionary<ModbusElement, List<ModbusPoint>> m_Map =
					new Dictionary<ModbusElement, List<ModbusPoint>>();
	} 
	#endregion

	#region class ModbusStation
	/// <summary>
	/// Holds Modbus maps keyed by an integer.
	/// </summary>
	internal class ModbusStation
	{
		public Dictionary<int, ModbusMap> Channels { get { return m_Map; } }

		Dictionary<int, ModbusMap> m_Map = new Dictionary<int, ModbusMap>();
	} 
	#endregion

	#region class ModbusPointsGroup
	internal class ModbusPointsGroup
	{
		public ushort StartAddress;
		public ushort ElementCount { get { return m_ElementCount; } set { m_ElementCount = value; } }
		ushort m_ElementCount;
		/// <summary>
		/// Setting LastAddress recomputes ElementCount from StartAddress, so StartAddress must be
		/// set first: start 10 with last 13 gives a count of 4.
		/// </summary>
		public ushort LastAddress { get { return (ushort)(this.StartAddress + this.m_ElementCount - 1); } set { this.m_ElementCount = (ushort)(value - this.StartAddress + 1); } }

		// points of this group
		public List<ModbusPoint> Points;

		/// <summary>
		/// Sums the element counts of the group's points; for a group of 10 elements holding points
		/// of 2 and 4 elements this gives 6, showing how much of the range is filled. Points must
		/// not be null.
		/// </summary>
		public int UsedElements
		{
			get
			{
				int u = 0;
				for (int i = 0; i < Points.Count; i++)
				{
					u += Points[i].HwAddress.Count;
				}
				return u;
			}
		}

		public override string ToString()
		{
			// Prints "null" instead of a count when Points has not been assigned.
			return this.StartAddress + " - " + this.LastAddress + "(" + ElementCount + ") -> " + (Points != null ? Points.Count.ToString() : "null");
		}
	} 
	#endregion
}
