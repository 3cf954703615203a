/*
 * Builds the project metadata carried in the deploy image. PrepareMetadata creates a WBXML
 * document rooted at <metadata> that holds device, project, variables and types nodes;
 * PrepareMetadata2 later appends the OEM key list, and the alarm task adds its own list. While
 * variables and type fields are exported, each exportable property found on a member is recorded
 * in a thread-static map keyed by the member's type. The types pass then writes those properties
 * onto the matching type entries, so variables must be filled before types. The thread-static
 * state lives only for one CreateMetadataSectionVersion2 call and is cleared in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;
using static RALROVO.SharkPLC.IDE.Definitions.ItemProperties;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;
using SectionFlags = RALROVO.SharkPLC.ImageParser.Flags;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	static partial class SetupImage
	{
		/// <summary>
		/// For each library type, the exportable properties found on variables or fields of that
		/// type. CreateMetadataSectionVersion2 creates it, FillVariablesNode and
		/// ProcessFieldsForStructured fill it, and FillTypesNode reads it. ThreadStatic gives each
		/// thread its own map.
		/// </summary>
		[ThreadStatic]
		private static Dictionary<Type, HashSet<PropertyDefinitionBase>>? m_UsedProperties;

		/// <summary>
		/// Scratch array that ProcessFieldsForStructured hands to its LocalBuffer. The array the
		/// buffer ends with is stored back, so a grown array serves the next call. It is null
		/// outside CreateMetadataSectionVersion2.
		/// </summary>
		[ThreadStatic]
		private static Variable?[]? m_VariablesBufffer;

		/// <summary>
		/// Writes flat name/value metadata into a MetadataSectionV1. The active configuration is
		/// looked up through the UI context's Send, and cfg is read after that call returns. With
		/// no active configuration, the author becomes '&lt;unknown&gt;'.
		/// </summary>
		private static void CreateMetadataSectionVersion1(DeployTaskParameters param)
		{
			// для будующей 35 версии прошивки - метадата в плоском виде 
			var metaSection = new MetadataSectionV1(param.Image);
			param.Image.Metadata = metaSection;

			Item? cfg = null;
			GlobalContext.UIContext!.Send(state => { cfg = GlobalContext.LookupManager.GlobalLookup["configuration"].OfType<Item>().FirstOrDefault(x => IsActiveConfigurationRootProperty.Get(x)); }, null);

			var prop = cfg is not null
				? Author.Get(cfg)
				: "<unknown>";

			// A null or empty author gives a warning and is then left out of the section, because
			// ReplaceMeta runs only for non-empty values.
			if (prop == null || prop == "")
			{
				DeployTask.EmitWarning(param.Controller, null, GT._("No author specified. Please enter author in Profile Properties."));
			}

			if (!string.IsNullOrEmpty(prop))
			{
				metaSection.ReplaceMeta("Author", prop!, true);
			}

			var devName = param.Controller.GetName();
			// Names longer than 24 characters are cut to their first 24 with a warning; for
			// example, a 30-character name keeps characters 0–23.
			if (devName.Length > 24)
			{
				devName = devName.Substring(0, 24);
				DeployTask.EmitWarning(param.Controller, null, GT._("Controller name truncated"));
			}
			metaSection.ReplaceMeta("ControllerName", devName, true);

			// The project name and user texts 1–5 follow one rule: each is stored only when it is
			// set and non-empty.
			prop = ControllerProperties.MetaProjectName.Get(param.Controller);
			if (!string.IsNullOrEmpty(prop))
			{
				metaSection.ReplaceMeta("ProjectName", prop!, true);
			}

			prop = ControllerProperties.MetaUserText1.Get(param.Controller);
			if (!string.IsNullOrEmpty(prop))
			{
				metaSection.ReplaceMeta("UserText1", prop!, true);
			}

			prop = ControllerProperties.MetaUserText2.Get(param.Controller);
			if (!string.IsNullOrEmpty(prop))
			{
				metaSection.ReplaceMeta("UserText2", prop!, true);
			}

			prop = ControllerProperties.MetaUserText3.Get(param.Controller);
			if (!string.IsNullOrEmpty(prop))
			{
				metaSection.ReplaceMeta("UserText3", prop!, true);
			}

			prop = ControllerProperties.MetaUserText4.Get(param.Controller);
			if (!string.IsNullOrEmpty(prop))
			{
				metaSection.ReplaceMeta("UserText4", prop!, true);
			}

			prop = ControllerProperties.MetaUserText5.Get(param.Controller);
			if (!string.IsNullOrEmpty(prop))
			{
				metaSection.ReplaceMeta("UserText5", prop!, true);
			}
		}

		/// <summary>
		/// Writes the controller name as the device name attribute, cut to 24 characters with a
		/// warning as in the version-1 section.
		/// </summary>
		private static void FillDeviceNode(DeployTaskParameters param, WBXmlDocument wbDoc, XmlElement device)
		{
			var devName = param.Controller.GetName();
			if (devName.Length > 24)
			{
				devName = devName.Substring(0, 24);
				DeployTask.EmitWarning(param.Controller, null, GT._("Controller name truncated"));
			}
			device.Attributes.Append(wbDoc.CreateAttribute("", "name", "", devName));
		}

		/// <summary>
		/// Unlike version 1, the author attribute is always written: as an empty string when the
		/// active configuration has none, and as '&lt;unknown&gt;' when there is no active
		/// configuration. No warning is emitted.
		/// </summary>
		private static void FillProjectNode(DeployTaskParameters param, WBXmlDocument wbDoc, XmlElement project)
		{
			// author
			Item? cfg = null;
			GlobalContext.UIContext!.Send(state => { cfg = GlobalContext.LookupManager.GlobalLookup["configuration"].OfType<Item>().FirstOrDefault(x => IsActiveConfigurationRootProperty.Get(x)); }, null);

			var prop = cfg is not null
				? Author.Get(cfg)
				: "<unknown>";

			prop = string.IsNullOrEmpty(prop) ? "" : prop;
			project.Attributes.Append(wbDoc.CreateAttribute("", "author", "", prop!));

			// compiled by
			var	cby = Environment.UserDomainName + " - " + Environment.UserName;
			project.Attributes.Append(wbDoc.CreateAttribute("", "compiledBy", "", cby));

			// name
			prop = ControllerProperties.MetaProjectName.Get(param.Controller);
			// Project name and application version are written only when non-empty, so either
			// attribute may be absent.
			prop = string.IsNullOrEmpty(prop) ? "" : prop;
			if (prop != "")
			{
				project.Attributes.Append(wbDoc.CreateAttribute("", "name", "", prop!));
			}

			// version
			prop = ControllerProperties.MetaApplicationVersion.Get(param.Controller);
			prop = string.IsNullOrEmpty(prop) ? "" : prop;
			if (prop != "")
			{
				project.Attributes.Append(wbDoc.CreateAttribute("", "appVersion", "", prop!));
			}

			// timestamp
			var dt = DateTime.UtcNow;
			// UTC time as day.month.year hour:minute:second, each field zero-padded to two digits
			// except the four-digit year.
			var ts = dt.ToString("dd.MM.yyyy HH:mm:ss");
			project.Attributes.Append(wbDoc.CreateAttribute("", "compilationTimestamp", "", ts));

			// unique uid
			project.Attributes.Append(wbDoc.CreateAttribute("", "uniqueBuildId", "", XmlConvert.ToString(param.Image.ImageUniqueId)));

			// ide version
			var ideVersion = IdeVersion.GetVersion_CurrentIde();
			project.Attributes.Append(wbDoc.CreateAttribute("", "ideVersion", "", ideVersion.DisplayName));
		}

		/// <summary>
		/// Emits one &lt;v&gt; per named top-level variable of the parsed image. Each has a name,
		/// section id, an optional communication uid from the persistent id map and a type id,
		/// followed by the variable's exportable metadata properties. Nothing is written when there
		/// is no parsed image.
		/// </summary>
		private static void FillVariablesNode(DeployTaskParameters param, MetadataDocument wbDoc, XmlElement xmlVariables, Image? image)
		{
			if (image == null) return;
			var variableProperties = MetadataPropertyExportHelpers.GetMetadataProperties();

			// The id map is assumed present. A variable without an entry in it simply gets no
			// commUid.
			var idMap = CompilationProperties.PersistentVariableIdMapProperty.Get(param.Controller)!;

			for (int i = 0; i < image.Variables.Count; i++)
			{
				VariableSection var = image.Variables[i];

				//если переменная - неименованная или переменная внутри FB
				if (((var.Flags & SectionFlags.Anonymous) == SectionFlags.Anonymous)
					|| ((var.Flags & SectionFlags.ResourceMajor) == SectionFlags.ResourceMajor))
				{
					continue;
				}

				//если родитель FB - ничего не нужно делать
				VariableSection? pvar = var.ParentSection as VariableSection;
				if (pvar != null
					&& (((pvar.Flags & SectionFlags.fbinstance) == SectionFlags.fbinstance)
						|| ((pvar.Flags & SectionFlags.Anonymous) == SectionFlags.Anonymous)))
				{
					continue;
				}

				var varName = var.GetFullNameIdentifier();

				var variableNode = wbDoc.CreateElement("v");
				variableNode.Attributes.Append(wbDoc.CreateAttribute("", "name", "", varName.OptEscapedValue));
				variableNode.Attributes.Append(wbDoc.CreateAttribute("", "id", "", XmlConvert.ToString(var.UID)));

				uint variableId;
				if (idMap.TryGetValue(var.GetIdKey(), out variableId))
				{
					variableNode.Attributes.Append(wbDoc.CreateAttribute("", "commUid", "", XmlConvert.ToString(variableId)));
				}

				variableNode.Attributes.Append(wbDoc.CreateAttribute("", "tId", "", XmlConvert.ToString(var.Type.UID)));

				//метаданные
				var model = VariableManager.Current.Get(varName);
				// The IDE model is looked up by the variable's full name. With no model, the <v>
				// element carries only the attributes written above.
				if (model != null)
				{
					// Each model in the tree (the variable and its nested members) comes with a
					// lazily created element for its offset. The element is created only when a
					// non-default value is written, so members that hold only default values add
					// no node.
					foreach ((VariableModel childVariableModel, Lazy<XmlElement> childVariableElement) in GetFlatVariablesWithElements(variableNode, model, wbDoc, var, null, 0))
					{
						IIdentifier fullName = childVariableModel.GetFullPathIdent();

						foreach (var property in VariablePropertyManager.Current.GetProperties(childVariableModel, "RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.ExportToMetadataSection"))
						{
							// Every exportable property must have metadata section info. A missing
							// one throws; PrepareMetadata catches the exception and traces it, and
							// this run's section is then never assigned.
							if (!variableProperties.TryGetValue(property, out var propInfo))
								throw new KeyNotFoundException($"Missing metadata section info for property {property.Name}");

							if (childVariableModel.Type is Type modelType)
							{
								// The property is recorded under the member's type even when its
								// value is the default, so FillTypesNode later writes the type's
								// own value for it.
								m_UsedProperties.GetCreate(modelType, () => new()).Add(property);
							}

							if (MetadataPropertyExportHelpers.TryGetNonDefaultValue(property, childVariableModel, out var nonDefault))
								MetadataPropertyExportHelpers.WriteMetadataValue(param, fullName, childVariableElement.Value, wbDoc, property, propInfo, true, nonDefault);
						}
					}
				}

				xmlVariables.AppendChild(variableNode);
			}
		}

		// метод выдает свойства в порядке: родители -> текущий объект.
		private static IEnumerable<Tuple<VariableModel, Lazy<XmlElement>>> GetFlatVariablesWithElements(
			XmlElement variableElement,
			VariableModel variableModel,
			MetadataDocument xmlDoc,
			VariableSection varSection,
			DataTypeSection? parentType,
			uint offset)
		{
			// Walks the model tree depth-first, yielding each model before its children, together
			// with that member's offset inside the variable. For a nested model, only the last
			// path component is resolved against parentType, the type of the enclosing member, and
			// the result is added to the parent's offset. For example, a field at 8 in the root's
			// type that holds a field at 4 gives 12. If the offset cannot be calculated, that
			// model and its whole subtree are skipped.
			var components = VariableModel.GetParentsAndSelf(variableModel);
			DataTypeSection? type;

			if (components.Length > 1)
			{
				if (!VariableModel.TryCalculateOffset(components.Slice(components.Length - 1), parentType!, out uint cOffset, out type)) yield break;
				offset += cOffset;
			}
			else
			{
				// The root model uses the variable section's own type and the offset passed in,
				// which is 0 from FillVariablesNode.
				type = varSection.Type;
			}

			var varElement = new Lazy<XmlElement>(() => xmlDoc.GetCreateVariableOffsetNode(variableElement, offset) as XmlElement);
			yield return Tuple.Create(variableModel, varElement);

			foreach (var model in VariableManager.Current.GetChildrenSnapshot(variableModel))
			{
				foreach (var childProp in GetFlatVariablesWithElements(variableElement, model, xmlDoc, varSection, type, offset))
				{
					yield return childProp;
				}
			}
		}

		/// <summary>
		/// Emits one &lt;f&gt; per compiled field descriptor, with name, offset and type id. Where
		/// an IDE field of the library element has the same canonical name, that field's
		/// non-default metadata properties are exported onto the &lt;f&gt;. Without a library
		/// element, only the compiled layout is written.
		/// </summary>
		private static void ProcessFieldsForStructured(DeployTaskParameters param, IList<FieldDescriptor> descriptors, WBXmlDocument wbDoc, XmlElement xmlFields, LibraryElement? libraryElementType)
		{
			var fields = new LocalBuffer<Variable>(m_VariablesBufffer!);

			if (libraryElementType != null)
			{
				foreach (var child in libraryElementType.ChildrenSpan)
				{
					if (child is Variable)
					{
						fields.Add((Variable)child);
					}
				}
			}

			var ideFields = fields.Span();
			var varProps  = MetadataPropertyExportHelpers.GetMetadataProperties();

			foreach (var zone in descriptors)
			{
				var xmlField = wbDoc.CreateElement("f");
				xmlField.Attributes.Append(wbDoc.CreateAttribute("", "name", "", zone.Name));
				xmlField.Attributes.Append(wbDoc.CreateAttribute("", "offset", "", XmlConvert.ToString(zone.Offset)));
				xmlField.Attributes.Append(wbDoc.CreateAttribute("", "tId", "", XmlConvert.ToString(zone.Type.UID)));

				if (ideFields.Length > 0)
				{
					var nameIdent = CanonicalIdentifier.Create(zone.Name);
					var fldIdx = FindField(ideFields, nameIdent);

					if (fldIdx != -1)
					{
						var fld = ideFields[fldIdx]!;
						// The matched IDE field is cleared from the buffer so it can be matched at
						// most once. A later descriptor with the same name finds the next field of
						// that name, or none.
						ideFields[fldIdx] = null;

						foreach (var prop in VariablePropertyManager.Current.GetProperties(fld, "RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.ExportToMetadataSection"))
						{
							if (!varProps.TryGetValue(prop, out var propInfo))
								throw new KeyNotFoundException($"Missing metadata section info for property {prop.Name}");

							if (fld.Type is Type fldType)
							{
								// As for variables, the property is noted under the field's type
								// for the types pass.
								m_UsedProperties.GetCreate(fldType, () => new()).Add(prop);
							}


							if (MetadataPropertyExportHelpers.TryGetNonDefaultValue(prop, fld, out var nonDefault))
								MetadataPropertyExportHelpers.WriteMetadataValue(param, fld.FullNameIdentifier, xmlField, wbDoc, prop, propInfo, false, nonDefault);
						}
					}
				}

				xmlFields.AppendChild(xmlField);
			}

			// Store the buffer's array back so its capacity is reused by the next call.
			m_VariablesBufffer = fields.Array;
		}

		/// <summary>
		/// Linear search that returns the index of the first non-null entry whose name equals
		/// nameIdent, or -1. Entries cleared by the caller are skipped.
		/// </summary>
		private static int FindField(ReadOnlySpan<Variable?> ideFields, IIdentifier nameIdent)
		{
			for (int i = 0; i < ideFields.Length; i++)
			{
				if (ideFields[i] is { } ideFld
					&& nameIdent.Equals(ideFld.NameIdentifier))
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Appends the fields of the function block, then those of each ancestor reached through
		/// ParentFB, into the same fields element. Only the first level is paired with the library
		/// element, so inherited fields get their layout only, with no property export.
		/// </summary>
		private static void ProcessFunctionBlock(DeployTaskParameters param, FBSection type, WBXmlDocument wbDoc, XmlElement xmlFields, LibraryElement? libraryElementType)
		{
			FBSection? currFBType = type;
			LibraryElement? currLibElType = libraryElementType;

			do
			{
				ProcessFieldsForStructured(param, currFBType!.Fields, wbDoc, xmlFields, currLibElType);

				currFBType = currFBType.ParentFB as FBSection;
				currLibElType = null;

			} while (currFBType is not null);
		}

		/// <summary>
		/// Sets the class attribute of a type entry and, for all but elementary and unknown types,
		/// appends a child element that describes its structure. The branches are tested in order
		/// and the first match wins. Element types are referenced by tId rather than nested.
		/// </summary>
		private static void ProcessDataType(DeployTaskParameters param, DataTypeSection type, WBXmlDocument wbDoc, XmlElement xmlType, LibraryElement? libraryElementType)
		{
			XmlElement? xmlStructure = null;

			if (type is FBSection typeAsFB)
			{
				xmlType.Attributes.Append(wbDoc.CreateAttribute("", "class", "", "structured"));
				xmlStructure = wbDoc.CreateElement("structured");

				var xmlFields = wbDoc.CreateElement("fields");
				ProcessFunctionBlock(param, typeAsFB, wbDoc, xmlFields, libraryElementType);
				xmlStructure.AppendChild(xmlFields);
			}
			else if (type is StructSection typeAsStruct)
			{
				xmlType.Attributes.Append(wbDoc.CreateAttribute("", "class", "", "structured"));
				xmlStructure = wbDoc.CreateElement("structured");

				var xmlFields = wbDoc.CreateElement("fields");
				ProcessFieldsForStructured(param, typeAsStruct.Fields, wbDoc, xmlFields, libraryElementType);
				xmlStructure.AppendChild(xmlFields);
			}
			else if (type is EnumSection typeAsEnum)
			{
				xmlType.Attributes.Append(wbDoc.CreateAttribute("", "class", "", "enum"));
				xmlStructure = wbDoc.CreateElement("enum");

				var xmlStates = wbDoc.CreateElement("states");
				foreach (var en in typeAsEnum.ValueNames)
				{
					var xmlState = wbDoc.CreateElement("s");
					xmlState.Attributes.Append(wbDoc.CreateAttribute("", "name", "", en.Name));
					// order holds the enumerator's value Val, not its position in the list.
					xmlState.Attributes.Append(wbDoc.CreateAttribute("", "order", "", XmlConvert.ToString(en.Val)));
					xmlStates.AppendChild(xmlState);
				}
				xmlStructure.AppendChild(xmlStates);
			}
			else if (type is ArraySection typeAsArray)
			{
				xmlType.Attributes.Append(wbDoc.CreateAttribute("", "class", "", "array"));
				xmlStructure = wbDoc.CreateElement("array");
				xmlStructure.Attributes.Append(wbDoc.CreateAttribute("", "lowIndex", "", XmlConvert.ToString(typeAsArray.LowIndex)));
				xmlStructure.Attributes.Append(wbDoc.CreateAttribute("", "count", "", XmlConvert.ToString(typeAsArray.Count)));
				xmlStructure.Attributes.Append(wbDoc.CreateAttribute("", "tId", "", XmlConvert.ToString(typeAsArray.Type.UID)));
			}
			else if (type is SubrangeSection typeAsSubRange)
			{
				xmlType.Attributes.Append(wbDoc.CreateAttribute("", "class", "", "subrange"));
				xmlStructure = wbDoc.CreateElement("subrange");
				xmlStructure.Attributes.Append(wbDoc.CreateAttribute("", "tId", "", XmlConvert.ToString(typeAsSubRange.Type.UID)));
			}
			else if (type is StringSection typeAsString)
			{
				xmlType.Attributes.Append(wbDoc.CreateAttribute("", "class", "", "string"));
				xmlStructure = wbDoc.CreateElement("string");
				// The encoding is written as the fixed text utf-16 for every string type; count
				// comes from the section.
				xmlStructure.Attributes.Append(wbDoc.CreateAttribute("", "encoding", "", "utf-16"));
				xmlStructure.Attributes.Append(wbDoc.CreateAttribute("", "count", "", XmlConvert.ToString(typeAsString.Count)));
			}
			else if (type is ReferenceSection typeAsRef)
			{
				xmlType.Attributes.Append(wbDoc.CreateAttribute("", "class", "", "reference"));
				xmlStructure = wbDoc.CreateElement("reference");
				xmlStructure.Attributes.Append(wbDoc.CreateAttribute("", "tId", "", XmlConvert.ToString(typeAsRef.Type.UID)));
			}
			else if (type is PointerSection typeAsPtr)
			{
				xmlType.Attributes.Append(wbDoc.CreateAttribute("", "class", "", "pointer"));
				xmlStructure = wbDoc.CreateElement("pointer");
				xmlStructure.Attributes.Append(wbDoc.CreateAttribute("", "tId", "", XmlConvert.ToString(typeAsPtr.Type.UID)));
			}
			else if (type is DerivedTypeSection typeAsDerived)
			{
				xmlType.Attributes.Append(wbDoc.CreateAttribute("", "class", "", "derived"));
				xmlStructure = wbDoc.CreateElement("derived");
				xmlStructure.Attributes.Append(wbDoc.CreateAttribute("", "tId", "", XmlConvert.ToString(typeAsDerived.Type.UID)));
			}
			else if (type is PrimitiveTypeSection)
			{
				xmlType.Attributes.Append(wbDoc.CreateAttribute("", "class", "", "elementary"));
			}
			else
			{
				xmlType.Attributes.Append(wbDoc.CreateAttribute("", "class", "", "unknown"));
			}

			if (xmlStructure is not null)
			{
				xmlType.AppendChild(xmlStructure);
			}
		}

		/// <summary>
		/// Lists every primitive type, sorted by UID, as an elementary &lt;t&gt; entry with name,
		/// id and size.
		/// </summary>
		private static void FillBuiltinTypesNode(DeployTaskParameters param, MetadataDocument wbDoc, XmlElement xmlTypes, Image image)
		{
			var primitiveTypes = PrimitiveTypeSection.PrimitiveTypes.OrderBy(x => x.UID);
			foreach (var type in primitiveTypes)
			{
				var xmlType = wbDoc.CreateElement("t");
				xmlType.Attributes.Append(wbDoc.CreateAttribute("", "name", "", type.Name));
				xmlType.Attributes.Append(wbDoc.CreateAttribute("", "id", "", XmlConvert.ToString(type.UID)));
				xmlType.Attributes.Append(wbDoc.CreateAttribute("", "size", "", XmlConvert.ToString(type.Size)));
				xmlType.Attributes.Append(wbDoc.CreateAttribute("", "class", "", "elementary"));

				xmlTypes.AppendChild(xmlType);
			}
		}

		private static void FillTypesNode(DeployTaskParameters param, MetadataDocument wbDoc, XmlElement xmlTypes, Image? image)
		{
			if (image == null) return;

			FillBuiltinTypesNode(param, wbDoc, xmlTypes, image);

			var typeProperties = MetadataPropertyExportHelpers.GetMetadataProperties();

			// Every data type section of the image is exported except function prototypes and VMT
			// sections.
			var sections = image.Sections
				.Where(x => x is DataTypeSection && (x is not FunctionPrototypeSection) && (x is not VMTSection))
				.Select(x => x as DataTypeSection)!;

			foreach (var type in sections)
			{
				var typeNameIdentifier = type.GetFullNameIdentifier();

				var xmlType = wbDoc.CreateElement("t");
				xmlType.Attributes.Append(wbDoc.CreateAttribute("", "name", "", typeNameIdentifier.OptEscapedValue));
				xmlType.Attributes.Append(wbDoc.CreateAttribute("", "id", "", XmlConvert.ToString(type.UID)));
				xmlType.Attributes.Append(wbDoc.CreateAttribute("", "size", "", XmlConvert.ToString(type.Size)));

				// The library type is matched by full name. When nothing matches it is null, and
				// then no field properties or used properties are written for this type.
				var libraryElementType = TypeManager.Current.Types.FirstOrDefault(t => typeNameIdentifier.Equals(t.FullNameIdentifier));
				ProcessDataType(param, type, wbDoc, xmlType, libraryElementType);

				// Used properties are written with the type's own value, whether default or not.
				// Only properties recorded before this point count: those from variables and from
				// fields of types already processed.
				if (libraryElementType is Type
					&& m_UsedProperties.TryGetValue((Type)libraryElementType, out var usedProps))
				{
					foreach (var usedProp in usedProps)
					{
						if (!typeProperties.TryGetValue(usedProp, out var propInfo))
							throw new KeyNotFoundException($"Missing metadata section info for property {usedProp.Name}");

						MetadataPropertyExportHelpers.WriteMetadataValue(param, libraryElementType.FullNameIdentifier, xmlType, wbDoc, usedProp, propInfo, false, usedProp.Get(libraryElementType));
					}
				}

				xmlTypes.AppendChild(xmlType);
			}
		}

		private static void CreateMetadataSectionVersion2(DeployTaskParameters param)
		{
			var metaDoc = new MetadataDocument();
			// String data is UTF-16 in the controller's byte order, without a byte order mark; a
			// big-endian controller gets UTF-16BE.
			var isMSbyteOrder = ControllerProperties.ByteOrder.Get(param.Controller) == Endianness.BigEndian;
			metaDoc.Encoding = isMSbyteOrder ? new UnicodeEncoding(true, false) : new UnicodeEncoding(false, false);
			metaDoc.StringTableDelimiter = '\0';

			// The parser setup takes metaDoc by ref and so may replace it, which is why all nodes
			// are created only afterwards.
			MetadataSectionV2.InitializeWbXmlParser(ref metaDoc);

			// The <metadata> root is the document's first child. ProcessAlarmPointsForController
			// appends to it through FirstChild, and PrepareMetadata2 finds it through the
			// /metadata path.
			var rootNode = metaDoc.CreateElement("metadata");
			rootNode.Attributes.Append(metaDoc.CreateAttribute("", "version", "", "1"));
			((XmlNode)metaDoc).AppendChild(rootNode);

			{ // device
				var device = metaDoc.CreateElement("device");
				FillDeviceNode(param, metaDoc, device);
				rootNode.AppendChild(device);
			}

			{ // info
				var project = metaDoc.CreateElement("project");
				FillProjectNode(param, metaDoc, project);
				rootNode.AppendChild(project);
			}

			// The parsed image may be null. FillVariablesNode and FillTypesNode then return at
			// once, and the variables and types elements stay empty but are still appended.
			var image = CompilationProperties.ParsedVmImageProperty.Get(param.Controller);
			
			// The thread-static state is set up before variables are filled and cleared in
			// finally, so an exception does not leave it behind on the thread.
			m_UsedProperties = new Dictionary<Type, HashSet<PropertyDefinitionBase>>();
			m_VariablesBufffer = new Variable[4];
			try
			{
				// переменные
				var variablesNode = metaDoc.CreateElement("variables");
				FillVariablesNode(param, metaDoc, variablesNode, image);
				rootNode.AppendChild(variablesNode);

				// типы
				var typesNode = metaDoc.CreateElement("types");
				FillTypesNode(param, metaDoc, typesNode, image);
				rootNode.AppendChild(typesNode);
			}
			finally
			{
				ClearTemporaryLocals();
			}

			// Each exportable property is registered as a token, either attribute or tag, with its
			// code page, token id and name. This happens after the tree is built.
			foreach (var prop in MetadataPropertyExportHelpers.GetMetadataProperties())
			{
				metaDoc.AddNewToken(prop.Value.Attribute ? WBXmlDocument.TokenKind.Attribute : WBXmlDocument.TokenKind.Tag, prop.Value.CodePage, prop.Value.TokenId, prop.Value.PartName);
			}

			// The section is assigned to the image only on success; an earlier exception leaves
			// Metadata as it was.
			var metaSection = new MetadataSectionV2(param.Image, metaDoc);
			param.Image.Metadata = metaSection;
		}

		private static void ClearTemporaryLocals()
		{
			m_UsedProperties = null;
			m_VariablesBufffer = null;
		}

		[Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.PrepareMetadata", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode")]
		static void PrepareMetadata(DeployTaskParameters param)
		{
			// если были ошибки - не продолжаем
			if (param.ContainsError) return;

			DeployTask.EmitTrace(param.Controller, GT._("Adding project metadata to image..."));

			try
			{
				// version is fixed at 2, so the switch runs CreateMetadataSectionVersion2.
				var version = 2;

				switch (version)
				{
					case 1:
						CreateMetadataSectionVersion1(param);
						break;

					case 2:
						CreateMetadataSectionVersion2(param);
						break;
				}
			}
			catch (Exception ex)
			{
				// Exceptions, such as missing property info, are only traced and do not set
				// ContainsError.
				DeployTask.EmitTrace(param.Controller, GT._("Project metadata setup error: {0}"), ex.ToString());
			}

			TaskInstance.Current.CompletionStatus = 100.0;
		}

		[Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.PrepareMetadata")]
		static void SetupMetadata(DeployTaskParameters param)
		{
			// если были ошибки - не продолжаем
			if (param.ContainsError) return;
			// Does no work of its own beyond marking completion. After an earlier error, the
			// completion status is not set.
			TaskInstance.Current.CompletionStatus = 100;
		}

		/// <summary>
		/// Adds an &lt;oem&gt;&lt;keys&gt; element that lists every OEM key with its name, optional
		/// description and data type, and traces each key's numeric id in hex. Nothing is added
		/// unless the metadata is a MetadataSectionV2 that has a /metadata root.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.PrepareMetadata2", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage")]
		static void PrepareMetadata2(DeployTaskParameters param)
		{
			// если были ошибки - не продолжаем
			if (param.ContainsError) return;

			DeployTask.EmitTrace(param.Controller, GT._("Adding project metadata to image stage 2..."));

			if (param.Image.Metadata is MetadataSectionV2 metaSectionV2)
			{
				var xmlDoc = metaSectionV2.MetadataDocument;
				var metaRoot = xmlDoc.SelectSingleNode("/metadata");
				if (metaRoot is not null)
				{
					var xmlOemNode = xmlDoc.CreateElement("oem");

					var xmlOemKeysNode = xmlDoc.CreateElement("keys");

					foreach (var oemKey in param.OemKeys)
					{
						var xmlOemKeyNode = xmlDoc.CreateElement("key");
						var attr = xmlDoc.CreateAttribute("", "name", "", oemKey.Value.KeyName);
						xmlOemKeyNode.Attributes.Append(attr);

						if (!string.IsNullOrEmpty(oemKey.Value.Description))
						{
							attr = xmlDoc.CreateAttribute("", "description", "", oemKey.Value.Description);
							xmlOemKeyNode.Attributes.Append(attr);
						}

						attr = xmlDoc.CreateAttribute("", "type", "", oemKey.Value.DataType.ToString());
						xmlOemKeyNode.Attributes.Append(attr);

						xmlOemKeysNode.AppendChild(xmlOemKeyNode);

						DeployTask.EmitTrace(param.Controller, SH.Format(GT._("OEM Key \"{0}\" -> {1:X}, datatype: {2}"), oemKey.Value.KeyName, oemKey.Key, oemKey.Value.DataType.ToString()));
					}

					xmlOemNode.AppendChild(xmlOemKeysNode);
					metaRoot.AppendChild(xmlOemNode);
				}
			}

			TaskInstance.Current.CompletionStatus = 100;
		}
	}
}
