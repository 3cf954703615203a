/*
 * Collects the variables that history logs need on the controller being deployed and checks those
 * logs for duplicate probes. Both methods take the history folders from the children of the
 * controller tree node's grandparent. They handle only logs whose PLC-history flag is set, report
 * problems through DeployTask.EmitError, and set param.ContainsError. Neither stops at the first
 * error, so a single run reports every problem it finds.
 */
using System.IO;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.STLib.Statements;
using RALROVO.SharkPLC.Compiler.STLib.ValueObtainers;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.Common;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.EntityModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Document.Constants;
using RALROVO.ApplicationModel.Infrastructure.Document.Constants.Validation;
using RALROVO.ApplicationModel.Infrastructure.Document.Exceptions;
using RALROVO.ApplicationModel.Infrastructure.Presentation.Exceptions;
using RALROVO.ApplicationModel.Infrastructure.Presentation.Properties;
using RALROVO.ApplicationModel.Infrastructure.Presentation.Views;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core;
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	public static class DeployCodeGen
	{
		[Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.DeployGenerateEntryPoints", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.GenerateTransform")]
		private static IEnumerable<LibraryElement> GenerateEntryPoints(DeployTaskParameters param, IEnumerable<string> transformations)
		{
			DeployTask.EmitPhase(param.Controller, GT._("Generating entry points for history ..."));

			var elements = new List<LibraryElement>();

			// Only children with TypeId "history" are scanned. These are siblings of the
			// controller's parent node, so they are found by going up two levels from the
			// controller.
			foreach (Item historyChild in (((TreeModel)param.Controller).Parent.Parent as Item).Children)
			{
				if (historyChild.TypeId != "history")
				{
					continue;
				}		

				foreach (Item history in historyChild.Children)
				{
					// Logs without the PLC-history flag add nothing and raise no errors.
					if (!HistoryLogProperties.PlcHistoryProperty.Get(history))
					{
						continue;
					}

					// The enable, trigger and timestamp references are optional: a null reference
					// is skipped. A reference that exists but is unresolved is an error, and only
					// a resolved reference adds its element.
					var enableRef = HistoryLogProperties.EnableVariableFqNameProperty.Get(history);
					if (enableRef != null)
					{
						if (enableRef.IsResolved)
						{
							elements.Add(enableRef.Element);
						}
						else
						{
							DeployTask.EmitError(
								param.Controller,
								new Item[] { historyChild, history },
								GT._("History log's enable variable '{0}' was not found"), enableRef.GetFullNamePlain());

							param.ContainsError = true;
						}
					}

					var triggerRef = HistoryLogProperties.TriggerVariableFqNameProperty.Get(history);
					if (triggerRef != null)
					{
						if (triggerRef.IsResolved)
						{
							elements.Add(triggerRef.Element);
						}
						else
						{
							DeployTask.EmitError(
								param.Controller,
								new Item[] { historyChild, history },
								GT._("History log's trigger variable '{0}' was not found"), triggerRef.GetFullNamePlain());

							param.ContainsError = true;
						}
					}

					var timestampRef = HistoryLogProperties.TimestampVariableFqNameProperty.Get(history);
					if (timestampRef != null)
					{
						if (timestampRef.IsResolved)
						{
							elements.Add(timestampRef.Element);
						}
						else
						{
							DeployTask.EmitError(
								param.Controller,
								new Item[] { historyChild, history },
								GT._("History log's timestamp variable '{0}' was not found"), timestampRef.GetFullNamePlain());

							param.ContainsError = true;
						}
					}

					var vars = HistoryLogProperties.Probes.Get(history);
					foreach (VariableProbe probe in vars)
					{
						// A probe with no target PLC is an error for every controller being
						// deployed, not only the one it was meant for.
						if (probe.TargetPlc == null)
						{
							DeployTask.EmitError(
								param.Controller,
								new Item[] { historyChild, history },
								GT._("Target PLC is not set property"));

							param.ContainsError = true;
						}
						else if ((object)probe.TargetPlc == (object)param.Controller)
						{
							var variable = probe.Variable;
							if (variable == null)
							{
								// When the probe holds no resolved variable, the code tries again
								// by building a reference from its escaped name, field path and
								// module name. If that fails too, it reports "Unknown variable".
								VariableModelReference unresolved = VariableModelReference.Create(probe.VariableFullNameEscaped, probe.FieldPath, probe.ModuleName);
								variable = unresolved?.Element;
							}

							if (variable != null)
							{
								// A field probe adds its parent variable, not the field, so the
								// whole containing variable is kept. The list is not deduplicated:
								// two probes on one variable add it twice.
								elements.Add(variable.VariableParentOrSelf);
							}
							else
							{
								DeployTask.EmitError(
									param.Controller,
									new Item[] { historyChild, history },
									GT._("Unknown variable {0}"), probe.VariableRef.GetFullPath());
									
								param.ContainsError = true;
							}
						}
					}
				}
			}
			
			return elements;
		}

		[Task("Check_history", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.GenerateTransform")]
		private static void CheckForHistoryDuplicities(DeployTaskParameters param, IEnumerable<string> transformations)
		{
			DeployTask.EmitPhase(param.Controller, GT._("Checking history definition ..."));
		
			foreach (Item folder in (((TreeModel)param.Controller).Parent.Parent as Item).Children.Where(x => x.IsItem("history")))
			{
				for (int i = 0; i < folder.Children.Count; ++i)
				{
					Item item1 = folder.Children[i] as Item;
					if (HistoryLogProperties.PlcHistoryProperty.Get(item1))
					{
						var variables1 = HistoryLogProperties.Probes.Get(item1);

						// Starting j at i + 1 compares each pair of logs once and never compares a
						// log with itself.
						for (int j = i + 1; j < folder.Children.Count; ++j)
						{
							Item item2 = folder.Children[j] as Item;
							if (HistoryLogProperties.PlcHistoryProperty.Get(item2))
							{
								var variables2 = HistoryLogProperties.Probes.Get(item2);
								// The overlap is found with Intersect, which relies on
								// VariableProbe equality. Each shared probe gives one error that
								// names both logs.
								var intersection = variables1.Intersect(variables2);
								foreach(var conflictVars in intersection)
								{
									var variable = conflictVars.Variable;
									if (variable == null)
									{
										VariableModelReference unresolved = VariableModelReference.Create(conflictVars.VariableFullNameEscaped, conflictVars.FieldPath, conflictVars.ModuleName);
										variable = unresolved?.Element;
									}
									// Resolution falls back in the same way as in
									// GenerateEntryPoints. If resolution fails, the raw escaped
									// name from the probe is used.
									string varFullName = variable != null ? variable.VariableParentOrSelf.FullNameIdentifier.OptEscapedValue : $"{conflictVars.VariableFullNameEscaped}";
									// The field name is appended only when the probe has a
									// non-empty field path and resolved. For example, a parent
									// named Main.motor with field speed gives "Main.motor.speed".
									if (variable != null && conflictVars.FieldPath != "")
									{
										varFullName += $".{variable.FieldName}";
									}
	
									DeployTask.EmitError(
										param.Controller,
										new Item[] { item1, item2 },
										$"Variable {varFullName} defined in both histories");									
										
									param.ContainsError = true;
								}
							}
						}
					}
				}
			}
		}
	}
}
