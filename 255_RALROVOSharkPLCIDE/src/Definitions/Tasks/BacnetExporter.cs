/*
 * Turns one PLC variable configured as a BACnet data point into the server variables the
 * deployment image exposes for it. ExportVariableModel decodes the object type from the object
 * identifier and takes the present value and per-family properties from GetVariablesForDataPoint.
 * When the variable has an alarm point, it appends constants and GetAlarmVariables output for a
 * new event-enrollment object. BacnetExporterParams carries the per-variable context through these
 * calls and obtains event-enrollment instance numbers from its parent deploy object. Each property
 * is bound to live VM memory, to an image metadata path, or to a fixed constant, and is addressed
 * by object identifier, property number and tag. A missing notification class is reported through
 * DeployTask and latched into the params.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Bacnet;
using RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks {
	/// <summary>
	/// Per-variable context passed as the untyped parameters argument of ExportVariableModel;
	/// offset and length go to the base and are read back later as Offset and Length.
	/// </summary>
	class BacnetExporterParams : BaseExportParams {
		/// <summary>
		/// Deploy object asked for the next event-enrollment instance number in
		/// GetNextEventEnrollmentId.
		/// </summary>
		SetupImage.BacnetServerDeploy m_Parent;

		/// <summary>
		/// Communication UNIQUE ID
		/// </summary>
		public uint CommUid;

		/// <summary>
		/// Device Instance
		/// </summary>
		public uint ObjectId;
		/// <summary>
		/// Set to null by the constructor. GetAlarmVariables reads its NotificationClasses and
		/// GetNextEventEnrollmentId passes it to the parent, so it must be assigned before a
		/// variable with an alarm point is exported.
		/// </summary>
		public BacnetDeviceAddress Device;
		/// <summary>
		/// Supplies the NotificationClass id used for the event-enrollment object built in
		/// ExportVariableModel.
		/// </summary>
		public BacnetVariableInstance Instance;
		/// <summary>
		/// Used to build the event-enrollment name; for example, "Temp1" gives "Event_Temp1".
		/// </summary>
		public string ObjectName;
		bool m_ContainsError;
		/// <summary>
		/// Controller, Channel and SourceDevice are used only to place the error reported when a
		/// notification class is missing.
		/// </summary>
		public Item Controller;
		public Item Channel;
		public Item SourceDevice;

		/// <summary>
		/// Latching flag: assigning true sets it and assigning false is ignored, so once any alarm
		/// export fails the params stay marked as erroneous.
		/// </summary>
		public bool ContainsError {
			get {
				return m_ContainsError;
			}
			set {
				if (value == true) {
					m_ContainsError = true;
				}
			}
		}

		public BacnetExporterParams (SetupImage.BacnetServerDeploy parent, DeployTaskParameters deployParams, BacnetVariableInstance instance, uint objectId, uint commUid, uint offset,
									 uint length, string objectName, Item controller, Item channel, Item device) : base(deployParams, offset, length, null) {
			this.m_Parent = parent;
			Device = null;
			Instance = instance;
			ObjectId = objectId;
			ObjectName = objectName;
			CommUid = commUid;
			Controller = controller;
			Channel = channel;
			SourceDevice = device;
		}

		/// <summary>
		/// Called once per alarmed variable in ExportVariableModel; the returned instance is
		/// combined with the EventEnrollment type into the enrollment object identifier.
		/// </summary>
		public uint GetNextEventEnrollmentId () {
			return m_Parent.GetNextEventEnrollmentId(Device);
		}
	}

	/// <summary>
	/// Exporter on the PlaceHoldersList level
	/// </summary>
	class BacnetCoreExporter : IServerVariableExporter {
		/// <summary>
		/// Names the BACnet server protocol as the one this exporter serves.
		/// </summary>
		public Protocol DefiningProtocol {
			get {
				return BacnetServerProtocol.Key;
			}
		}

		/// <summary>
		/// Returns the datatype GtCore BacnetTag for supported BacnetStandard data type object
		/// </summary>
		/// <param name="stdObjectType">The Bacnet standard object data type</param>
		/// <returns>The GtCore BacnetTag datatype present value</returns>
		static BacnetTag GetPresentValueTypeForStdObjects (BacnetDataPointType stdObjectType) {
			// Starts as Null, so EventEnrollment, Schedule and any type without a case all return
			// Null.
			var presentValueType = BacnetTag.Null;
			switch (stdObjectType) {
				case BacnetDataPointType.AnalogInput:
				case BacnetDataPointType.AnalogOutput:
				case BacnetDataPointType.AnalogValue:
					presentValueType = BacnetTag.Real;
					break;
				case BacnetDataPointType.BinaryInput:
				case BacnetDataPointType.BinaryOutput:
				case BacnetDataPointType.BinaryValue:
					presentValueType = BacnetTag.Enumerated;
					break;
				case BacnetDataPointType.MultistateInput:
				case BacnetDataPointType.MultistateOutput:
				case BacnetDataPointType.MultistateValue:
					presentValueType = BacnetTag.Uint;
					break;
				case BacnetDataPointType.EventEnrollment:
					break;
				case BacnetDataPointType.Schedule:
					break;
			}

			return presentValueType;
		}

		/// <summary>
		/// Accepts any library type that resolves to an elementary type; types without one are
		/// rejected.
		/// </summary>
		public bool Match (LibraryElement variableType) {
			return (variableType.TryToGetElementaryType(true) != null);
		}

		public IEnumerable<ServerVariableBase> ExportVariableModel(VariableModel varModel, object parameters) {
			var bacnetParameters = parameters as BacnetExporterParams;
			// A BACnet object identifier keeps the object type above bit 22 and the instance in
			// the low 22 bits. For example, 0x00400005 >> 22 gives type 1, with instance 5.
			var objectType = (BacnetDataPointType)(int)(bacnetParameters.ObjectId >> 22);
			var presentValueTagType = GetPresentValueTypeForStdObjects(objectType);

			// Reference to the alarm point configured on this variable; a null reference or a null
			// Element means no event-enrollment object is generated.
			var alarmPointVarModelRef = PropertyGridRulesBacnetProperties.AlarmPointTemp.Get(varModel);
			var varFqNameAndOffset = new FqNameAndOffset(varModel.VariableFullNameEscaped, bacnetParameters.Offset);
			// GetVariablesForDataPoint is lazy, so its metadata lookups, and any
			// InvalidOperationException they throw, run inside MoveNext here. The same model is
			// passed as metadata owner and as present-value source.
			using (IEnumerator<ServerVariableBase> nonAlarmVariableEnumerator = GetVariablesForDataPoint(bacnetParameters, varFqNameAndOffset, objectType, varModel, varModel).GetEnumerator()) {
				// An empty sequence means the object type is not one of the nine supported
				// data-point types; the variable is then skipped by returning null rather than an
				// empty list.
				if (nonAlarmVariableEnumerator.MoveNext() == false) {
					return null;
				}
				var exportedVariables = new List<ServerVariableBase>(7);
				// The do-while first stores the element already fetched by the initial MoveNext.
				do {
					exportedVariables.Add(nonAlarmVariableEnumerator.Current);
				} while(nonAlarmVariableEnumerator.MoveNext());

				if (alarmPointVarModelRef != null) {
					var alarmPointVarModel = alarmPointVarModelRef.Element;
					if (alarmPointVarModel != null) {
						uint nextEeObjectInstance = bacnetParameters.GetNextEventEnrollmentId();
						// Packs the EventEnrollment type into the top bits and the allocated
						// instance into the low 22 bits, mirroring how ObjectId is decoded above.
						uint eeObjectId = (uint)BacnetDataPointType.EventEnrollment << 22 | nextEeObjectInstance;
						var eventEnrollmentName = SH.Format("Event_{0}", bacnetParameters.ObjectName);

						// Write event state
						byte[] typeDataBom = { 0x91, 0x09 };
						// This and the next three constants are raw pre-encoded bytes, each bound
						// to one numbered property of the enrollment object rather than to PLC
						// memory.
						var eventStateExportVar = new ServerVariableConstant(bacnetParameters.DeployParams.Image, typeDataBom);
						eventStateExportVar.Address = new BacnetServerVariableAddress(bacnetParameters.DeployParams.Image, eeObjectId, 37u,
							BacnetTag.Enumerated);
						exportedVariables.Add(eventStateExportVar);

						// Write event parameter
						byte[] eventParam = { 0x9E, 0x0A, 0x01, 0x80, 0x19, 0x00, 0x2E, 0x2F, 0x9F };
						var eventParamExportVar = new ServerVariableConstant(bacnetParameters.DeployParams.Image, eventParam);
						eventParamExportVar.Address = new BacnetServerVariableAddress(bacnetParameters.DeployParams.Image, eeObjectId, 83u,
							BacnetTag.Null);
						exportedVariables.Add(eventParamExportVar);

						// Write monitored object identifier
						byte[] typeMoi = { 0x0C, (byte)(bacnetParameters.ObjectId >> 24), (byte)(bacnetParameters.ObjectId >> 16), (byte)(bacnetParameters.ObjectId >> 8), (byte)(bacnetParameters.ObjectId & 0xFF), 0x19, 0x55 };
						// typeMoi embeds ObjectId most significant byte first between fixed bytes,
						// so the enrollment refers to this data point; ObjectId 0x00400005
						// contributes 00 40 00 05.
						var movExportVar = new ServerVariableConstant(bacnetParameters.DeployParams.Image, typeMoi);
						movExportVar.Address = new BacnetServerVariableAddress(bacnetParameters.DeployParams.Image, eeObjectId, 78u,
							BacnetTag.Null);
						exportedVariables.Add(movExportVar);

						// Write Acknowledged Transition
						byte[] ackdTransitionValue = { 0x91, 0x00 };
						var ackdTransitionModel = new ServerVariableConstant(bacnetParameters.DeployParams.Image, ackdTransitionValue);
						ackdTransitionModel.Address = new BacnetServerVariableAddress(bacnetParameters.DeployParams.Image, eeObjectId, 103u,
							BacnetTag.Null);
						exportedVariables.Add(ackdTransitionModel);

						// Adds the enrollment's name, description and notification class, and
						// registers the alarm point with the device's matching class. A missing
						// class only sets ContainsError; the variables are still returned.
						foreach (var currVar in GetAlarmVariables(alarmPointVarModel, eeObjectId, eventEnrollmentName, bacnetParameters.Instance.NotificationClass,
							bacnetParameters.Device, bacnetParameters.DeployParams.Image, bacnetParameters, varModel, writeNotificationClass: true)) {
							exportedVariables.Add(currVar);
						}
					}
				}
				return exportedVariables;
			}
		}

		/// <summary>
		/// Lazily yields in a fixed order: the present value first, then per-family extras. Analog
		/// types add unit, minimum and maximum; binary input and output add polarity; all binary
		/// types add active and inactive texts; multistate types add state texts and state count.
		/// </summary>
		public static IEnumerable<ServerVariableBase> GetVariablesForDataPoint(BacnetExporterParams bacnetParameters, FqNameAndOffset varFqNameAndOffset, BacnetDataPointType dataType,
																						VariableModel exportedVariable, VariableModel presentValue) {
			var valueType = GetPresentValueTypeForStdObjects(dataType);
			var image = bacnetParameters.DeployParams.Image;
			switch (dataType) {
				case BacnetDataPointType.AnalogInput:
				case BacnetDataPointType.AnalogOutput:
				case BacnetDataPointType.AnalogValue:
				case BacnetDataPointType.BinaryInput:
				case BacnetDataPointType.BinaryOutput:
				case BacnetDataPointType.BinaryValue:
				case BacnetDataPointType.MultistateInput:
				case BacnetDataPointType.MultistateOutput:
				case BacnetDataPointType.MultistateValue: {
						// The present value is bound to live VM memory at the variable's offset,
						// using Length bytes and the tag chosen for the object family.
						var presentValueExporter = CreateVariableAddressProperty(presentValue, bacnetParameters, BacnetProperty.PresentValue, valueType, varFqNameAndOffset, bacnetParameters.Length);
						// Multistate present values get a linear transform tied to the USINT type
						// uid. The cast succeeds because CreateVariableAddressProperty always
						// builds a ServerVariableVM.
						if ((dataType == BacnetDataPointType.MultistateInput) || (dataType == BacnetDataPointType.MultistateOutput) || (dataType == BacnetDataPointType.MultistateValue)) {
							(presentValueExporter as ServerVariableVM).Transform = new LinearTransform(bacnetParameters.DeployParams.Image, BuiltInTypeVmUids.UsintTypeUid, 1, 1);
						}
						yield return presentValueExporter;
						break;
					}
				default:
					// Ends the iterator, so the later switches never run for other types and
					// callers see an empty sequence.
					yield break;
			}

			switch (dataType) {
				case BacnetDataPointType.AnalogInput:
				case BacnetDataPointType.AnalogOutput:
				case BacnetDataPointType.AnalogValue: {
						// Property 117 is filled from the variable's @bacnetUnitId metadata as a
						// 2-byte uint16.
						var busAssignAddressPath = ResolveVariableInstanceMetadataPath("@bacnetUnitId", exportedVariable, varFqNameAndOffset.Offset, bacnetParameters);
						var busAssignExporter = new ServerVariableMetadata(image, sizeof(ushort), "$uint16$", busAssignAddressPath, varFqNameAndOffset);
						busAssignExporter.Address = new BacnetServerVariableAddress(image, bacnetParameters.ObjectId, 117u, BacnetTag.Enumerated);
						yield return busAssignExporter;

						var minValueMetadataPath = ResolveVariableInstanceMetadataPath("@minValue", exportedVariable, varFqNameAndOffset.Offset, bacnetParameters);
						// Min and max use the present value's type name, Length and tag, so they
						// are encoded like the present value.
						var minValueExporter = new ServerVariableMetadata(image, bacnetParameters.Length, presentValue.Type.FullNameIdentifier.EscapedValue, minValueMetadataPath, varFqNameAndOffset);
						minValueExporter.Address = new BacnetServerVariableAddress(bacnetParameters.DeployParams.Image, bacnetParameters.ObjectId, (uint)BacnetProperty.MinPresValue, valueType);
						yield return minValueExporter;

						var maxValueMetadataPath = ResolveVariableInstanceMetadataPath("@maxValue", exportedVariable, varFqNameAndOffset.Offset, bacnetParameters);
						var maxValueExporter = new ServerVariableMetadata(image, bacnetParameters.Length, presentValue.Type.FullNameIdentifier.EscapedValue, maxValueMetadataPath, varFqNameAndOffset);
						maxValueExporter.Address = new BacnetServerVariableAddress(image, bacnetParameters.ObjectId, (uint)BacnetProperty.MaxPresValue, valueType);
						yield return maxValueExporter;
						break;
					}
			}

			switch (dataType) {
				case BacnetDataPointType.BinaryInput:
				case BacnetDataPointType.BinaryOutput: {
						// Polarity is a fixed constant taken from the property-grid value at
						// export time, not a metadata path.
						var polarityPropertyId = PropertyGridRulesBacnetProperties.PolarityTemp.Get(exportedVariable);
						var polarityExporter = new ServerVariableConstant(image, ((uint)polarityPropertyId));
						polarityExporter.Address = new BacnetServerVariableAddress(image, bacnetParameters.ObjectId, (uint)BacnetProperty.Polarity, BacnetTag.Enumerated);
						yield return polarityExporter;
						break;
					}
			}
			switch (dataType) {
				case BacnetDataPointType.BinaryInput:
				case BacnetDataPointType.BinaryOutput:
				case BacnetDataPointType.BinaryValue: {
						var trueTextMetadata = CommonMetadataProperties.TrueTextProperty.Get(exportedVariable);
						var trueTextMetadataPath = ResolveVariableInstanceMetadataPath("@trueText", exportedVariable, varFqNameAndOffset.Offset, bacnetParameters);
						// Size is the text's byte count from GetTextLength; a missing text gives 0
						// bytes, but its metadata path is still resolved.
						var trueTextMetadataExporter = new ServerVariableMetadata(image, GetTextLength(trueTextMetadata, BacnetTag.CharString), "$string$", trueTextMetadataPath, varFqNameAndOffset);
						trueTextMetadataExporter.Address = new BacnetServerVariableAddress(image, bacnetParameters.ObjectId, (uint)BacnetProperty.ActiveText, BacnetTag.CharString);
						yield return trueTextMetadataExporter;

						var falseactiveTextMetadata = CommonMetadataProperties.FalseTextProperty.Get(exportedVariable);
						var falseActiveTextMetadataPath = ResolveVariableInstanceMetadataPath("@falseText", exportedVariable, varFqNameAndOffset.Offset, bacnetParameters);
						var falseActiveTextMetadataExporter = new ServerVariableMetadata(image, GetTextLength(falseactiveTextMetadata, BacnetTag.CharString), "$string$", falseActiveTextMetadataPath, varFqNameAndOffset);
						falseActiveTextMetadataExporter.Address = new BacnetServerVariableAddress(image, bacnetParameters.ObjectId, (uint)BacnetProperty.InactiveText, BacnetTag.CharString);
						yield return falseActiveTextMetadataExporter;
						break;
					}
			}
			switch (dataType) {
				case BacnetDataPointType.MultistateInput:
				case BacnetDataPointType.MultistateOutput:
				case BacnetDataPointType.MultistateValue: {
						// State mappings from the property grid size the state-text buffer; null
						// or empty mappings leave length at 0.
						var name = PropertyGridRulesBacnetProperties.StateMappingsTemp.Get(exportedVariable);
						uint length = 0;
						if (name != null) {
							if (name.Count > 0) { // state 0 exists already
								// For example, texts "Off" and "On" give (6 + 10) + (4 + 10) = 30
								// bytes.
								foreach (var mapping in name) {
									length += GetTextLength(mapping.Text, BacnetTag.CharString) + 10; // taking care of field alignment 4 byte termination
								}
							}
						}
						// The element path supplies the texts and its /@count child supplies the
						// number of states.
						var stateStringTextMetadataPath = ResolveVariableInstanceMetadataPath("bacnetStateTexts", exportedVariable, varFqNameAndOffset.Offset, bacnetParameters);
						var stateStringMetadataExporter = new ServerVariableMetadata(image, length, "$string$", stateStringTextMetadataPath, varFqNameAndOffset);
						stateStringMetadataExporter.Address = new BacnetServerVariableAddress(image, bacnetParameters.ObjectId, (uint)BacnetProperty.StateText, BacnetTag.CharString);
						yield return stateStringMetadataExporter;

						var noOfStrStatesMetadataPath = ResolveVariableInstanceMetadataPath("bacnetStateTexts/@count", exportedVariable, varFqNameAndOffset.Offset, bacnetParameters);
						var noOfStrStatesMetadataExporter = new ServerVariableMetadata(image, sizeof(UInt16), "$uint16$", noOfStrStatesMetadataPath, varFqNameAndOffset);
						noOfStrStatesMetadataExporter.Address = new BacnetServerVariableAddress(image, bacnetParameters.ObjectId, (uint)BacnetProperty.NumberOfStates, BacnetTag.Uint);
						yield return noOfStrStatesMetadataExporter;
						break;
					}
			}
		}

		/// <summary>
		/// Lazily yields object name and description (both eeObjectName, when writeName), then the
		/// notification class constant (when writeNotificationClass). Registration with the
		/// device's notification class and error reporting only happen once enumeration passes the
		/// name entries.
		/// </summary>
		public static IEnumerable<ServerVariableBase> GetAlarmVariables(VariableModel alarmPoint, uint eeObjectId, string eeObjectName,
					uint notificationClassId, BacnetDeviceAddress device, SharkExecutableImage image, BacnetExporterParams parameters, VariableModel deployVariable, bool writeNotificationClass, bool writeName = true) {
			// Write object name
			if (writeName) {
				var objectNameExporter = new ServerVariableConstant(parameters.DeployParams.Image, eeObjectName);
				objectNameExporter.Address = new BacnetServerVariableAddress(parameters.DeployParams.Image, eeObjectId, (uint)BacnetProperty.ObjectName, BacnetTag.CharString);
				yield return objectNameExporter;

				var descriptionExporter = new ServerVariableConstant(parameters.DeployParams.Image, eeObjectName);
				descriptionExporter.Address = new BacnetServerVariableAddress(parameters.DeployParams.Image, eeObjectId, (uint)BacnetProperty.Description, BacnetTag.CharString);
				yield return descriptionExporter;
			}

			var varOffset = false;
			uint offset = 0;
			uint length = 0;


			// Only offset is used below; it locates the alarm point variable in the parsed VM
			// image for the notification event.
			alarmPoint.GetOffsetAndLength(image.VmImageSection.ParsedImage, out varOffset, out offset, out length);
			var varFqNameAndOffset = new FqNameAndOffset(alarmPoint.VariableFullNameEscaped, offset);
			var notificationClassPresent = false;

			// The first class whose ClassId matches gets the event. An empty list or no match
			// leaves notificationClassPresent false.
			for (int classIndex = 0; classIndex < device.NotificationClasses.Count; classIndex++) {
				notificationClassPresent = device.NotificationClasses[classIndex].ClassId == notificationClassId;
				if (notificationClassPresent) {
					var classEvent = new BacnetNotificationClassEvent(varFqNameAndOffset, eeObjectId);
					// Events are registered with notify type 0 and no time delay.
					classEvent.NotifyType = 0;
					classEvent.TimeDelay = TimeSpan.Zero;
					device.NotificationClasses[classIndex].Events.Add(classEvent);
					break;
				}
			}
			
			// The error is attached to the controller, channel and source device, and
			// ContainsError latches. Export still continues and the class id is still written
			// below.
			if(notificationClassPresent == false) {
				DeployTask.EmitError(
						parameters.Controller,
						new[] { parameters.Channel, parameters.SourceDevice },
						SH.Format(GT._("Unknown notification class '{0}' for server variable '{1}'"),
							notificationClassId,
							deployVariable.GetFullPathIdent().Value));
				parameters.ContainsError = true;
			}



			if (writeNotificationClass) {
				// Write notification class to BacnetObject&EE
				var ccExporter = new ServerVariableConstant(image, notificationClassId);
				ccExporter.Address = new BacnetServerVariableAddress(image, eeObjectId, (uint)BacnetProperty.NotificationClass, BacnetTag.Uint);
				yield return ccExporter;
			}
		}

		/// <summary>
		/// Resolves the Value resolution or value path for instance variables
		/// </summary>
		/// <param name="path"> Value resolution or value path</param>
		/// <param name="variableModel"></param>
		/// <param name="offset"> the address offset</param>
		/// <param name="bacnetParameters"> BacnetExporterParams</param>
		/// <returns>the value resolution or value path</returns>
		static string ResolveVariableInstanceMetadataPath(string path, VariableModel variableModel, uint offset, BacnetExporterParams bacnetParameters) {
			// Expects the image metadata to be a MetadataSectionV2; the path is resolved against
			// its document and the image's uid mapper.
			var metadataDoc = (bacnetParameters.DeployParams.Image.Metadata as MetadataSectionV2).MetadataDocument;
			var uidMapper = bacnetParameters.DeployParams.Image.UidMapper;
			string metadataPath;
			if(MetadataPropertyExportHelpers.TryResolveVariableInstaceMetadataPath(path, variableModel, offset, uidMapper, metadataDoc, out metadataPath) == false) {
				// Because callers run inside iterators, this surfaces during enumeration and
				// aborts the export of the whole variable.
				throw new InvalidOperationException("Unable to find metadata");
			}

			return metadataPath;
		}

		/// <summary>
		/// Gets the Text length for a 4byte aligned active or inactive text
		/// </summary>
		/// <param name="activeText">The state text</param>
		/// <param name="typeTag">The Bacnet tag for this particular text</param>
		/// <returns>the 4byte aligned text length</returns>
		static UInt32 GetTextLength(string activeText, BacnetTag typeTag) {
			// A null text is sized as 0 bytes.
			if(activeText == null) {
				return 0;
			}

			switch (typeTag) {
				case BacnetTag.BitString:
					// Bits are rounded up to whole bytes; for example, length 10 gives (17 & -8) =
					// 16, and 16 / 8 = 2 bytes.
					return (uint)(((activeText.Length + 8 - 1) & -8) / 8);
				case BacnetTag.CharString:
					// Two bytes per UTF-16 character, so "On" gives 4; no padding is added here.
					return Convert.ToUInt32(activeText.Length * 2);
				case BacnetTag.OctetString:
					return Convert.ToUInt32(activeText.Length);
				default:
					return Convert.ToUInt32(activeText.Length * 2);
			}
		}

		static ServerVariableBase CreateVariableAddressProperty(VariableModel varModel, BacnetExporterParams bacnetParameters, BacnetProperty bacnetProperty,
																BacnetTag valueType, FqNameAndOffset varFqNameAndOffset, uint length) {
			// Forwards the enum's numeric value as the property id.
			return CreateVariableAddressProperty(varModel, bacnetParameters, (uint)bacnetProperty, valueType, varFqNameAndOffset, length);
		}

		static ServerVariableBase CreateVariableAddressProperty(VariableModel varModel, BacnetExporterParams bacnetParameters, uint propertyId,
																BacnetTag valueType, FqNameAndOffset varFqNameAndOffset, uint length) {
			// Binds the property to VM memory at the given name and offset, length bytes long and
			// typed by the variable's escaped type name, then addresses it at ObjectId with the
			// given property and tag.
			var vmVariable = new ServerVariableVM(bacnetParameters.DeployParams.Image, varFqNameAndOffset, length, varModel.Type.FullNameIdentifier.EscapedValue);
			vmVariable.Address = new BacnetServerVariableAddress(bacnetParameters.DeployParams.Image, bacnetParameters.ObjectId, propertyId, valueType);
			return vmVariable;
		}
	}
}
