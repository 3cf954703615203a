/*
 * Validation helpers for HMI template export and for HMI property editing. The memory checks list
 * the exported files and drop hidden ones. They compare file name lengths, file sizes, the total
 * size and the file count with the target device's hardware capabilities, and yield an error or a
 * warning for each breach. They then record the usage in the device's hardware resources and
 * report fill percentages. The numeric checks take a value range from a link's data type section
 * or ST type, narrow it with min, max and step properties, and the state mapping overloads all end
 * in one range-based check. Other helpers check culture support, terminal connections and user
 * group usage, collect distinct number ranges, and build type predicates and validators for
 * variable dialogs and links.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
	public static class HmiTemplateValidationHelpers
	{
		/// <summary>
		/// Keeps only paths whose part after the prefix has no segment starting with a dot after
		/// either separator. For example, with prefix "C:\out", "C:\out\.git\x" leaves "\.git\x"
		/// and is dropped, while "C:\out\a.png" leaves "\a.png" and is kept. Each path must be at
		/// least as long as the prefix, or Remove throws. A dot folder inside the prefix itself is
		/// not tested.
		/// </summary>
		private static string[] RemoveHiddenFiles(string pathPrefix, string[] files)
		{
			int pathPrefixLen = string.IsNullOrEmpty(pathPrefix) ? 0 : pathPrefix.Length;
			return files.Where(i => { string codeSectionStriped = i.Remove(0, pathPrefixLen); return !codeSectionStriped.Contains("\\.") && !codeSectionStriped.Contains("/."); }).ToArray();
		}

		public static IEnumerable<ValidationResult> ValidateMemoryConstraintsForExport(Item targetDevice, string phase, string capsKey, string memoryKey, string directory, bool treatAsErrors)
		{
			// GetFiles returns paths that begin with the given directory string, so that string
			// can serve as the prefix that later length checks cut off.
			var files = Directory.GetFiles(directory, "*", SearchOption.AllDirectories);
			return ValidateMemoryConstraintsForExport(targetDevice, phase, capsKey, memoryKey, directory, files, treatAsErrors);
		}

		public static IEnumerable<ValidationResult> ValidateMemoryConstraintsForExport(Item targetDevice, string phase, string capsKey, string memoryKey, string filePathPrefix, string[] filePaths, bool treatAsErrors)
		{
			// Without hardware capabilities the iterator yields nothing and records no resource
			// usage.
			var caps = TerminalProperties.HwCapabilities.Get(targetDevice);
			if (caps != null)
			{
				// -2 marks a missing key, so a missing value can be told apart from a stored -1.
				// The total size then falls back to -1, and a negative limit means unlimited.
				int maxTotalSize = caps.TryGetValue(SH.Format("{0}.size", memoryKey), -2);
				{
					if (maxTotalSize == -2) maxTotalSize = -1;
				}
				// The per-file size limit is looked up under capsKey first, then under memoryKey,
				// and is -1 (unlimited) if both are missing.
				int maxFileSize = caps.TryGetValue(SH.Format("{0}.maxfilesize", capsKey), -2);
				{
					if (maxFileSize == -2) maxFileSize = caps.TryGetValue(SH.Format("{0}.maxfilesize", memoryKey), -1);
				}
				// The file count and name length limits come only from memoryKey; -1 turns each
				// check off.
				int maxFilesCount = caps.TryGetValue(SH.Format("{0}.maxfiles", memoryKey), -1);
				int maxFilenameLength = caps.TryGetValue(SH.Format("{0}.maxfilenamelength", memoryKey), -1);

				string[] files = RemoveHiddenFiles(filePathPrefix, filePaths);
				// The count is taken after hidden files are removed, so dot files never count
				// against the limit.
				var exportFilesCount = files.Count();
				long exportTotalSize = 0;
				for (int i = 0; i < files.Length; i++)
				{
					// The length is measured relative to the prefix and includes the leading
					// separator. For example, prefix "C:\out" and file "C:\out\img\a.png" give
					// "\img\a.png", which is 10 characters.
					var filenameLengthDiff = files[i].Length - filePathPrefix.Length;
					if (maxFilenameLength >= 0 && filenameLengthDiff > maxFilenameLength)
					{
						var message = SH.Format(GT._("{0} - Length of file name '{1}' is greater than target platform permitt (Required {2}, available {3})."), phase, files[i], filenameLengthDiff, maxFilenameLength);
						if (treatAsErrors)
							yield return ValidationResult.CreateError(message);
						else
							yield return ValidationResult.CreateWarning(message);
					}
					// The size is read from disk during enumeration, so each listed file must
					// still exist. The sum is a long, while the limits are ints.
					var info = new FileInfo(files[i]);
					exportTotalSize += info.Length;
					if (maxFileSize >= 0 && info.Length > maxFileSize)
					{
						// Sizes are shown in kB using 1024 as the divisor; 1536 bytes prints as
						// 1.5.
						var message = SH.Format(GT._("{0} - Filename '{1}' has greater size than target platform permitt (Required {2:#.#} kB, available {3:#.#} kB)."), phase, files[i], info.Length / 1024.0, maxFileSize / 1024.0);
						if (treatAsErrors)
							yield return ValidationResult.CreateError(message);
						else
							yield return ValidationResult.CreateWarning(message);
					}
				}
				// The total is checked only after every file has been summed, so this yields at
				// most one result.
				if (maxTotalSize >= 0 && exportTotalSize > maxTotalSize)
				{
					var message = SH.Format(GT._("{0} - Total size of exported files is greater than target platform permitt (Required {1:#.#} kB, available {2:#.#} kB)."), phase, exportTotalSize / 1024.0, maxTotalSize / 1024.0);
					if (treatAsErrors)
						yield return ValidationResult.CreateError(message);
					else
						yield return ValidationResult.CreateWarning(message);
				}
				if (maxFilesCount >= 0 && exportFilesCount > maxFilesCount)
				{
					var message = SH.Format(GT._("{0} - Number of exported files is greater than target platform permitt (Required {1}, available {2})."), phase, exportFilesCount, maxFilesCount);
					if (treatAsErrors)
						yield return ValidationResult.CreateError(message);
					else
						yield return ValidationResult.CreateWarning(message);
				}

				// Because this is a lazy iterator, usage is recorded only when a caller enumerates
				// this far, and again on every new enumeration. Usage is recorded even when errors
				// were yielded above.
				var resources = ControllerProperties.HwResources.Get(targetDevice);
				if (resources != null)
				{
					resources.AddResourceUsage(HwResourceType.HmiData, capsKey + "FilesCount", exportFilesCount);
					resources.AddResourceUsage(HwResourceType.HmiData, capsKey + "FilesSize", exportTotalSize);

					// A strictly positive limit is required because a zero limit would make the
					// percentage infinite or NaN. For example, 30 files with a limit of 120
					// reports 25 %.
					if (maxFilesCount > 0)
						yield return ValidationResult.CreateInfo(SH.Format(GT._("{0} - Files count is at {1:0.#} % ({2} of {3} files allowed)"), phase, 100.0 * exportFilesCount / maxFilesCount, exportFilesCount, maxFilesCount));
					if (maxTotalSize > 0)
						yield return ValidationResult.CreateInfo(SH.Format(GT._("{0} - Files occupy {1:0.#} % of the reserved area ({2:#.#} kB of {3:#.#} kB)"), phase, 100.0 * exportTotalSize / maxTotalSize, exportTotalSize / 1024.0, maxTotalSize / 1024.0));
				}
			}
		}

		/// <summary>
		/// Returns an error for a missing value. Otherwise it takes the numeric range from the
		/// link's type section, else from its variable type, else from Real, then narrows that
		/// range with the min, max and step properties. It returns Ignored for bool types when
		/// ignoreBool is set, and also when no range is found.
		/// </summary>
		public static ValidationResult MinMaxStepValidationImplementation(object target, double? value,
			PropertyDefinitionBase<double?> property, PropertyDefinitionBase linkProperty,
			PropertyDefinitionBase<double?> minProperty, PropertyDefinitionBase<double?> maxProperty, PropertyDefinitionBase<double?> stepProperty,
			bool ignoreBool = false)
		{
			if (value == null)
				return ValidationResult.CreateError(HmiTemplateValidationErrors.ValueEmptyOrMissing);

			var val = value.Value;

			var hmiLink = linkProperty.Get(target) as IHmiLinkBase;
			bool isCategorySet = false;
			Tuple<double, double> numRange = null;
			bool isIntegerReq = false;
			{
				if (LinkHelpers.TryGetTypeSection(hmiLink, out var typeSection))
				{
					isCategorySet = true;
					// The Try result is not checked here; only whether numRange ends up non-null
					// decides what happens below.
					TypeExtensions.TryGetVariableNumberRange(typeSection, out numRange, out isIntegerReq);
					if (ignoreBool && (typeSection.IsBoolTPG() || (typeSection.TryGetElementaryTypeKind(out var kind) && kind.IsBoolKind())))
						return ValidationResult.Ignored;
				}
				else if (LinkHelpers.TryGetVariableType(hmiLink, out var typeBase))
				{
					isCategorySet = true;
					TypeExtensions.TryGetVariableNumberRange(typeBase, out numRange, out isIntegerReq);
					if (ignoreBool && (typeBase.IsBoolTPG() || typeBase.IsBoolVariableType()))
						return ValidationResult.Ignored;
				}
			}

			// The empty body is intended: only the out values matter. Without a link type the Real
			// range is used, and if even that lookup fails, numRange stays null and the result is
			// Ignored.
			if (!isCategorySet && TypeExtensions.TryGetVariableNumberRange(ElementaryType.Real, out numRange, out isIntegerReq)) { }
			if (numRange != null)
			{
				numRange = HmiTypeExtensions.ApplyPropertyValueLimits(property, target, numRange, minProperty, maxProperty, stepProperty);
				// For integer types the value is rounded up before the comparison. For example,
				// 3.2 is checked as 4.
				if (isIntegerReq) val = Math.Ceiling(val);
				// A range whose minimum is above its maximum means the other limits rule out every
				// value.
				if (numRange.Item1 > numRange.Item2 || numRange.Item2 < numRange.Item1)
					return ValidationResult.CreateError(GT._("No available value range, check other limits."));

				if ((val < numRange.Item1 || val > numRange.Item2))
					return ValidationResult.CreateError(
						SH.Format(HmiTemplateValidationErrors.NumberRangeError, numRange.Item1.ToString(),
							numRange.Item2.ToString()));
				return ValidationResult.OK;
			}

			return ValidationResult.Ignored;
		}

		/// <summary>
		/// Checks the min and max properties against the type's range, treating a missing value as
		/// 0. For integer types it also requires min, max and step to be whole numbers; for
		/// example, a min of 2.5 leaves 0.5 after % 1 and fails. The checks run in the order min,
		/// max, step, and the first failure is returned. A type with no numeric range gives
		/// Ignored.
		/// </summary>
		public static ValidationResult MinMaxStepOffsetTypeValidationImplementation(object target, DataTypeSection typeSection,
			PropertyDefinitionBase<double?> minProperty, PropertyDefinitionBase<double?> maxProperty, PropertyDefinitionBase<double?> stepProperty )
		{
			if (TypeExtensions.TryGetVariableNumberRange(typeSection, out var numRange, out var isInteger))
			{
				double minVal = minProperty.Get(target) ?? 0;
				if (minVal < numRange.Item1)
					return ValidationResult.CreateError(SH.Format(GT._("Invalid value in {0}"),
						minProperty.GetMetadataDisplayName()));
				double maxVal = maxProperty.Get(target) ?? 0;
				if (maxVal > numRange.Item2)
					return ValidationResult.CreateError(SH.Format(GT._("Invalid value in {0}"),
						maxProperty.GetMetadataDisplayName()));

				if (isInteger)
				{
					if (Math.Abs(minVal % 1) >= double.Epsilon)
						return ValidationResult.CreateError(SH.Format(GT._("Invalid value in {0}"),
							minProperty.GetMetadataDisplayName()));
					if (Math.Abs(maxVal % 1) >= double.Epsilon)
						return ValidationResult.CreateError(SH.Format(GT._("Invalid value in {0}"),
							maxProperty.GetMetadataDisplayName()));
					if (Math.Abs((stepProperty.Get(target) ?? 0) % 1) >= double.Epsilon)
						return ValidationResult.CreateError(SH.Format(GT._("Invalid value in {0}"),
							stepProperty.GetMetadataDisplayName()));
				}

				return ValidationResult.OK;
			}

			return ValidationResult.Ignored;
		}

		public static ValidationResult StateMappingsTypeRangesValidationImplementation(StateMappings stateMappings, HmiLinkBase link)
		{
			Tuple<double, double> typeRange;
			bool isInteger;
			// The type section wins over the variable type. A type with no numeric range falls
			// back to the Int range, and a link with neither a section nor a type gives Ignored.
			if (LinkHelpers.TryGetTypeSection(link, out var typeSection))
			{
				if (!TypeExtensions.TryGetVariableNumberRange(typeSection, out typeRange, out isInteger))
					TypeExtensions.TryGetVariableNumberRange(ElementaryType.Int, out typeRange, out isInteger);
			}
			else if (LinkHelpers.TryGetVariableType(link, out var typeBase))
			{
				if (!TypeExtensions.TryGetVariableNumberRange(typeBase, out typeRange, out isInteger))
					TypeExtensions.TryGetVariableNumberRange(ElementaryType.Int, out typeRange, out isInteger);
			}
			else return ValidationResult.Ignored;
			return StateMappingsTypeRangesValidationImplementation(stateMappings, typeRange, isInteger);
		}

		public static ValidationResult StateMappingsTypeRangesValidationImplementation(StateMappings stateMappings, DataTypeSection typeSection)
		{
			if (!TypeExtensions.TryGetVariableNumberRange(typeSection, out var typeRange, out var isInteger))
			{
				TypeExtensions.TryGetVariableNumberRange(ElementaryType.Int, out typeRange, out isInteger);
			}
			return StateMappingsTypeRangesValidationImplementation(stateMappings, typeRange, isInteger);
		}

		/// <summary>
		/// Mapping values are decimals. A type bound outside decimal's range (about ±7.9e28) would
		/// overflow when cast to decimal, so such a bound is compared in double instead; the flags
		/// below are true exactly in that case. Bounds inside that range are compared exactly as
		/// decimals.
		/// </summary>
		public static ValidationResult StateMappingsTypeRangesValidationImplementation(StateMappings stateMappings, Tuple<double, double> typeRange, bool isInteger)
		{
			double varMin = typeRange.Item1;
			double varMax = typeRange.Item2;
			bool variablePropertyHasMinLimit = varMin > (double)decimal.MaxValue || varMin < -(double)decimal.MaxValue;
			bool variablePropertyHasMaxLimit = varMax > (double)decimal.MaxValue || varMax < -(double)decimal.MaxValue;

			// The first failing mapping is returned. An empty mapping set gives OK.
			foreach (StateMapping mapping in stateMappings)
			{
				if (isInteger && Math.Abs(mapping.Value % 1) != 0)
					return HmiTemplateValidationErrors.CreateUnsupportedValueError(mapping);

				if ((variablePropertyHasMinLimit) 
						? (double)mapping.Value < varMin : mapping.Value < (decimal)varMin)
					return HmiTemplateValidationErrors.CreateUnsupportedValueError(mapping);

				if ((variablePropertyHasMaxLimit)
						? (double)mapping.Value > varMax : mapping.Value > (decimal)varMax)
					return HmiTemplateValidationErrors.CreateUnsupportedValueError(mapping);
			}

			return ValidationResult.OK;
		}

		/// <summary>
		/// Returns false with an OK result when the capabilities report no language support,
		/// leaving culture null. It returns false with an error when the device culture is not in
		/// the platform's language list, or when that list is missing. It returns true only when
		/// the culture is listed, so callers must read validationResult to tell the two false cases
		/// apart.
		/// </summary>
		public static bool TryGetExportPlatformCulture(Item targetDevice, ControllerHwCapabilities caps, string capsKey, PropertyDefinitionBase<string> cultureProperty, out string culture, out ValidationResult validationResult)
		{
			validationResult = ValidationResult.OK;
			if (caps.TryGetValue(string.Format("{0}.languagesupport", capsKey), 0) != 0)
			{
				culture = cultureProperty.Get(targetDevice);
				var langs = caps.TryGetValue<IEnumerable<string>>(string.Format("{0}.languages.l", capsKey), null);
				if (langs == null || !langs.Contains(culture))
				{
					validationResult = ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.UnsupportedLangugeForExport, culture));
					return false;
				}
				return true;
			}
			else culture = null;
			return false;
		}

		/// <summary>
		/// For each registered connection whose element is a "dataSource" or "controller" item, it
		/// emits error-level property validation of the connection's source in the default
		/// validator group, tagged with the template item and the connection item. It also warns
		/// when no image can be retrieved.
		/// </summary>
		public static void ValidateTerminalConnections<TTemplate, TConnStorage>(BuildHmiTemplateBaseBundleParameters<TTemplate, TConnStorage>parameters, Item templateItem, ControllerHwCapabilities caps, string connectionLimitCaps) 
			where TTemplate: IHmiTemplate 
			where TConnStorage : ConnectionInfoStorage
		{
			var connections = parameters.GetRegisteredConnections();
			for (int i = 0; i < connections.Length; i++)
			{
				var item = connections[i].GetElementSafe(null);
				if (item.IsAnyItemOf("dataSource", "controller"))
				{
					if (parameters.TryGetConnection(connections[i], out int dataIdx, out var connData))
					{
						var source = connData.Source;
						if (source != null)
						{
							foreach (var prop in source.CommonPropertyValidation(parameters.DeployPlatform, parameters.TargetDevice, 
								ValidationResult.Levels.Error, new[] { "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup" }))
							{
								// Item1 is the property that failed and Item2 its result.
								parameters.EmitValidationResult(prop.Item2, new Item[] { templateItem, item }, property: prop.Item1);
							}
						}
					}
					// The image check runs even when TryGetConnection fails or the source is null.
					if (parameters.GetRetrieveImage(item) == null)
						parameters.EmitValidationResult(ValidationResult.CreateWarning(HmiTemplateValidationErrors.ImageMissingOrEmpty), new Item[] { templateItem, item });
				}
			}

			if (connectionLimitCaps != null)
			{
				// A missing limit reads as -1, and then the connection count is not limited.
				var conLimit = caps.TryGetValue(connectionLimitCaps, -1);
				// Every registered connection counts toward the limit, not only the data source
				// and controller ones checked above.
				var connectionCount = connections.Length;
				if (conLimit >= 0 && connectionCount > conLimit)
				{
					parameters.EmitValidationResult(ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.TooManyTerminalConnections, connectionCount, conLimit)));
				}
			}
		}

		/// <summary>
		/// Each read and write group id is resolved by GetGroupById. An unresolved id gives a
		/// warning, and so does an internal group (negative ID) that is not in internalGroups. A
		/// resolved group must also allow reading, or writing, as its list requires. The groups
		/// dictionary is never filled, so repeated ids produce repeated warnings.
		/// </summary>
		public static IEnumerable<ValidationResult> ValidateUserInternalGroupsUsage(IEnumerable<int> readGroups, IEnumerable<int> writeGroups, GroupsParameters[] internalGroups)
		{
			var groups = new Dictionary<int, GroupsParameters>();

			{
				foreach (var r in readGroups)
				{
					if (!groups.TryGetValue(r, out var g))
					{
						g = GroupsEditorHelpers.GetGroupById(r);
						if (g == null)
							yield return ValidationResult.CreateWarning(SH.Format(GT._("Unresolved group id '{0}'"), r));
						else if (g.ID < 0 && Array.IndexOf(internalGroups, g) == -1)
							yield return ValidationResult.CreateWarning(SH.Format(GT._("UserGroup '{0}' has no use in current context"), g.Name));
					}
					// A group flagged as out of context above still gets this read permission
					// check; an unresolved id does not.
					if (g != null && !GroupsParametersInternalProperties.AllowRead.Get(g))
						yield return ValidationResult.CreateWarning(SH.Format(GT._("UserGroup '{0}' has no use as read group in current context"), g.Name));
				}
			}

			{
				foreach (var w in writeGroups)
				{
					if (!groups.TryGetValue(w, out var g))
					{
						g = GroupsEditorHelpers.GetGroupById(w);
						if (g == null)
							yield return ValidationResult.CreateWarning(SH.Format(GT._("Unresolved group id '{0}'"), w));
						else if (g.ID < 0 && Array.IndexOf(internalGroups, g) == -1)
							yield return ValidationResult.CreateWarning(SH.Format(GT._("UserGroup '{0}' has no use in current context"), g.Name));
					}
					if (g != null && !GroupsParametersInternalProperties.AllowWrite.Get(g))
						yield return ValidationResult.CreateWarning(SH.Format(GT._("UserGroup '{0}' has no use as write group in current context"), g.Name));
				}
			}
		}

		/// <summary>
		/// A null write returns both read and read-write groups, true only read-write groups, and
		/// false only read groups. Locked lists are skipped, and each id is yielded once, lazily,
		/// in first-seen order. For example, a user with read groups {1,2} and write groups {2,3}
		/// and a null write yields 1, 2, 3.
		/// </summary>
		public static IEnumerable<int> GetDirectlyAssignedGroups(
			IEnumerable<UserRightsParameters> users,
			bool? write)
		{
			var used = new List<int>();
			foreach (var user in users)
			{
				if (write != true && !user.IsReadGroupsLocked)
				{
					foreach (var g in GroupsEditorHelpers.GetGroupIdList(user.ReadGroups))
					{
						if (used.IndexOf(g) == -1)
						{
							used.Add(g);
							yield return g;
						}
					}
				}
				if (write != false && !user.IsWriteGroupsLocked)
				{
					foreach (var g in GroupsEditorHelpers.GetGroupIdList(user.ReadWriteGroups))
					{
						if (used.IndexOf(g) == -1)
						{
							used.Add(g);
							yield return g;
						}
					}
				}
			}
		}

		/// <summary>
		/// The callbacks run for every typed link, repeats included, but each range is added once
		/// per full name identifier. The identifier is marked before the range lookup, so a type
		/// without a range is not looked up again. Links with no type are skipped.
		/// </summary>
		public static TypeNumberRangeInfo[] ExtractNumberRanges(IEnumerable<IHmiLinkBase> hmiLinks, Action<Type> typeAction, Action<DataTypeSection> typeSectionAction)
		{
			var added = new HashSet<IIdentifier>();
			var numberRanges = new List<TypeNumberRangeInfo>();
			foreach (var link in hmiLinks)
			{
				if (LinkHelpers.TryGetTypeSection(link, out var typeSection))
				{
					if (typeSectionAction != null)
						typeSectionAction(typeSection);

					if (added.Add(typeSection.GetFullNameIdentifier()) && typeSection.TryGetNumberRangeInfo(out var range))
						numberRanges.Add(range);
				}
				else if (LinkHelpers.TryGetVariableType(link, out var type) && type != null)
				{
					if (typeAction != null)
						typeAction(type);

					if (added.Add(type.FullNameIdentifier) && type.TryGetNumberRangeInfo(out var range))
						numberRanges.Add(range);
				}
			}
			return numberRanges.ToArray();
		}

		public static bool EvaluateIDialogItemVariableTypePredicate(IDialogItemWrapper item, Func<Type, bool> stTypePredicate, Func<ITypeDefinition, bool> typeDefinitionPredicate)
		{
			// The case order decides the result when a wrapper implements several interfaces. Data
			// source and instance items use the type definition predicate, while library element
			// and variable model items use the ST type predicate. A null type or any other wrapper
			// gives false.
			switch (item)
			{
				case IDialogItemWrapperWithDataSourceVariable source:
					return source.Type != null && typeDefinitionPredicate(source.Type);
				case IDialogItemWrapperWithInstanceModel instance:
					return instance.Type != null && typeDefinitionPredicate(instance.Type);
				case IDialogItemWrapperWithLibraryElement libraryElement:
					return libraryElement.Type != null && stTypePredicate(libraryElement.Type);
				case IDialogItemWrapperWithVariableModel variableModel:
					return variableModel.Type != null && stTypePredicate(variableModel.Type);
			}
			return false;
		}

		public static Func<object, IDialogItemWrapper, ValidationResult> CreateDefaultLinkDialogPredicate(Func<Type, bool> stTypePredicate, Func<ITypeDefinition, bool> typeDefinitionPredicate)
		{
			// The first argument is ignored. A null item or an unmatched wrapper falls through to
			// the generic error, unlike the link validator, which returns Ignored for a null link.
			return (_ , item) =>
			{
				switch (item)
				{
					case IDialogItemWrapperWithDataSourceVariable source:
						if (source.Type != null && typeDefinitionPredicate(source.Type))
							return ValidationResult.OK;
						break;
					case IDialogItemWrapperWithInstanceModel instance:
						if (instance.Type != null && typeDefinitionPredicate(instance.Type))
							return ValidationResult.OK;
						break;
					case IDialogItemWrapperWithLibraryElement libraryElement:
						if (libraryElement.Type != null && stTypePredicate(libraryElement.Type))
							return ValidationResult.OK;
						break;
					case IDialogItemWrapperWithVariableModel variableModel:
						if (variableModel.Type != null && stTypePredicate(variableModel.Type))
							return ValidationResult.OK;
						break;
				}

				return HmiTemplateValidationErrors.InvalidVariableTypeGenericError;
			};
		}

		// The forms the SCADA data point table's gadget rules (156) call: their predicates judge an ST type
		// and a data type section (the image's type, which is the dialog items' type definition where one is a section)

		/// <summary>The link's data type section, else its ST type, judged by the predicates; false without either.</summary>
		public static bool EvaluateLinkVariableTypePredicate(IHmiLinkBase link, Func<Type, bool> stTypePredicate, Func<DataTypeSection, bool> typeSectionPredicate)
		{
			if (link == null)
				return false;
			// The data type section wins; the ST type is consulted only when the link has no
			// section.
			if (LinkHelpers.TryGetTypeSection(link, out var typeSection))
				return typeSectionPredicate(typeSection);
			return LinkHelpers.TryGetVariableType(link, out var type) && type != null && stTypePredicate(type);
		}

		/// <summary>A link validator: OK on a match, Ignored without a link, else the generic invalid type error.</summary>
		public static Func<object, HmiLinkBase, ValidationResult> CreateDefaultLinkValidator(Func<Type, bool> stTypePredicate, Func<DataTypeSection, bool> typeSectionPredicate)
		{
			return (_, link) =>
			{
				if (EvaluateLinkVariableTypePredicate(link, stTypePredicate, typeSectionPredicate))
					return ValidationResult.OK;
				return link == null ? ValidationResult.Ignored : HmiTemplateValidationErrors.InvalidVariableTypeGenericError;
			};
		}

		/// <summary>A linked variable validator: its correct offset data's type section judged, else the offset data error.</summary>
		public static Func<object, ILinkedVariable, ValidationResult> CreateDefaultLinkedVariablePredicate(Func<DataTypeSection, bool> typeSectionPredicate)
		{
			return (_, variable) =>
			{
				// When the offset data cannot be read, whatever GetOffsetDataSafe produced is
				// passed to the error factory.
				if (!variable.GetOffsetDataSafe(out var offsetData))
					return HmiTemplateValidationErrors.CreateInvalidOffsetDataError(offsetData);
				// A type section that is not a DataTypeSection fails with the generic type error
				// without calling the predicate.
				return offsetData.TypeSection is DataTypeSection section && typeSectionPredicate(section)
					? ValidationResult.OK
					: HmiTemplateValidationErrors.InvalidVariableTypeGenericError;
			};
		}

		/// <summary>
		/// Adapts the section predicate, so data source and instance items whose type definition is
		/// not a DataTypeSection evaluate to false.
		/// </summary>
		public static bool EvaluateIDialogItemVariableTypePredicate(IDialogItemWrapper item, Func<Type, bool> stTypePredicate, Func<DataTypeSection, bool> typeSectionPredicate)
		{
			return EvaluateIDialogItemVariableTypePredicate(item, stTypePredicate, AsTypeDefinitionPredicate(typeSectionPredicate));
		}

		public static Func<object, IDialogItemWrapper, ValidationResult> CreateDefaultLinkDialogPredicate(Func<Type, bool> stTypePredicate, Func<DataTypeSection, bool> typeSectionPredicate)
		{
			return CreateDefaultLinkDialogPredicate(stTypePredicate, AsTypeDefinitionPredicate(typeSectionPredicate));
		}

		/// <summary>
		/// Turns a section predicate into a type definition predicate that is false for every
		/// non-section definition.
		/// </summary>
		private static Func<ITypeDefinition, bool> AsTypeDefinitionPredicate(Func<DataTypeSection, bool> typeSectionPredicate)
		{
			return type => type is DataTypeSection section && typeSectionPredicate(section);
		}
	}
}
