/*
 * Implements the three export commands: a controller's data-point mapping goes to a
 * semicolon-separated CSV file, and a variable's function block interface or enumeration states go
 * to an HTML page, each written under bin in the solution's definition stream directory. Each
 * command pairs an execute lambda with a can-execute predicate. The HTML exports fill templates
 * through GenerateTableForVM, and CreateFilename names every page, so links between pages match
 * the files written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	internal static class SolutionItemCommandImpl
	{
		/// <summary>
		/// Builds the page name from the type's plain name plus a suffix when the last namespace
		/// segment parses as a version other than 1.0; e.g. Motor with namespace ending 2.1 gives
		/// Motor_v2.1.htm, while 1.0 or a non-version segment gives Motor.htm.
		/// </summary>
		private static string CreateFilename(VariableModel vm)
		{
			var versions = vm.Type.GetNamespaceArray();

			var versionPostfix = "";
			if (versions.Length >= 1 && CodeVersion.TryParse(versions[versions.Length - 1], out var codeVersion))
			{
				if (codeVersion.Major != 1 || codeVersion.Minor != 0)
				{
					versionPostfix = $"_v{codeVersion.Major}.{codeVersion.Minor}";
				}
			}

			return vm.Type.GetNamePlain() + versionPostfix + ".htm";
		}


		/// <summary>
		/// Each item whose Variable is a Variable becomes one row from ItemTemplate; the rows and
		/// counts then fill the table template.
		/// </summary>
		private static string GenerateTableForVM(ExportTableTemplate template, List<VariableModel> items)
		{
			var itemValues = new StringBuilder();
			foreach (var item in items)
			{
				if (item.Variable is Variable variable)
				{
					// The link target comes from CreateFilename, so it names the same file Export
					// I/O/L writes for that type.
					var typeValue = string.Join(".", item.Type.FullNameIdentifier.Value);
					string itemValue;
					// Only types under lib.cymerex get a link, since only those are expected to
					// have their own exported page in the same folder.
					if (typeValue.StartsWith("lib.cymerex", StringComparison.InvariantCultureIgnoreCase))
					{
						var filename = CreateFilename(item);
						typeValue = "<a href=\"" + filename + "\">" + typeValue + "</a>";
					}
					itemValue = template.ItemTemplate.Replace("%name%", item.FieldName);
					itemValue = itemValue.Replace("%type%", typeValue);
					// The retain column holds Ano for Retain persistency and Ne for any other.
					itemValue = itemValue.Replace("%isretain%", variable.VarPersistency == Variable.Persistency.Retain ? "Ano" : "Ne");
					itemValues.Append(itemValue);
				}
			}

			// %count1% is the item count plus one because the caption cell spans the header row
			// and every item row; e.g. three items give 3 and rowspan 4.
			var htmlText = template.Template.
				Replace("%count%", items.Count.ToString()).
				Replace("%count1%", (items.Count + 1).ToString()).
				Replace("%table%", itemValues.ToString());
			return htmlText;
		}

		[ItemDefinition] [Definition("controller")]
		private static IDefinitionChunk m_ExportPlcIo2CSVCommandImplementation =
			ItemCommandDefinition.Create<Item, object>(SimpleExportCommands.ExportPlcIo2CSV,
				(x, par) =>
				{
					var tableData = new List<string[]>();
					tableData.Add(new[] { "PLC", "Channel", "Device", "DataPoint", "IO->ST", "ST->IO" });

					// Channels, devices and points are each sorted by name, so rows group by
					// channel, then device, in name order.
					var channels = x.Descendants().WhereIsItem("channel").OfType<Item>().OrderBy(y => y.GetName()).ToList();
					foreach (var channel in channels)
					{
						var devices = channel.Descendants().WhereIsItem("device").OfType<Item>().OrderBy(y => y.GetName()).ToList();
						foreach (var device in devices)
						{
							// Only devices with the Data role contribute rows.
							if (device.Get(DeviceProperties.DeviceRoleProperty) != DeviceRole.Data) continue;

							var allDataPoints = device.Descendants().WhereIsItem("datapoint").OfType<Item>().OrderBy(y => y.GetName()).ToList();
							// Data points sorted by name come first, then couplers sorted by name;
							// both pass the same role filter below.
							allDataPoints.AddRange(device.Descendants().WhereIsItem("dpcouple").OfType<Item>().OrderBy(y => y.GetName()).ToList());

							foreach (var dataPoint in allDataPoints) // DataPoints + Couplers
							{
								var mappingDefinition = dataPoint.Get(DataPointProperties.MappingDefinition).FirstOrDefault();
								// Only the first mapping of each direction is used; an empty or
								// missing one gives an empty cell.
								var mappingDefinitionValue = string.IsNullOrEmpty(mappingDefinition) ? "" : LibraryElementReference.Create(mappingDefinition).FullNameIdentifier.OptEscapedValue;

								mappingDefinition = dataPoint.Get(DataPointProperties.RevMappingDefinition).FirstOrDefault();
								var revMappingDefinitionValue = string.IsNullOrEmpty(mappingDefinition) ? "" : LibraryElementReference.Create(mappingDefinition).FullNameIdentifier.OptEscapedValue;

								if (DataPointProperties.RoleProperty.Get(dataPoint) == DataPointRole.Data)
								{
									tableData.Add(new[] { x.GetName(), channel.GetName(), device.GetName(), dataPoint.GetName(), mappingDefinitionValue, revMappingDefinitionValue });
								}
							}
						}
					}

					// The file is written only when the controller has a solution ancestor, which
					// supplies the target folder.
					var solution = x.ParentsFirstOrDefault("solution");
					if (solution != null)
					{
						// Characters invalid in file names become underscores and the item id is
						// appended, so equally named controllers get distinct files; e.g. A/B with
						// id 7 gives A_B_7.csv.
						var fileName = Path.GetInvalidFileNameChars().Aggregate(ItemProperties.NameProperty.Get(x), (current, c) => current.Replace(c.ToString(), "_"));
						var pd = solution.Get(ItemProperties.DefinitionStreamDirectoryProperty);

						// Overwrites any existing file (append is false) and writes UTF-8.
						using (var tw = new StreamWriter(Path.Combine(pd, "bin", $"{fileName}_{x.Get(ItemProperties.IdProperty).ToString()}.csv"), false, Encoding.UTF8))
						{
							// Fields are separated by semicolons and rows by line breaks, with
							// nothing after the last field or last row.
							for (int i = 0; i < tableData.Count; i++)
							{
								var row = tableData[i];
								for (int j = 0; j < row.Length; j++)
								{
									tw.Write(row[j]);
									if (j != row.Length - 1)
									{
										tw.Write(";");
									}
								}
								if (i != tableData.Count - 1)
								{
									tw.WriteLine();
								}
							}
						}
					}

					CommonTaskHelpers.EmitInfo(GT._("Export I/O to CSV"), GT._("Export to CSV was successfully done."));
					return;


				},
				SolutionRules.ItemCommandCanExecutePredicate
			);



		[ItemDefinition]
		[Definition(typeof(VariableModel))]
		private static IDefinitionChunk m_ExportFBIOLImplementation =
			ItemCommandDefinition.Create<VariableModel, object>(SimpleExportCommands.ExportFBIOL,
				(x, par) =>
				{
					// The folder comes from the first solution in the global solution_items
					// lookup, not from an ancestor of the variable.
					using (var tw = new StreamWriter(
						Path.Combine(GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("solution").OfType<Item>().FirstOrDefault().Get(ItemProperties.DefinitionStreamDirectoryProperty),
						"bin",
						CreateFilename(x)), false, Encoding.UTF8))
					{
						var template = SolutionItemCommandImplTemplates.GetHtmlExportTemplate();

						var inputItems = new List<VariableModel>();
						var outputItems = new List<VariableModel>();
						var localItems = new List<VariableModel>();

						// Walks up the inheritance chain: after collecting a level's children, vm
						// moves to the child with BaseClassRole, ending when there is none, so
						// inherited members are listed too.
						var vm = x;
						while (vm != null)
						{
							foreach (VariableModel child in vm.Children)
							{
								// pokud je to promenna a lokalni nazev nezacina s "tmparg_" tak pridat do seznamu, jinak nepridavat - vstupni/vystupni/lokalni parametr bloku
								if (child.Variable != null && child.Variable is Variable && !child.FieldName.StartsWith("tmparg_", StringComparison.InvariantCultureIgnoreCase))
								{
									// Kinds other than In, Out and Local are not listed.
									switch ((child.Variable as Variable).VarKind)
									{
										case Variable.Kind.In:
											inputItems.Add(child);
											break;
										case Variable.Kind.Out:
											outputItems.Add(child);
											break;
										case Variable.Kind.Local:
											localItems.Add(child);
											break;
									}
								}
							}

							vm = vm.Children.FirstOrDefault(y => (y as VariableModel).Role is VariableModel.BaseClassRole) as VariableModel;
						}

						// Tables are written as inputs, outputs, locals, each rendered even when
						// its list is empty.
						tw.Write(
							GenerateTableForVM(template.Inputs, inputItems) +
							GenerateTableForVM(template.Outputs, outputItems) +
							GenerateTableForVM(template.Locals, localItems)
						);
					}

					CommonTaskHelpers.EmitInfo(GT._("Export I/O/L"), GT._("Export have been successfully done."));
					return;
				},
				(x, par) =>
				{
					// && binds tighter than ||, so the command is disabled in remote debug mode or
					// while a RoutedCommand-keyed singleton activity runs outside an internal
					// activity; otherwise only function block types enable it.
					if (KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() && !InternalActivityContext.IsActive || EditingModes.RemoteDebug.IsCurrent()) return false;
					return x?.Type is FunctionBlockType;
				}
			);


		[ItemDefinition]
		[Definition(typeof(VariableModel))]
		private static IDefinitionChunk m_ExportEnumStatesImplementation =
			ItemCommandDefinition.Create<VariableModel, object>(SimpleExportCommands.ExportEnum,
				(x, par) =>
				{
					using (var tw = new StreamWriter(
						Path.Combine(GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("solution").OfType<Item>().FirstOrDefault().Get(ItemProperties.DefinitionStreamDirectoryProperty),
						"bin",
						CreateFilename(x)), false, Encoding.UTF8))
					{
						var template = SolutionItemCommandImplTemplates.GetHtmlEnumExportTemplate();

						var enumType = x.Type as EnumeratedType;

						var itemValues = new StringBuilder();

						// The value column is each state's zero-based position in Values; e.g.
						// states A, B, C give 0, 1, 2, leaving i at 3, so %count% is 3 and
						// %count1% is 4.
						int i = 0;
						foreach (var item in enumType.Values)
						{
							var itemValue = template.ItemTemplate.Replace("%stateName%", item.Value);
							itemValue = itemValue.Replace("%stateValue%", i.ToString());
							itemValues.Append(itemValue);
							i++;
						}

						var htmlText = template.Template.
							Replace("%count%", i.ToString()).
							Replace("%count1%", (i + 1).ToString()).
							Replace("%table%", itemValues.ToString());

						tw.Write(htmlText);
					}

					CommonTaskHelpers.EmitInfo(GT._("Export I/O/L"), GT._("Export have been successfully done."));
					return;
				},
				(x, par) =>
				{
					// Same gating as Export I/O/L, but enabled only when the type is the
					// EnumeratedType the execute handler casts to.
					if (KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() && !InternalActivityContext.IsActive || EditingModes.RemoteDebug.IsCurrent()) return false;
					return x?.Type is EnumeratedType;
				}
			);
	}
}
