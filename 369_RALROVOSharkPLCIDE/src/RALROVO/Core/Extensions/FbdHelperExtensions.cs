/*
 * Extension helpers over the function block diagram model (FbdNode, FbdPort, FbdNote, FbdGraph)
 * and its graphical wrappers. Name and type-name helpers build their text from a node's FieldDef,
 * VariableRef or Call, or from a port's Variable reference; the helpers do not all check these
 * three in the same order. Classification helpers mark ports as EN/ENO, return value, or dynamic
 * input/output from identifier and expression-type checks, and connection helpers decide whether
 * links may be made by scanning the owning graph's Links. Many helpers cast node.Graph to FbdGraph
 * and a wrapper's WrappedModel to FbdNode or FbdPort, so they assume the FBD model sits
 * underneath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Document.Extensions;
using RALROVO.Controls.Wpf.Util;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Views.FbdEditor;
using UDT = System.Collections.Generic.KeyValuePair<string, RALROVO.SharkPLC.Compiler.STLib.LibraryElement>;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.ApplicationModel.Infrastructure.Document.Commands;
using NodesBase = RALROVO.Diagrams.Graphs.Wpf.NodesBase;


namespace RALROVO.Core.Extensions
{
	public static partial class FbdHelperExtensions
	{
		/// <summary>
		/// Canonical "en"/"eno" identifiers that GetIsEnEno compares node and port names against.
		/// </summary>
		internal static readonly IIdentifier m_EnIdentifier = "en".AsIdentifier();
		internal static readonly IIdentifier m_EnoIdentifier = "eno".AsIdentifier();
		/// <summary>
		/// The length of the longer of the two names, so 3 here ("eno").
		/// </summary>
		internal static readonly int MinEnEnoLength = Math.Max(m_EnIdentifier.Value.Length, m_EnoIdentifier.Value.Length);

		/// <summary>
		/// A null element gives the literal "unresolved"; otherwise the element formats itself with
		/// the "cd" format string.
		/// </summary>
		public static string ToCDString(this LibraryElement element)
		{
			if (element == null)
				return "unresolved";
			return element.ToString("cd", null);
		}

		/// <summary>
		/// Three cases: no reference gives "unresolved", an unresolved reference falls back to its
		/// own ToString, and a resolved one formats its element like the LibraryElement overload.
		/// </summary>
		public static string ToCDString(this DeferredReference element)
        {
			if (element == null)
				return "unresolved";

			if (element.Element == null)
				return element.ToString();

			return element.Element.ToString("cd", null);
		}

		/// <summary>
		/// An explicit port default wins and is passed through RefactorInitialValue when the port's
		/// type is known, or returned raw when it is not. Only when the flag is set, the type is
		/// known, the port is a public input/output and its variable resolves to a Variable does it
		/// derive the variable's initial value with InitialValueResolver and refactor that. Every
		/// other case returns null.
		/// </summary>
		public static string GetPortDefaultValueRefactored(this FbdPort port, bool returnTypeDefaultValueForPublicPortWhenNeeded = false)
		{
			var variableType = port.GetVariableType();
			if (port.GetHasDefaultValue())
				return variableType != null
					? RefactorTask.RefactorInitialValue(variableType, port.Setting.DefaultValue)
					: port.Setting.DefaultValue;

			if (returnTypeDefaultValueForPublicPortWhenNeeded && variableType != null &&
			    port.GetIsPublicInputOutput() && port.Variable != null &&
			    port.Variable.Element != null &&
			    port.Variable.Element is Variable)
			{
				var initialValue = new InitialValueResolver().GetInitialValue((Variable) port.Variable.Element).ToString();
				return RefactorTask.RefactorInitialValue(variableType, initialValue);
			}
			return null;
		}

		/// <summary>
		/// The prefix is the owning code unit's full name, parsed into an identifier, and the rest
		/// is the "node.port" name from CreatePublicPortName.
		/// </summary>
		public static IIdentifier CreatePublicPortFullName(this FbdPort port)
		{
			return port.CreatePublicPortNameWithPrefix(port.Node.GetCodeUnitFullNameAsIdentifier());
		}

		/// <summary>
		/// The false argument is passed straight to CanonicalCompoundIdentifier.Create together
		/// with the prefix and the port name.
		/// </summary>
		public static IIdentifier CreatePublicPortNameWithPrefix(this FbdPort port, IIdentifier prefix)
		{
			return CanonicalCompoundIdentifier.Create(prefix, port.CreatePublicPortName(), false);
		}

		public static IIdentifier CreatePublicPortName(this FbdPort port)
		{
			return port.CreatePublicPortName(port.Node.NameIdentifier);
		}

		/// <summary>
		/// Only the last element of the variable's full name array is used. For example, node name
		/// "Add1" and a variable whose full name array ends in "IN2" give the case-preserving
		/// identifier "Add1.IN2".
		/// </summary>
		public static IIdentifier CreatePublicPortName(this FbdPort port, IIdentifier nodeName)
		{
			return CasePreservingIdentifier.Create(
				string.Format("{0}.{1}", nodeName.Value,
					port.Variable.GetFullNameArray().Last()));
		}

		/// <summary>
		/// Dispatches on the concrete reference kind. An external reference prefers the resolved
		/// element's user-defined name and falls back to its stored Name. An expression reference
		/// shows its expression text, and unknown kinds get a localized placeholder.
		/// </summary>
		public static string GetDisplayName(this DeferredReference reference)
		{
			if (reference is ExternalElementReference)
                return ((ExternalElementReference) reference).Reference != null
	                ? ((ExternalElementReference) reference).Reference.GetUserDefinedName()
	                : ((ExternalElementReference) reference).Name;
			if (reference is ScopedVariableReference)
				return ((ScopedVariableReference) reference).Name;
			if (reference is LibraryElementReference)
				return ((LibraryElementReference)reference).Name;
			if (reference is ExpressionReference)
				return ((ExpressionReference)reference).Expression;

			return GT._("unknown reference");
		}

		/// <summary>
		/// A Type element shows its own name, a Variable shows its declared type's name, and any
		/// other element shows its own name. An unresolved element gives the localized "unresolved
		/// type".
		/// </summary>
		public static string GetDisplayTypeName(this DeferredReference reference)
		{
			if (reference.Element != null)
			{
				if (reference.Element is Type)
					return ((Type) (reference.Element)).NameIdentifier.Value;
				if (reference.Element is Variable)
					return ((Variable) (reference.Element)).Type.NameIdentifier.Value;
				return  reference.Element.NameIdentifier.Value;
			}

			return GT._("unresolved type");
		}

		/// <summary>
		/// Resolves the port's type through GetVariableType and shows its full (qualified) display
		/// name rather than the short one.
		/// </summary>
		public static string GetDisplayTypeName(this FbdPort reference)
		{
			var type = reference.GetVariableType();
			if (type == null)
				return GT._("unresolved type");

			return type.GetFullDisplayTypeName();
		}


		/// <summary>
		/// Call nodes without a local field show the instance variable's type when a VariableRef
		/// exists, else the called element's display name. Non-call nodes with neither a field nor
		/// a variable return null, and any node with a field shows the field's declared type.
		/// </summary>
		public static string GetDisplayTypeName(this FbdNode node)
		{
            if (node.GetIsCall())
            {
                if (node.FieldDef == null)
	                return node.VariableRef == null ? node.Call.GetDisplayName() : node.VariableRef.GetDisplayTypeName();
                return node.FieldDef.Type.GetDisplayName();
            }
            if (node.FieldDef == null)
                return node.VariableRef == null ? null : node.VariableRef.GetDisplayTypeName();
            return node.FieldDef.Type.GetDisplayName();
		}

		/// <summary>
		/// Checks FieldDef first, then VariableRef, and finally the node's own NameIdentifier.
		/// </summary>
		public static string GetDisplayName(this FbdNode node)
		{
			if (node.FieldDef != null)
				return node.FieldDef.Name;
			return node.VariableRef != null ? node.VariableRef.GetDisplayName() : node.NameIdentifier.Value;
		}

		public static string GetDisplayName(this FbdPort port)
		{
			return port.Variable.GetDisplayName();
		}

		/// <summary>
		/// Same dispatch as GetDisplayName, but external and library references return their full
		/// plain names. Scoped-variable and expression references return the same text as the short
		/// form.
		/// </summary>
		public static string GetFullDisplayName(this DeferredReference reference)
		{
			if (reference is ExternalElementReference)
			{
				return ((ExternalElementReference)reference).GetFullNamePlain();
			}
			if (reference is ScopedVariableReference)
				return ((ScopedVariableReference)reference).Name;
			if (reference is LibraryElementReference)
			{
				return ((LibraryElementReference)reference).GetFullNamePlain();
			}
			if (reference is ExpressionReference)
				return ((ExpressionReference)reference).Expression;

			return GT._("unknown reference");
		}

		public static string GetFullDisplayName(this FbdNode node)
		{
			if (node.FieldDef != null)
				return node.FieldDef.Name;
			return node.VariableRef != null ? node.VariableRef.GetFullDisplayName() : node.NameIdentifier.Value;
		}

		/// <summary>
		/// Builds a multi-line info string. A local call instance gives just "local FB". A local
		/// variable gives its name, an optional "(Retain)" suffix and an "Init …" line when it has
		/// an initial value. A referenced variable gives its name plus an "Init …" line. Nodes with
		/// neither a FieldDef nor a VariableRef return null.
		/// </summary>
		public static string GetAdditionalInfo(this FbdNode node)
		{
			string info = null;
			if (node.FieldDef != null)
			{
				if (node.GetIsCall())
				{
					info = GT._("local FB");
				}
				else
				{
					info = node.GetFullDisplayName();
					if (node.FieldDef.Persistency == Variable.Persistency.Retain)
					{
						info += " ";
						info += GT._("(Retain)");
					}
					if (node.FieldDef.InitialValue != null)
					{
						info += "\n";
						info += SH.Format(GT._("Init {0}"), node.FieldDef.InitialValue.ToString());
					}
				}
			}
			else if (node.VariableRef != null)
			{
				info = node.GetFullDisplayName();
				var var = node.VariableRef.Element as Variable;
				if (var != null && var.InitialValue != null)
				{
					info += "\n";
					info += SH.Format(GT._("Init {0}"), var.InitialValue.ToString());					
				}
			}
			return info;
		}

		public static string GetFullDisplayName(this FbdPort port)
		{
			return port.Variable.GetFullDisplayName();
		}

		/// <summary>
		/// A null Element is handled by the LibraryElement overload, which returns "unresolved
		/// type".
		/// </summary>
		public static string GetFullDisplayTypeName(this DeferredReference reference)
		{
			return reference.Element.GetFullDisplayTypeName();
		}

		/// <summary>
		/// Same rules as GetDisplayTypeName(DeferredReference), but with full plain names.
		/// </summary>
		public static string GetFullDisplayTypeName(this LibraryElement element)
		{
			if (element != null)
			{
                if (element is Type)
                    return ((Type) element).GetFullNamePlain();
                if (element is Variable)
                    return ((Variable) element).Type.GetFullNamePlain();
				return element.GetFullNamePlain();
			}
			return GT._("unresolved type");
		}

		/// <summary>
		/// Mirrors GetDisplayTypeName(FbdNode) using full names, and also returns null for a
		/// non-call node with neither a field nor a variable.
		/// </summary>
		public static string GetFullDisplayTypeName(this FbdNode node)
		{
            if (node.GetIsCall())
            {
                if (node.FieldDef == null)
	                return node.VariableRef == null ? node.Call.GetFullDisplayName() : node.VariableRef.GetFullDisplayTypeName();
                return node.FieldDef.Type.GetFullDisplayTypeName();
            }
            if (node.FieldDef == null)
                return node.VariableRef == null ? null : node.VariableRef.GetFullDisplayTypeName();
            return node.FieldDef.Type.GetFullDisplayTypeName();
		}


		/// <summary>
		/// A VariableRef is checked before FieldDef here, the reverse of the display-name helpers.
		/// A local field is qualified with its code unit, e.g. "Prog.x" for field x in unit Prog. A
		/// call node gives the callee's name, and anything else gives null.
		/// </summary>
		public static string GetFullNameEscaped(this FbdNode node)
		{
			if (node.VariableRef != null)
				return node.VariableRef.GetFullNameEscaped();

			if (node.FieldDef != null)
				return string.Format("{0}.{1}", node.GetCodeUnitFullNameEscaped(), node.FieldDef.FullNameEscaped);

			return node.GetIsCall() ? node.Call.GetFullNameEscaped() : null;
		}

		/// <summary>
		/// Turns the escaped text from GetFullNameEscaped back into an identifier via
		/// Compiler.ParseName.
		/// </summary>
		public static IIdentifier GetFullNameAsIdentifier(this FbdNode node)
		{
			return Compiler.ParseName(node.GetFullNameEscaped()).AsIdentifier();
		}

		/// <summary>
		/// The code unit item is the FbdGraph's Parent, so the port's node must belong to an
		/// FbdGraph.
		/// </summary>
		public static Item GetCodeUnit(this FbdPort port)
		{
			return ((FbdGraph)port.Node.Graph).Parent;
		}

		public static Item GetProject(this FbdPort port)
		{
			return ((FbdGraph)port.Node.Graph).ParentProject;
		}

		/// <summary>
		/// Reads the escaped declaration name stored as a property on the node's code unit item.
		/// </summary>
		public static string GetCodeUnitFullNameEscaped(this FbdNode node)
		{
			return node.CodeUnit.Get<string>(CodeUnitProperties.DeclarationFullNameEscapedProperty);
		}

		public static IIdentifier GetCodeUnitFullNameAsIdentifier(this FbdNode node)
		{
			return Compiler.ParseName(node.GetCodeUnitFullNameEscaped()).AsIdentifier();
		}

		/// <summary>
		/// Delegates to the graph's parent item, which must support the same extension.
		/// </summary>
		public static string GetCodeUnitFullNameEscaped(this FbdGraph graph)
		{
			return graph.Parent.GetCodeUnitFullNameEscaped();
		}

		public static IIdentifier GetCodeUnitFullNameAsIdentifier(this FbdGraph graph)
		{
			return graph.Parent.GetCodeUnitFullNameAsIdentifier();
		}

		/// <summary>
		/// Returns an array snapshot of every node in the same graph whose field definition
		/// FieldComparer considers equal to this node's. A node without a field gets an empty
		/// array.
		/// </summary>
		public static IEnumerable<FbdNode> GetEqualFields(this FbdNode node)
		{
			if (node.FieldDef == null)
				return new FbdNode[0];
			return (from n in ((FbdGraph) node.Graph).Nodes
				where FieldComparer.Current.Equals(n.FieldDef, node.FieldDef)
				select n).ToArray();
		}

		/// <summary>
		/// The loop visits nodes whose field is equal by FieldComparer but is a different instance.
		/// The node itself is then handled last, after the other nodes. Other nodes holding the
		/// very same FieldDef instance are not visited.
		/// </summary>
		public static void ProcessEqualFieldNodes<T>(this FbdNode node, Action<FbdNode, T> action, T param)
		{
			if (node.FieldDef == null)
				return;
			foreach (var n in ((FbdGraph) node.Graph).Nodes)
			{
				if (!ReferenceEquals(n.FieldDef, node.FieldDef) &&
				    FieldComparer.Current.Equals(n.FieldDef, node.FieldDef))
				{
					action(n, param);
				}
			}
			action(node, param);
		}

		/// <summary>
		/// Applies the action to each distinct-but-equal field definition and then to this node's
		/// own. It then calls IncrementVersion on the graph so the change is registered after all
		/// definitions are updated.
		/// </summary>
		public static void ProcessEqualFields<T>(this FbdNode node, Action<FieldDefinition, T> action, T param)
		{
			if (node.FieldDef == null)
				return;
			foreach (var n in ((FbdGraph) node.Graph).Nodes)
			{
				if (!ReferenceEquals(n.FieldDef, node.FieldDef) &&
				    FieldComparer.Current.Equals(n.FieldDef, node.FieldDef))
				{
					action(n.FieldDef, param);
				}
			}
			action(node.FieldDef, param);
			((FbdGraph) node.Graph).IncrementVersion(100, true);
		}


		/// <summary>
		/// Compound canonical forms are compared with Equals. A simple one matches only when it is
		/// the very instance held by m_EnIdentifier or m_EnoIdentifier, because it is compared by
		/// reference.
		/// </summary>
		public static bool GetIsEnEno(this FbdNode node)
		{
			if (node.FieldDef == null)
				return false;
			var canonicalIdentifier = node.FieldDef.NameIdentifier.CanonicalForm;

			var identifier = canonicalIdentifier as ICompoundIdentifier;
			if (identifier != null)
				return identifier.Equals(m_EnIdentifier) || identifier.Equals(m_EnoIdentifier);

			return ReferenceEquals(canonicalIdentifier, m_EnIdentifier) || ReferenceEquals(canonicalIdentifier, m_EnoIdentifier);
		}

		/// <summary>
		/// A port counts as EN/ENO when its node does, or when its variable's display name, turned
		/// into a canonical identifier, matches "en" or "eno" under the same rules as the node
		/// overload.
		/// </summary>
		public static bool GetIsEnEno(this FbdPort port)
		{
			if (port.Node != null && port.Node.GetIsEnEno())
				return true;

			var canonicalIdentifier = port.Variable.GetDisplayName().AsIdentifier().CanonicalForm;
			var identifier = canonicalIdentifier as ICompoundIdentifier;
			if (identifier != null)
				return identifier.Equals(m_EnIdentifier) || identifier.Equals(m_EnoIdentifier);

			return ReferenceEquals(canonicalIdentifier, m_EnIdentifier) || ReferenceEquals(canonicalIdentifier, m_EnoIdentifier);
		}

		/// <summary>
		/// Any model that is not an FbdPort is never EN/ENO.
		/// </summary>
		public static bool GetIsEnEno(this ILogicalPortModel port)
		{
			return port is FbdPort && ((FbdPort)port).GetIsEnEno();
		}


		/// <summary>
		/// A node is the return value when it is a local field in a Function code unit and the
		/// field's name equals the function's own parsed name.
		/// </summary>
		public static bool GetIsRetVal(this FbdNode node)
		{
			return (node.FieldDef != null) && // local
			       (node.CodeUnit.Get(CodeUnitProperties.CodeUnitKindProperty) == CodeUnitKind.Function) &&
			       node.FieldDef.NameIdentifier.Equals(
				       IdentifierExtensions.AsIdentifier(Compiler.ParseName(node.CodeUnit.GetName())));
		}

		/// <summary>
		/// Also true for a port whose expression reference has expression type "retval".
		/// </summary>
		public static bool GetIsRetVal(this FbdPort p)
		{
			return (p.Node != null && p.Node.GetIsRetVal()) ||
			       (p.Variable is ExpressionReference && ((ExpressionReference) p.Variable).ExpressionType == "retval");
		}

		public static bool GetIsDynamicInput(this FbdPort p)
		{
			return (p.Variable is ExpressionReference && ((ExpressionReference) p.Variable).ExpressionType == "dynin");
		}

		/// <summary>
		/// A scoped variable counts as a dynamic output when its name starts with "out" but is not
		/// exactly "out". So "out1" qualifies and "out" does not.
		/// </summary>
		public static bool GetIsDynamicOutput(this FbdPort p)
		{
			return (p.Variable is ExpressionReference && ((ExpressionReference) p.Variable).ExpressionType == "dynout") ||
			       (p.Variable is ScopedVariableReference &&
			        IdentifierExtensions.AsIdentifier(p.GetDisplayName()).StartsWith("out") &&
			        !(IdentifierExtensions.AsIdentifier(p.GetDisplayName()).Equals("out".AsIdentifier())));
		}

		public static bool GetIsDynamic(this FbdPort p)
		{
			return p.GetIsDynamicInput() || p.GetIsDynamicOutput();
		}

		/// <summary>
		/// These wrappers cast WrappedModel straight to FbdPort.
		/// </summary>
		public static bool GetIsDynamicOutput(this GraphicalPort port)
		{
			return ((FbdPort)port.WrappedModel).GetIsDynamicOutput();
		}

		public static bool GetIsDynamicInput(this GraphicalPort port)
		{
			return ((FbdPort)port.WrappedModel).GetIsDynamicInput();
		}

		public static bool GetIsDynamic(this GraphicalPort port)
		{
			return ((FbdPort)port.WrappedModel).GetIsDynamic();
		}

		/// <summary>
		/// Resolution order. A resolved element is taken as a Variable and gives its type. A scoped
		/// variable uses the node's field type. An expression on a callable gives the dynamic input
		/// type for identifiers starting with "in", the dynamic output type for "out", and
		/// otherwise the callee's return type. Everything else returns null.
		/// </summary>
		public static Type GetVariableType(this FbdPort port)
		{
			if (port == null)
				return null;
			if (port.Variable.Element != null)
				return ((Variable) port.Variable.Element).Type;
			if (port.Variable is ScopedVariableReference)
				return port.Node.GetVariableType();
			if (port.Variable is ExpressionReference && port.Node.Call != null && (port.Node.Call.Element is ICallable))
			{
                var varref = (ExpressionReference)port.Variable;
				if (varref.ExpressionIdentifier.StartsWith("in"))
					return port.Node.GetDynamicInputType();
                if (varref.ExpressionIdentifier.StartsWith("out"))
					return port.Node.GetDynamicOutputType();
				return ((ICallable)port.Node.Call.Element).Prototype.ReturnType;
			}

			return null;
		}

		/// <summary>
		/// Returns the resolved type element, or null when the field, its type reference or the
		/// resolved element is missing.
		/// </summary>
		public static Type GetVariableType(this FieldDefinition fd)
		{
			if (fd == null || fd.Type == null)
				return null;
			if (fd.Type.Element != null)
				return (Type) fd.Type.Element;

			return null;
		}

		/// <summary>
		/// Uses "as", so a resolved element that is not a Type also yields null.
		/// </summary>
		public static Type GetVariableType(this FbdNode fd)
		{
			if (fd == null || fd.FieldDef == null || fd.FieldDef.Type == null)
				return null;

			return fd.FieldDef.Type.Element as Type;
		}

        /// <summary>
        /// Ports of non-call nodes are always visible. On call nodes a port needs a setting with
        /// Visible set, so a missing setting hides it.
        /// </summary>
        public static bool GetIsVisible(this FbdPort port)
        {
            return !port.Node.GetIsCall() || (port.Setting != null && port.Setting.Visible);
        }

        /// <summary>
        /// Expression references are inputs only for the "dynin" type. Other references must
        /// resolve to a Variable declared as VarInput.
        /// </summary>
        public static bool GetIsInput(this DeferredReference reference)
		{
			Variable variable = null;
			if (reference is LibraryElementReference)
				variable = ((LibraryElementReference) reference).Element as Variable;
			else if (reference is ExpressionReference)
				return ((ExpressionReference) reference).ExpressionType == "dynin";
			else
				variable = reference.Element as Variable;

			return variable != null && variable.VarKind == Variable.Kind.VarInput;
		}

		/// <summary>
		/// Treats both "dynout" and "retval" expressions as outputs; other references need a
		/// VarOutput variable.
		/// </summary>
		public static bool GetIsOutput(this DeferredReference reference)
		{
			Variable variable = null;
			if (reference is LibraryElementReference)
				variable = ((LibraryElementReference) reference).Element as Variable;
			else if (reference is ExpressionReference)
			{
				return ((ExpressionReference) reference).ExpressionType == "dynout" ||
				       ((ExpressionReference) reference).ExpressionType == "retval";
			}
			else
				variable = reference.Element as Variable;

			return variable != null && variable.VarKind == Variable.Kind.VarOutput;
		}

		/// <summary>
		/// Expression references are never in-out.
		/// </summary>
		public static bool GetIsInOut(this DeferredReference reference)
		{
			Variable variable = null;
            if (reference is LibraryElementReference)
                variable = ((LibraryElementReference) reference).Element as Variable;
            else if (reference is ExpressionReference)
				return false;
            else
                variable = reference.Element as Variable;

			return variable != null && variable.VarKind == Variable.Kind.VarInOut;
		}

		public static bool GetIsBuiltInFunction(this FbdNode p)
		{
			return (p.Call != null && p.Call.Element is Function && ((Function) p.Call.Element).IsBif);
		}

        public static bool GetDeclaresLocalOrIo(this FbdNode node)
        {
            return node.FieldDef != null;
        }

        public static bool GetDeclaresIo(this FbdNode node)
        {
            return node.FieldDef != null && node.FieldDef.Kind != LocalDefinitionKind.Local;
        }

        /// <summary>
        /// Get and Set nodes must be instances, meaning they have a field or a variable, and carry
        /// a GetSet whose IsGet or IsSet flag is set.
        /// </summary>
        public static bool GetIsGet(this FbdNode node)
        {
            return node.GetIsInstance() && node.GetSet != null && node.GetSet.IsGet;
        }

        public static bool GetIsSet(this FbdNode node)
        {
            return node.GetIsInstance() && node.GetSet != null && node.GetSet.IsSet;
        }

        /// <summary>
        /// A global is an instance with a GetSet and a VariableRef, regardless of the GetSet flags.
        /// </summary>
        public static bool GetIsGlobal(this FbdNode node)
        {
            return node.GetIsInstance() && node.GetSet != null && node.VariableRef != null;
        }

        public static bool GetIsInstance(this FbdNode node)
        {
            return node.FieldDef != null || node.VariableRef != null;
        }

        /// <summary>
        /// False for null and for any model that is not an FbdNode.
        /// </summary>
        public static bool GetIsCall(this ILogicalNodeModel node)
        {
		    return node is FbdNode && ((FbdNode)node).Call != null;
		}

        /// <summary>
        /// Flags each reference that is present but not resolved to the expected kind: a Variable
        /// for VariableRef, an ICallable for Call, a Type for the field's type. Absent references
        /// are not errors.
        /// </summary>
        public static bool GetHasResolutionError(this FbdNode node)
        {
            if (node.VariableRef != null && !(node.VariableRef.Element is Variable))
                return true;
            if (node.Call != null && !(node.Call.Element is ICallable))
                return true;
            if (node.FieldDef != null && !(node.FieldDef.Type.Element is Type))
	            return true;
            return false;
        }

        /// <summary>
        /// A wrapper whose model is not an FbdNode passes null, which GetIsCall reports as false.
        /// </summary>
        public static bool GetIsCall(this GraphicalNode node)
        {
            return GetIsCall(node.WrappedModel as FbdNode);
        }

        /// <summary>
        /// Edit mode lives on the node's NodeView. Ports read and write it through their parent
        /// graphical node, so a port and its node always share one state.
        /// </summary>
        private static LockStatus? GetEditMode(this GraphicalNode node)
        {
            return node == null ? (LockStatus?) null : ((NodeView) node.AbstractView).IsInEditMode;
        }

        private static LockStatus? GetEditMode(this GraphicalPort port)
        {
            return port == null ? (LockStatus?) null : ((NodeView) port.ParentGraphicalNode.AbstractView).IsInEditMode;
        }

        private static void SetEditMode(this GraphicalNode node, LockStatus value)
        {
            if (node != null)
                ((NodeView) node.AbstractView).IsInEditMode = value;
        }

        private static void SetEditMode(this GraphicalPort port, LockStatus value)
        {
            if (port != null)
                port.ParentGraphicalNode.SetEditMode(value);
        }

        /// <summary>
        /// Tries the object as a node, then as a port. Anything else gives default(LockStatus).
        /// </summary>
        public static LockStatus GetEditMode(this object graphicalNodeOrPort)
        {
            return ((graphicalNodeOrPort as GraphicalNode)?.GetEditMode() ??
                    (graphicalNodeOrPort as GraphicalPort)?.GetEditMode()).GetValueOrDefault();
        }

        /// <summary>
        /// Only whichever cast succeeds has an effect; other objects are ignored.
        /// </summary>
        public static void SetEditMode(this object graphicalNodeOrPort, LockStatus value)
        {
            (graphicalNodeOrPort as GraphicalNode)?.SetEditMode(value);
            (graphicalNodeOrPort as GraphicalPort)?.SetEditMode(value);
        }



        /// <summary>
        /// A default exists only when the port has a setting with a non-null DefaultValue.
        /// </summary>
        public static bool GetHasDefaultValue(this FbdPort port)
		{
			return port.Setting != null && (port.Setting.DefaultValue != null);
		}

		public static bool GetHasDefaultValue(this ILogicalPortModel port)
		{
			return ((FbdPort)port).GetHasDefaultValue();
		}

		public static bool GetHasDefaultValue(this GraphicalPort port)
		{
			return port.WrappedModel.GetHasDefaultValue();
		}

		/// <summary>
		/// Ports must face opposite ways. The input side must be free or already linked to the
		/// other port. For example, an input already wired to output A may "connect" to A again,
		/// but not to output B. Only the first link found for the input is considered.
		/// </summary>
		public static bool IsValidToConnect(this FbdPort from, FbdPort to)
		{
			if (from == null || to == null)
				return false;
			if (from.Orientation == to.Orientation)
				return false;
			if (from.Orientation == NodesBase.PortOrientation.Input)
			{
				var f = from.GetConnectedOrNull();
				return ReferenceEquals(f, to) || f == null;
			}
			else
			{
				var f = to.GetConnectedOrNull();
				return ReferenceEquals(f, from) || f == null;
			}
		}

		/// <summary>
		/// Unlike IsValidToConnect, only the target is checked, and only when it is an input; the
		/// source's existing links are ignored.
		/// </summary>
		public static bool IsValidToReconnect(this FbdPort from, FbdPort to)
		{
			if (from == null || to == null)
				return false;
			if (from.Orientation == to.Orientation)
				return false;
			return to.Orientation != NodesBase.PortOrientation.Input || to.GetConnectedOrNull() == null;
		}

		/// <summary>
		/// Non-FbdPort models become null, which the FbdPort overloads reject.
		/// </summary>
		public static bool IsValidToReconnect(this ILogicalPortModel from, ILogicalPortModel to)
		{
			return (from as FbdPort).IsValidToReconnect(to as FbdPort);
		}

		public static bool IsValidToConnect(this ILogicalPortModel from, ILogicalPortModel to)
		{
			return (from as FbdPort).IsValidToConnect(to as FbdPort);
		}

		/// <summary>
		/// Outputs accept any number of links; inputs only while unlinked.
		/// </summary>
		public static bool IsValidToBeConnected(this ILogicalPortModel port)
		{
			var p = port as FbdPort;
			return p != null && (p.Orientation == NodesBase.PortOrientation.Output || p.GetConnectedOrNull() == null);
		}

		/// <summary>
		/// Gathers every port that appears at either end of any link in the graph, then looks for
		/// this node's unlinked input ports backed by expression references. Non-call nodes report
		/// none.
		/// </summary>
		public static bool HasFreeDynamicInputs(this GraphicalNode node)
		{
			var fbdNode = (FbdNode) node.WrappedModel;
			if (!node.GetIsCall())
				return false;
			FbdPort[] connectedPorts = (
				from n in fbdNode.Graph.Links
				select (FbdPort) n.From into p
				select p).Concat(
				from n in fbdNode.Graph.Links
				select (FbdPort) n.To into p
				select p)
				.Distinct()
				.ToArray();

            return (from port in fbdNode.Ports.Except(connectedPorts)
                where port.Orientation == NodesBase.PortOrientation.Input && port.Variable is ExpressionReference
					select port).Any();
		}

		/// <summary>
		/// Same scan as HasFreeDynamicInputs but for output ports.
		/// </summary>
		public static bool HasFreeDynamicOutputs(this GraphicalNode node)
		{
			var fbdNode = (FbdNode) node.WrappedModel;
			if (!node.GetIsCall())
				return false;
			FbdPort[] connectedPorts = (
				from n in fbdNode.Graph.Links
				select (FbdPort) n.From into p
				select p).Concat(
				from n in fbdNode.Graph.Links
				select (FbdPort) n.To into p
				select p).Distinct().ToArray();

            return (from port in fbdNode.Ports.Except(connectedPorts)
                where port.Orientation == NodesBase.PortOrientation.Output && port.Variable is ExpressionReference
					select port).Any();
		}

		/// <summary>
		/// Enumerated lazily, so each iteration rescans the graph's links and yields the opposite
		/// end of every link touching this port.
		/// </summary>
		public static IEnumerable<FbdPort> GetConnected(this FbdPort port)
		{
			Func<FbdLink, FbdPort> portSelector = connectedLink => connectedLink.To == port ? connectedLink.From : connectedLink.To;

			return from link in ((FbdGraph) port.Node.Graph).Links
				where link.From == port || link.To == port
				select portSelector(link);
		}

		/// <summary>
		/// Returns the other end of the first link found, or null when the port is unlinked, so it
		/// cannot see more than one link.
		/// </summary>
		public static FbdPort GetConnectedOrNull(this FbdPort port)
		{
            FbdLink link = (from f in ((FbdGraph) port.Node.Graph).Links where f.From == port || f.To == port select f).FirstOrDefault();
			return link != null
				? link.To != port
					? link.To
					: link.From
				: null;
		}

		/// <summary>
		/// Counts links, so a port on several links reports each of them.
		/// </summary>
		public static int GetConnectedPortCount(this FbdPort port)
		{
			return (from link in ((FbdGraph) port.Node.Graph).Links
				where (link.From == port || link.To == port)
				select link).Count();
		}

		public static int GetConnectedPortCount(this ILogicalPortModel port)
		{
			return ((FbdPort)port).GetConnectedPortCount();
		}

		public static int GetConnectedPortCount(this GraphicalPort port)
		{
			return port.WrappedModel.GetConnectedPortCount();
		}


		/// <summary>
		/// Ports without a setting are counted as visible.
		/// </summary>
		public static int GetVisibleInputCount(this FbdNode node)
		{
			return (from p in node.Ports
				where p.IsInputPort && (p.Setting == null || p.Setting.Visible)
				select p).Count();
		}

		public static int GetVisibleOutputCount(this FbdNode node)
		{
			return (from p in node.Ports
				where p.IsOutputPort && (p.Setting == null || p.Setting.Visible)
				select p).Count();
		}

		public static bool HasDynamicInput(this FbdNode node)
		{
			return node.GetDynamicInputType() != null;
		}

		public static bool HasDynamicInput(this LibraryElement element)
		{
			return element.GetDynamicInputType() != null;
		}

		public static Type GetDynamicInputType(this FbdNode node)
		{
			return node.Call == null ? null : node.Call.Element.GetDynamicInputType();
		}

		/// <summary>
		/// A prototype with MaxDynamicCount above zero gives its DynamicVariablesType directly.
		/// Otherwise an IN parameter whose base type is an array gives the array's element type;
		/// for example, IN as ARRAY OF INT gives INT. Non-callables and all other cases give null.
		/// </summary>
		public static Type GetDynamicInputType(this LibraryElement element)
		{
			var c = element as ICallable;

			if (c == null)
				return null;
			var index = 0;
		    var prototype = c.Prototype;
            if (prototype.MaxDynamicCount > 0)
                return prototype.DynamicVariablesType;
            if (prototype.TryGetIndexOfParam(CommonStIdentifiers.IN, out index))
			{
                Type type = prototype.Variables[index].Type.GetTypeBaseType(); // need not be typeof(ArrayType)
                if (type is ArrayType)
					return ((ArrayType) type).ElementType;
			}
			return null;
		}

		public static bool HasDynamicOutput(this FbdNode node)
		{
			return node.GetDynamicOutputType() != null;
		}

		public static bool HasDynamicOutput(this LibraryElement element)
		{
			return element.GetDynamicOutputType() != null;
		}
		
		public static Type GetDynamicOutputType(this FbdNode node)
		{
			return node.Call == null ? null : node.Call.Element.GetDynamicOutputType();
		}

		/// <summary>
		/// Same rules as GetDynamicInputType, using the OUT parameter.
		/// </summary>
		public static Type GetDynamicOutputType(this LibraryElement element)
		{
			var c = element as ICallable;

			if (c == null)
				return null;
			var index = 0;
            var prototype = c.Prototype;
            if (prototype.MaxDynamicCount > 0)
                return prototype.DynamicVariablesType;
            if (prototype.TryGetIndexOfParam(CommonStIdentifiers.OUT, out index))
			{
                Type type = prototype.Variables[index].Type.GetTypeBaseType(); // need not be typeof(ArrayType)
                if (type is ArrayType)
					return ((ArrayType)type).ElementType;
			}
			return null;
		}

		/// <summary>
		/// The note accessors below read and write values through the FbdModelProperties property
		/// descriptors rather than fields on the note.
		/// </summary>
		public static string GetTitle(this FbdNote note)
		{
			return FbdModelProperties.Title.Get(note);
		}

		public static void SetTitle(this FbdNote note, string title)
		{
			FbdModelProperties.Title.Set(note, title);
		}

		public static bool GetCollapsed(this FbdNote note)
		{
			return FbdModelProperties.Collapsed.Get(note);
		}

		public static void SetCollapsed(this FbdNote note, bool collapsed)
		{
			FbdModelProperties.Collapsed.Set(note, collapsed);
		}

		public static string GetText(this FbdNote note)
		{
			return FbdModelProperties.Text.Get(note);
		}

		public static void SetText(this FbdNote note, string text)
		{
			FbdModelProperties.Text.Set(note, text);
		}

		public static Color GetColor(this FbdNote note)
		{
			return FbdModelProperties.Color.Get(note);
		}

		public static void SetColor(this FbdNote note, Color color)
		{
			 FbdModelProperties.Color.Set(note, color);
		}

		 public static FbdNoteType GetNoteType(this FbdNote note)
		{
			return FbdModelProperties.NoteType.Get(note);
		}

		public static void SetNoteType(this FbdNote note, FbdNoteType noteType)
		{
			FbdModelProperties.NoteType.Set(note, noteType);
		}

        //****************************************************************************************************
        // LOOKUP methods
        //****************************************************************************************************

        public static Item GetCodeUnitByIdentifierOfCodeUnit(this IIdentifier codeUnitIdentifier)
        {
            // Scans the global "solution_items" lookup for "codeunit" items and parses each item's
            // escaped declaration name. It returns the first item whose canonical compound name
            // equals the identifier, or null when none matches.
            return (Item)GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("codeunit").FirstOrDefault(
                    y => codeUnitIdentifier.Equals(CanonicalCompoundIdentifier.Create(
                        Compiler.ParseNameChecked(CodeUnitProperties.DeclarationFullNameEscapedProperty.Get(y)).Item2)));
        }


        //****************************************************************************************************
        // METADATA methods
        //****************************************************************************************************

        public static bool HasImage(this FbdNode node)
        {
            // A node has an image only when it is a call whose module-scoped reference yields
            // resolved metadata with a non-null Image property.
            if (node.Call == null)
                return false;

            MetadataReference metadataRef = node.Call.GetModuleScopedRef().GetMetadataRef();
            if (metadataRef == null || metadataRef.Element == null)
                return false;

            return MetadataProperties.Image.Get(metadataRef.Element) != null;
        }




        /// <summary>
        /// Compares only last segments, so "Add1.IN2" matches a port whose variable name ends in
        /// "IN2". Ports without a variable are skipped, and a null Ports collection gives null.
        /// </summary>
        public static FbdPort GetPortByPortName(this FbdNode node, IIdentifier name)
        {
            var lastName = name;
            if (lastName is ICompoundIdentifier)
                lastName = ((ICompoundIdentifier) lastName).Last();

            if (node.Ports != null)
            {
                return node.Ports.Where(x => x.Variable != null).FirstOrDefault(x =>
                {
                    IIdentifier port = x.Variable.GetNameIdentifier();
                    if (port is ICompoundIdentifier)
                        port = ((ICompoundIdentifier) port).Last();
                    return port.Equals(lastName);
                });
            }
            return null;
        }


        /// <summary>
        /// A port without a setting is never a public input/output.
        /// </summary>
        public static bool GetIsPublicInputOutput(this FbdPort port)
        {
            return port.Setting != null && port.Setting.IsPublicInputOutput;
        }
	}



}
