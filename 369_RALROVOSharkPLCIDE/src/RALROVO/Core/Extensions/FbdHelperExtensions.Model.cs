using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.UndoRedo;
using RALROVO.Diagrams.Graphs.Wpf.NodesBase;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.Core.Extensions
{
	/// <summary>
	/// The FBD model's helpers its callers in 369, 312, 262, 330 and 156 use and that never came:
	/// the variable model a node or port shows when debugging, the dynamic ports of a box (named "in&lt;n&gt;" /
	/// "out&lt;n&gt;", the n-th element of the box's IN/OUT array, or the n-th input of a built-in function
	/// with a variable count), the references to other modules' elements, and the node undo step.
	/// </summary>
	public static partial class FbdHelperExtensions
	{
		#region variable models

		/// <summary>
		/// The variable model a node stands for: a global its variable; a field of the diagram (a local,
		/// an input or output, a block instance) that field in the debug scope's instance, or without a
		/// scope by its full name in the project's module (a program's own variable). A function call
		/// has none.
		/// </summary>
		public static VariableModelReference GetVariableModel(this FbdNode node, VariableModelReference scopeRef = null)
		{
			if (node == null)
				return null;
			if (node.VariableRef != null)
				return node.VariableRef.Element is Variable
					? VariableModelReference.Create(node.VariableRef.GetFullNameEscaped(), node.VariableRef.GetModuleName())
					: null;
			if (node.FieldDef != null)
				return node.GetLocalVariableModel(node.FieldDef.FullNameEscaped, scopeRef);
			return null;
		}

		/// <summary>
		/// The variable model a port shows: its node's on a variable or field node, the parameter's member
		/// of the instance on a function block call, the temporary the generated code keeps a function's
		/// output in (FbdModelProperties.AssociatedTempVar); null for other ports.
		/// </summary>
		public static VariableModelReference GetVariableModel(this FbdPort port, VariableModelReference scopeRef = null)
		{
			var node = port?.Node;
			if (node == null)
				return null;
			if (!node.IsCall)
				return node.GetVariableModel(scopeRef);
			if (node.IsFunctionBlock)
			{
				var name = port.Variable?.GetNameIdentifier();
				return name == null ? null : node.GetVariableModel(scopeRef)?.CreateSubPath("." + name.EscapedValue);
			}
			var temp = FbdModelProperties.AssociatedTempVar.Get(port);
			return temp == null ? null : node.GetLocalVariableModel(temp.AsIdentifier(false).EscapedValue, scopeRef);
		}

		private static VariableModelReference GetLocalVariableModel(this FbdNode node, string escapedName, VariableModelReference scopeRef)
		{
			if (scopeRef != null)
				return scopeRef.CreateSubPath("." + escapedName);
			if (node.CodeUnit == null)
				return null;
			return VariableModelReference.Create(node.GetCodeUnitFullNameEscaped() + "." + escapedName,
				node.Project?.Get(CompilationProperties.ModuleNameProperty));
		}

		#endregion

		#region debug flags

		/// <summary>
		/// Whether the variable has the flag on the controller (in the runtime info given, else in the
		/// variable's own there); false while the controller has sent no flags for it.
		/// </summary>
		public static bool HasValueFlag(this VariableModel model, Item controller, VariableRuntimeInfo runtimeInfo, VariableFlags flag)
		{
			var flags = GetFlags(model, controller, runtimeInfo);
			return flags != null && flags.HasFlag(flag);
		}

		/// <summary>Calls back when the flag changes on the controller; null while there are no flags to watch yet.</summary>
		public static IDisposable AddOnSimpleFlagChanged(this VariableModel model, Item controller, VariableRuntimeInfo runtimeInfo, VariableFlags flag, Action changed)
		{
			var flags = GetFlags(model, controller, runtimeInfo);
			if (flags == null)
				return null;
			var had = flags.HasFlag(flag);
			return flags.AddPropertyChangedHandler(f =>
			{
				if (f.HasFlag(flag) != had)
				{
					had = !had;
					changed();
				}
			}, nameof(VariableFlagsModel.Value));
		}

		/// <summary>Calls back when the variable goes into or out of manual mode on the controller.</summary>
		public static IDisposable AddOnManualModeChanged(this VariableModel model, Item controller, VariableRuntimeInfo runtimeInfo, Action changed)
		{
			return model.AddOnSimpleFlagChanged(controller, runtimeInfo, VariableFlags.ManualMode, changed);
		}

		private static VariableFlagsModel GetFlags(VariableModel model, Item controller, VariableRuntimeInfo runtimeInfo)
		{
			return runtimeInfo != null ? VariableFlagsModel.GetCreate(runtimeInfo)
				: model != null && controller != null ? VariableFlagsModel.GetCreate(model, controller) : null;
		}

		#endregion

		#region dynamic ports

		/// <summary>The port of the box's IN array its dynamic inputs are elements of (none on a built-in function).</summary>
		public static FbdPort GetDynamicInputArrayPort(this FbdNode node)
		{
			return node.GetDynamicArrayPort(PortOrientation.Input, CommonStIdentifiers.IN);
		}

		/// <summary>The port of the box's OUT array its dynamic outputs are elements of (none on a built-in function).</summary>
		public static FbdPort GetDynamicOutputArrayPort(this FbdNode node)
		{
			return node.GetDynamicArrayPort(PortOrientation.Output, CommonStIdentifiers.OUT);
		}

		private static FbdPort GetDynamicArrayPort(this FbdNode node, PortOrientation orientation, IIdentifier name)
		{
			if (node == null || node.Call == null || node.GetIsBuiltInFunction())
				return null;
			return node.Ports.FirstOrDefault(p => p.Orientation == orientation && !(p.Variable is ExpressionReference)
				&& p.Variable != null && name.Equals(p.Variable.GetNameIdentifier()));
		}

		/// <summary>The element index a dynamic port stands for (the number its name ends with); null for other ports.</summary>
		public static string GetIndexOrNull(this FbdPort port)
		{
			if (port == null || !port.GetIsDynamic())
				return null;
			var number = GetDynamicNumber(((ExpressionReference)port.Variable).Expression);
			return number > 0 ? number.ToString() : null;
		}

		/// <summary>How many dynamic inputs the box takes: a built-in function's count, else its IN array's length.</summary>
		public static int GetDynamicInputMaxCount(this FbdNode node)
		{
			return node.GetDynamicMaxCount(CommonStIdentifiers.IN);
		}

		/// <summary>How many dynamic outputs the box takes: a built-in function's count, else its OUT array's length.</summary>
		public static int GetDynamicOutputMaxCount(this FbdNode node)
		{
			return node.GetDynamicMaxCount(CommonStIdentifiers.OUT);
		}

		private static int GetDynamicMaxCount(this FbdNode node, IIdentifier arrayName)
		{
			var callable = node?.Call?.Element as ICallable;
			if (callable == null)
				return 0;
			var prototype = callable.Prototype;
			if (prototype.MaxDynamicCount > 0)
				return prototype.MaxDynamicCount;
			if (prototype.TryGetIndexOfParam(arrayName, out var index) && prototype.Variables[index].Type.GetTypeBaseType() is ArrayType arrayType)
				return arrayType.OverallElementCount;
			return 0;
		}

		/// <summary>How many dynamic ports the box has on that side.</summary>
		public static int GetDynamicCurrentCount(this FbdNode node, PortOrientation orientation)
		{
			return node.Ports.Count(p => p.Orientation == orientation && p.GetIsDynamic());
		}

		/// <summary>
		/// Adds the next dynamic port on that side ("in&lt;n&gt;" / "out&lt;n&gt;", n one above the highest
		/// number the side's ports are named with), shown and placed after the side's other ports.
		/// </summary>
		public static FbdPort AddDynamic(this FbdNode node, PortOrientation orientation)
		{
			var input = orientation == PortOrientation.Input;
			var prefix = input ? "in" : "out";
			var side = node.Ports.Where(p => p.Orientation == orientation).ToArray();
			var number = 1 + side.Select(p => GetDynamicNumber(p.Variable is ExpressionReference e ? e.Expression : p.Variable?.GetNameIdentifier()?.Value, prefix))
				.DefaultIfEmpty(0).Max();
			var port = FbdPort.Create(node, ExpressionReference.Create(prefix + number, input ? "dynin" : "dynout", null, null), orientation,
				side.Select(p => p.LayoutOrder + 1).DefaultIfEmpty(0).Max());
			port.Setting = new ParameterSetting();
			node.Ports.Add(port);
			return port;
		}

		private static int GetDynamicNumber(string name, string prefix = null)
		{
			if (string.IsNullOrEmpty(name))
				return 0;
			var digits = new string(name.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
			if (digits.Length == 0 || (prefix != null && !string.Equals(name.Substring(0, name.Length - digits.Length), prefix, StringComparison.OrdinalIgnoreCase)))
				return 0;
			int.TryParse(digits, out var number);
			return number;
		}

		#endregion

		#region references, undo, layout

		/// <summary>
		/// Makes the node's references (its variable, its call, its ports') to an element of another module
		/// than the project's own references used by the project (ExternalElementReference).
		/// </summary>
		public static void BuildExternalReferences(this FbdNode node, Item project)
		{
			node.VariableRef = AsExternalReference(node.VariableRef, project);
			node.Call = AsExternalReference(node.Call, project);
			foreach (var port in node.Ports)
				port.BuildExternalReferences(project);
		}

		public static void BuildExternalReferences(this FbdPort port, Item project)
		{
			port.Variable = AsExternalReference(port.Variable, project);
		}

		private static DeferredReference AsExternalReference(DeferredReference reference, Item project)
		{
			var element = reference as LibraryElementReference;
			if (element == null || project == null || string.IsNullOrEmpty(element.ModuleName)
			    || element.ModuleName == project.Get(CompilationProperties.ModuleNameProperty))
				return reference;
			return ExternalElementReference.Create(project, element);
		}

		/// <summary>An undo step running the actions on the target while it lives (the step does not keep it alive).</summary>
		public static UndoItem CreateWeakUndoItem<T>(this T target, Action<T> undo, Action<T> redo) where T : class
		{
			var weak = new WeakReference<T>(target);
			return new DelegatedUndoItem(() => { if (weak.TryGetTarget(out var t)) undo(t); },
				() => { if (weak.TryGetTarget(out var t)) redo(t); });
		}

		/// <summary>Numbers each node's ports on each side in their order (0, 1, ...), so the node lays them out without gaps.</summary>
		public static void ValidateVisualSetup(this FbdGraph graph)
		{
			foreach (var node in graph.Nodes)
				foreach (var side in node.Ports.GroupBy(p => p.Orientation))
				{
					var order = 0;
					foreach (var port in side.OrderBy(p => p.LayoutOrder).ToArray())
						port.LayoutOrder = order++;
				}
		}

		#endregion
	}
}
