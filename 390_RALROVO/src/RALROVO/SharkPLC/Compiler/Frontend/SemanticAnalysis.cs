using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Gettext;
using RALROVO.Core.VisitorPattern;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using SimpleTraverser = RALROVO.SharkPLC.Compiler.Ast.SimpleTraverser;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.Compiler.Frontend
{
	/// <summary>
	/// Phase 4 of the compiler (<c>Compiler.Generate_NeedsLock</c>): the semantic analysis of a unit,
	/// run after the three declaration phases. A
	/// visitor walked over the unit's executable code in the analysis phase (declarations, types and
	/// initial values are the declaration parser's), so the nodes the declaration check marked
	/// ignored are passed over. It resolves names by <see cref="ScopeRules"/> (every executable block
	/// and namespace introduces its library element as <see cref="ScopeMetadata"/>), types every
	/// expression and attaches the metadata the later passes read: <see cref="ExpressionMetadata"/> on
	/// each expression (type, l-value, object, constant value, call scope), a
	/// <see cref="FunctionInvocationDesc"/> on each operator and call (operators are the base library's
	/// built-in functions: <c>a + b</c> is <c>add</c>), and the "test"/"updatectrlvar" calls of a FOR.
	/// An operand is converted to the type its operator, parameter or target takes where it converts
	/// implicitly (<see cref="BackendHelpers.IsImplicitlyConvertible"/>; an untyped literal wherever its
	/// value fits); undeclared names and types that don't convert are reported with the compiler's
	/// message codes, and an expression with an error gets no metadata, so no message is repeated above
	/// it. What is not analysed (REF=, S=/R= assignments, ADR/REF operators, SUPER, program-qualified
	/// names) is reported as not implemented.
	/// </summary>
	public class SemanticAnalysis : VisitorBase
	{
		private CompilationUnitNode m_RootNode;
		private CompilationResults m_Results;

		/// <summary>The base library's built-in functions by (lower case) name.</summary>
		private static readonly Lazy<ILookup<string, Function>> m_Bifs = new Lazy<ILookup<string, Function>>(() =>
			Library.BaseLibrary.DefaultNamespace.Children.OfType<Function>().Where(f => f.IsBif)
				.ToLookup(f => f.NameIdentifier.Value.ToLowerInvariant()));

		private static readonly Dictionary<NaryExpressionNode.Oper, string> m_OperatorBifs = new Dictionary<NaryExpressionNode.Oper, string>
		{
			{ NaryExpressionNode.Oper.Equal, "eq" }, { NaryExpressionNode.Oper.NotEqual, "ne" },
			{ NaryExpressionNode.Oper.And, "and" }, { NaryExpressionNode.Oper.Or, "or" }, { NaryExpressionNode.Oper.Xor, "xor" },
			{ NaryExpressionNode.Oper.Less, "lt" }, { NaryExpressionNode.Oper.Greater, "gt" },
			{ NaryExpressionNode.Oper.LessEq, "le" }, { NaryExpressionNode.Oper.GreaterEq, "ge" },
			{ NaryExpressionNode.Oper.Sub, "sub" }, { NaryExpressionNode.Oper.Add, "add" }, { NaryExpressionNode.Oper.Mult, "mul" },
			{ NaryExpressionNode.Oper.Div, "div" }, { NaryExpressionNode.Oper.Mod, "mod" }, { NaryExpressionNode.Oper.Pow, "expt" },
		};

		public CompilationResults Results
		{
			get => m_Results;
			private set => m_Results = value;
		}

		public CompilationUnitNode RootNode
		{
			get => m_RootNode;
			private set => m_RootNode = value;
		}

		protected SemanticAnalysis(CompilationResults results, CompilationUnitNode root)
			: base(true)
		{
			Results = results;
			RootNode = root;
		}

		/// <summary>
		/// Walks the executable code only; a block or namespace introduces its element as the scope
		/// its names are looked up in.
		/// </summary>
		public override bool OnVisiting(object o)
		{
			if ((o is ExecutableBlockNode || o is NamespaceNode) && ((STNode)o).Metadata is LibraryElement scope)
				((STNode)o).SetMetadata(new ScopeMetadata { LexicalScope = scope });
			return o is CompilationUnitNode || o is NamespaceNode || o is ExecutableBlockNode || o is StatementNode
				|| o is ExpressionNode || o is ParamAssignmentNode || o is SubrangeNode;
		}

		public override void OnVisited(object o)
		{
			switch (o)
			{
				case ConstantNode n: OnVisited(n); break;
				case ObjectAccessNode n: OnVisited(n); break;
				case PrimaryExpressionNode n: if (Md(n.SubExpression) != null) Set(n, Copy(Md(n.SubExpression))); break;
				case NaryExpressionNode n: OnVisited(n); break;
				case PrefixExpressionNode n: OnVisited(n); break;
				case FieldAccOperNode n: OnVisited(n); break;
				case IndexOperNode n: OnVisited(n); break;
				case DerefOperNode n: OnVisited(n); break;
				case FunctionInvocationNode n: OnVisited(n); break;
				case AssignmentStatementNode n: OnVisited(n); break;
				case IfStatementNode n: if (n.Condition != null) Condition(n.Condition); break;
				case WhileStatementNode n: Condition(n.Condition); break;
				case RepeatStatementNode n: Condition(n.Condition); break;
				case CaseStatementNode n: OnVisited(n); break;
				case ForStatementNode n: OnVisited(n); break;
			}
		}

		public static void Analyze(CompilationResults results, CompilationUnitNode root)
		{
			var traverser = new SimpleTraverser(new SemanticAnalysis(results, root), CompilationPhases.Analysis);
			traverser.RunVisitorOn(root);
		}

		#region expressions

		private void OnVisited(ConstantNode node)
		{
			// a case label's range or a literal: typed by its prefix, else by its value
			Type type = BackendHelpers.ConstantGetTypeAndValidate(node, Results, Results.SearchTable, null,
				ScopeRules.ScopeTranslate(ScopeRules.GetParentBlockScopes(node)), out bool error, out bool strongly);
			if (type == null)
				return;
			var md = new ExpressionMetadata { ExpressionType = type, ConstantValue = node, StronglyTypedConstant = strongly, R_Value = true };
			Set(node, md);
		}

		private void OnVisited(ObjectAccessNode node)
		{
			var md = new ExpressionMetadata { CallScope = CallScopeOf(node) };
			if (string.Equals(node.ObjectName, "this", StringComparison.OrdinalIgnoreCase))
			{
				var fb = (md.CallScope as LibraryElement)?.ParentElement as FunctionBlockType ?? md.CallScope as FunctionBlockType;
				if (fb == null)
				{
					SemanticMessage.EmitError(node, CompilerMessageCode.ThisIsNotPresent, GT._("THIS is used outside of a function block"));
					return;
				}
				md.ExpressionType = fb;
				md.This = true;
				Set(node, md);
				return;
			}
			if (string.Equals(node.ObjectName, "super", StringComparison.OrdinalIgnoreCase))
			{
				NotImplemented(node, "SUPER");
				return;
			}

			// An escaped name may hold dots ($ch.dev.dp$, the deploy's hardware variables): it names one
			// identifier first, and only then the path its parts spell.
			var scopes = ScopeRules.ScopeTranslate(ScopeRules.GetParentBlockScopes(node));
			LibraryElement element = Results.SearchTable.FindAny(scopes, CanonicalCompoundIdentifier.Create(new[] { node.ObjectName }, false))
				?? Results.SearchTable.FindAny(scopes, CanonicalCompoundIdentifier.Create(node.ObjectName.Split('.'), false));
			if (element == null)
			{
				SemanticMessage.EmitError(node, CompilerMessageCode.ObjectNotFound, GT._("cannot find {0}: no variable, function or function block of that name is declared"), node.ObjectName);
				return;
			}
			md.ExpressionObject = element;
			if (element is Variable variable)
			{
				md.ExpressionType = variable.Type;
				md.L_Value = variable.VarAccessModifiers == Variable.AccessModifiers.Constant ? LValue.NotWritable : LValue.Writable;
			}
			Set(node, md);
		}

		private void OnVisited(NaryExpressionNode node)
		{
			var operands = node.SubExpressions.ToList();
			if (!AreValues(operands))
				return;
			string name = m_OperatorBifs[node.OperKind];
			// a function for the operand types first (add_dt_time, sub_date_date, mul_time_int), else the generic one
			var candidates = operands.Count == 2
				? m_Bifs.Value[name + "_" + TypeName(operands[0]) + "_" + TypeName(operands[1])]
				: Enumerable.Empty<Function>();
			Operator(node, name, candidates.Concat(m_Bifs.Value[name]), operands);
		}

		private void OnVisited(PrefixExpressionNode node)
		{
			switch (node.OperKind)
			{
				case PrefixExpressionNode.Oper.Minus:
				case PrefixExpressionNode.Oper.Not:
					if (!AreValues(new[] { node.PrimaryExpression }))
						return;
					string name = node.OperKind == PrefixExpressionNode.Oper.Minus ? "neg" : "not";
					Operator(node, name, m_Bifs.Value[name], new List<ExpressionNode> { node.PrimaryExpression });
					break;
				default:
					NotImplemented(node, node.OperKind.ToString().ToUpperInvariant());
					break;
			}
		}

		/// <summary>An operator is the call of the first built-in function whose parameters take the operands.</summary>
		private void Operator(ExpressionNode node, string name, IEnumerable<Function> candidates, List<ExpressionNode> operands)
		{
			Function bif = candidates.FirstOrDefault(f => Takes(f, operands.Count, operands.Select(TypeOf).ToList()));
			if (bif == null)
			{
				if (operands.Count == 1)
					SemanticMessage.EmitError(node, CompilerMessageCode.ExpressionTypecastNotFound, GT._("operator {0} can't be applied to an operand of type '{1:p}'"), name.ToUpperInvariant(), TypeOf(operands[0]));
				else
					SemanticMessage.EmitError(node, CompilerMessageCode.ExpressionTypecastNotFound, GT._("operator {0} can't be applied to operands of types '{1:p}' and '{2:p}'"), name.ToUpperInvariant(), TypeOf(operands[0]), TypeOf(operands[1]));
				return;
			}
			var args = new List<(int, ExpressionNode, FunctionInvocationParamFlags)>();
			var inputs = InputIndexes(bif).ToList();
			for (int i = 0; i < operands.Count; i++)
				args.Add((i < inputs.Count ? inputs[i] : bif.Prototype.Variables.Count + i - inputs.Count, operands[i], FunctionInvocationParamFlags.None));
			Call(node, bif, null, args);
		}

		private void OnVisited(FieldAccOperNode node)
		{
			ExpressionMetadata primary = Md(node.PrimaryExpression);
			if (primary == null)
				return;
			if (primary.ExpressionType == null)
			{
				NotImplemented(node, string.Format(GT._("access to a member of {0}"), primary.ExpressionObject?.NameIdentifier.Value));
				return;
			}
			LibraryElement member = Results.SearchTable.FindAny(ScopeRules.ScopeTranslate(primary.ExpressionType), CanonicalIdentifier.Create(node.FieldName));
			if (member == null)
			{
				SemanticMessage.EmitError(node, CompilerMessageCode.OperatorFieldAccFieldNotFound, GT._("cannot find {0} in {1:p}"), node.FieldName, primary.ExpressionType);
				return;
			}
			var md = new ExpressionMetadata { CallScope = CallScopeOf(node), ExpressionObject = member };
			if (member is Variable variable)
			{
				md.ExpressionType = variable.Type;
				md.L_Value = primary.This ? LValue.Writable : primary.L_Value == LValue.NotAtAll ? LValue.NotWritable : primary.L_Value;
			}
			Set(node, md);
		}

		private void OnVisited(IndexOperNode node)
		{
			ExpressionMetadata primary = Md(node.PrimaryExpression);
			var indexes = node.Indexes.ToList();
			if (primary == null || !AreValues(indexes))
				return;
			if (!(primary.ExpressionType is ArrayType array) || array.Dimensions.Length != indexes.Count)
			{
				SemanticMessage.EmitError(node, CompilerMessageCode.InvalidExpression, GT._("{0:p} can't be indexed with {1} indexes"), primary.ExpressionType, indexes.Count);
				return;
			}
			if (indexes.All(x => Convert(x, ElementaryType.Dint)))
				Set(node, new ExpressionMetadata { CallScope = CallScopeOf(node), ExpressionType = array.ElementType, L_Value = primary.L_Value == LValue.NotAtAll ? LValue.NotWritable : primary.L_Value });
		}

		private void OnVisited(DerefOperNode node)
		{
			ExpressionMetadata primary = Md(node.PrimaryExpression);
			if (primary == null || !AreValues(new[] { node.PrimaryExpression }))
				return;
			if (!(primary.ExpressionType is PointerType || primary.ExpressionType is ReferenceType))
			{
				SemanticMessage.EmitError(node, CompilerMessageCode.InvalidExpression, GT._("{0:p} is neither a pointer nor a reference and can't be dereferenced"), primary.ExpressionType);
				return;
			}
			var md = new ExpressionMetadata { CallScope = CallScopeOf(node), ExpressionType = primary.ExpressionType, L_Value = LValue.Writable };
			md.Dereference = true;
			Set(node, md);
		}

		/// <summary>
		/// A call of a function (built-in or declared), of a function block instance, a program or a
		/// method: formal arguments by their parameter's name, the others to the inputs in order.
		/// </summary>
		private void OnVisited(FunctionInvocationNode node)
		{
			ExpressionMetadata callee = Md(node.PrimaryExpression);
			var assignments = node.ParamAssignments.ToList();
			if (callee == null || assignments.Any(x => Md(x.Expression) == null))
				return;

			ICallable call = callee.ExpressionType as ICallable ?? callee.ExpressionObject as ICallable;
			ExpressionNode target = callee.ExpressionType is FunctionBlockType ? node.PrimaryExpression
				: callee.ExpressionObject is Method && node.PrimaryExpression is FieldAccOperNode field ? field.PrimaryExpression : null;
			if (call == null || call is FunctionBlockType && target == null)
			{
				SemanticMessage.EmitError(node, CompilerMessageCode.CallSyntaxError, GT._("{0} can't be called"), node.PrimaryExpression.Text);
				return;
			}
			if (call is Function bif && bif.IsBif)
			{
				var types = assignments.Select(x => TypeOf(x.Expression)).ToList();
				call = m_Bifs.Value[bif.NameIdentifier.Value.ToLowerInvariant()].FirstOrDefault(f => Takes(f, assignments.Count, types)) ?? bif;
			}

			var args = new List<(int, ExpressionNode, FunctionInvocationParamFlags)>();
			var inputs = InputIndexes(call).ToList();
			int positional = 0;
			foreach (ParamAssignmentNode assignment in assignments)
			{
				int index;
				if (assignment.ParamName == null)
					index = positional < inputs.Count ? inputs[positional] : call.Prototype.Variables.Count + positional - inputs.Count;
				else if (!call.Prototype.TryGetIndexOfParam(CasePreservingIdentifier.Create(assignment.ParamName), out index))
				{
					SemanticMessage.EmitError(assignment, CompilerMessageCode.CallParameterNotFound, GT._("{0:p} has no parameter {1}"), call, assignment.ParamName);
					return;
				}
				if (assignment.OutputAssign != (call.Prototype.Variables.ElementAtOrDefault(index)?.VarKind == Variable.Kind.Out))
				{
					SemanticMessage.EmitError(assignment, CompilerMessageCode.CallOutputOperatorInvalid, GT._("{0} is assigned with {1}, but the parameter is not an {2}"),
						assignment.ParamName ?? (positional + 1).ToString(), assignment.OutputAssign ? "=>" : ":=", assignment.OutputAssign ? "output" : "input");
					return;
				}
				positional++;
				args.Add((index, assignment.Expression, assignment.Noted ? FunctionInvocationParamFlags.Not : FunctionInvocationParamFlags.None));
			}
			Call(node, call, target, args, callee.This || target == null && callee.ExpressionObject is Method && (callee.ExpressionObject.ParentElement is FunctionBlockType));
		}

		/// <summary>
		/// Types the arguments of a call by the parameters they are given to (a generic parameter takes
		/// the common type of its arguments), converts them, and attaches the call's description and
		/// metadata; a call of a built-in operator on constants is folded to its value.
		/// </summary>
		private FunctionInvocationDesc Call(ExpressionNode node, ICallable call, ExpressionNode target, List<(int index, ExpressionNode arg, FunctionInvocationParamFlags flags)> args, bool self = false)
		{
			FunctionPrototype proto = call.Prototype;
			int dynamic = args.Count(x => x.index >= proto.Variables.Count);
			if (dynamic > 0 && (proto.DynamicVariablesType == null || dynamic > proto.MaxDynamicCount))
			{
				SemanticMessage.EmitError(node, CompilerMessageCode.CallTooMuchParameters, GT._("too many arguments for {0:p}"), call);
				return null;
			}
			Type ParamType(int i) => i < proto.Variables.Count ? proto.Variables[i].Type : proto.DynamicVariablesType;

			// each generic parameter type takes the common type of the arguments given to it (another
			// parameter is inferred as declared, EN's TRUE default kept)
			var inferred = new Dictionary<Type, ParamInferInfo>();
			foreach (var group in args.Where(x => ParamType(x.index) is GenericType).GroupBy(x => ParamType(x.index)))
			{
				Type common = CommonType(group.Select(x => x.arg).ToList());
				if (common != null && !BackendHelpers.IsGenericParent(common, (GenericType)group.Key))
					common = BackendHelpers.GetGenericNearest(common, (GenericType)group.Key);
				if (common == null)
				{
					SemanticMessage.EmitError(node, CompilerMessageCode.CallArgumentGenericMismatch, GT._("the arguments of {0:p} have no common type of {1:p}"), call, group.Key);
					return null;
				}
				inferred[group.Key] = new ParamInferInfo { GType = group.Key, InferredType = common, ParamIndices = group.Select(x => x.index).ToArray() };
			}
			foreach (Type type in proto.Variables.Select(v => v.Type).Append(proto.DynamicVariablesType).Append(proto.ReturnType))
			{
				if (type != null && !inferred.ContainsKey(type))
					inferred[type] = new ParamInferInfo { GType = type };
			}
			var desc = new FunctionInvocationDesc
			{
				ExpressionNode = node,
				Call = call,
				Target = target,
				DynamicCount = dynamic,
				StaticParameterVals = new Dictionary<int, FunctionInvocationParam>(),
				InferTypeInfo = inferred,
			};

			foreach (var (index, arg, flags) in args)
			{
				Variable parameter = proto.Variables.ElementAtOrDefault(index);
				Type type = BackendHelpers.GetTypeBaseType(inferred[ParamType(index)].InferredType ?? ParamType(index));
				if (parameter != null && parameter.VarKind != Variable.Kind.In)
				{
					// outputs and in-outs take the address of a variable of the parameter's own type
					if (!Md(arg).IsWritable || !BackendHelpers.IsEqual(Md(arg).ExpressionType, type))
					{
						SemanticMessage.EmitError(arg, CompilerMessageCode.CallArgumentInvalid, GT._("{0} of {1:p} needs a writable variable of type '{2:p}'"), parameter.NameIdentifier.Value, call, type);
						return null;
					}
				}
				else if (!Convert(arg, type, CompilerMessageCode.CallArgumentTypecastNotFound))
					return null;
				var param = new FunctionInvocationParam { ExpressionNode = arg, Flags = flags };
				desc.StaticParameterVals[index] = param;
				if (parameter != null && parameter.IsEnEno)
				{
					if (parameter.VarKind == Variable.Kind.In) desc.En = param; else desc.Eno = param;
				}
			}

			var md = new ExpressionMetadata { CallScope = CallScopeOf(node), R_Value = true, This = self };
			if (proto.ReturnType != null)
				md.ExpressionType = desc.GetInferredReturnType();
			if (args.Count > 0 && args.All(x => Md(x.arg).ConstantValue != null) && md.ExpressionType != null)
			{
				var folded = _ConstantEvalHelpers.TryEvaluate(desc);
				md.ConstantValue = folded.Item1;
				md.StronglyTypedConstant = folded.Item2;
			}
			node.SetMetadata(desc);
			Set(node, md);
			return desc;
		}

		#endregion

		#region statements

		private void OnVisited(AssignmentStatementNode node)
		{
			ExpressionMetadata target = Md(node.LValueExpression);
			if (target == null || !AreValues(new[] { node.LValueExpression, node.Expression }))
				return;
			if (node.AssignmentKind != AssignmentStatementNode.Kind.Normal)
			{
				NotImplemented(node, node.AssignmentKind.ToString().ToUpperInvariant() + " assignment");
				return;
			}
			if (!target.IsWritable)
			{
				SemanticMessage.EmitError(node.LValueExpression, CompilerMessageCode.OperatorAssignmentLvalueInvalid, GT._("the target of the assignment is not a writable variable"));
				return;
			}
			Convert(node.Expression, target.ExpressionType);
		}

		private void Condition(ExpressionNode condition)
		{
			if (AreValues(new[] { condition }))
				Convert(condition, ElementaryType.Bool, CompilerMessageCode.IfElseConditionInvalid);
		}

		private void OnVisited(CaseStatementNode node)
		{
			if (!AreValues(new[] { node.ControlValue }))
				return;
			Type control = BackendHelpers.GetTypeBaseType(TypeOf(node.ControlValue));
			if (!(control is EnumeratedType || control is SubrangeType || BackendHelpers.IsGenericParent(control, GenericType.AnyInt)))
			{
				SemanticMessage.EmitError(node.ControlValue, CompilerMessageCode.CaseControlVariableInvalid, GT._("CASE needs an integer or an enumerated value, not '{0:p}'"), control);
				return;
			}
			Convert(node.ControlValue, control);
			foreach (CaseNode branch in node.Cases)
			{
				foreach (STNode label in branch.Cases)
				{
					var constants = label is SubrangeNode range ? new[] { range.LowIndex, range.HighIndex } : new[] { (ConstantNode)label };
					if (AreValues(constants))
						constants.All(x => Convert(x, control, CompilerMessageCode.CaseIndexValueInvalid));
				}
			}
		}

		/// <summary>
		/// FOR: the control variable's type is the one of its start, end and step; the loop tests
		/// "control &lt;= end" ("&gt;=" for a constant negative step) and adds the step (1 when none is
		/// given).
		/// </summary>
		private void OnVisited(ForStatementNode node)
		{
			var parts = new[] { node.ControlVar, node.ControlInit, node.ControlEnd, node.ControlStep }.Where(x => x != null).ToList();
			if (!AreValues(parts))
				return;
			Type control = TypeOf(node.ControlVar);
			if (!Md(node.ControlVar).IsWritable || !BackendHelpers.IsGenericParent(control, GenericType.AnyInt))
			{
				SemanticMessage.EmitError(node.ControlVar, CompilerMessageCode.InvalidExpression, GT._("the control variable of FOR has to be a writable integer variable"));
				return;
			}
			if (!parts.Skip(1).All(x => Convert(x, control)))
				return;
			ExpressionNode step = node.ControlStep ?? new ConstantNode(STgrammarParser.Literal_INTEGER, null, 1m);
			if (node.ControlStep == null)
				Set(step, new ExpressionMetadata { ExpressionType = control, ConstantValue = (ConstantNode)step, R_Value = true });
			bool down = Md(step).ConstantValue?.IntegerValue < 0;
			node.SetMetadata("test", CallBif(node, down ? "ge" : "le", node.ControlVar, node.ControlEnd));
			node.SetMetadata("updatectrlvar", CallBif(node, "add", node.ControlVar, step));
		}

		/// <summary>A built-in operator on the FOR's operands, kept under the FOR node rather than on a node of its own.</summary>
		private Tuple<ExpressionMetadata, FunctionInvocationDesc> CallBif(ForStatementNode node, string name, ExpressionNode a, ExpressionNode b)
		{
			var call = new PrimaryExpressionNode(node.Type);
			FunctionInvocationDesc desc = Call(call, m_Bifs.Value[name].First(), null,
				new List<(int, ExpressionNode, FunctionInvocationParamFlags)> { (2, a, FunctionInvocationParamFlags.None), (3, b, FunctionInvocationParamFlags.None) });
			return Tuple.Create(Md(call), desc);
		}

		#endregion

		#region helpers

		private static ExpressionMetadata Md(STNode node) => node?.TryGetMetadata<ExpressionMetadata>();

		private static Type TypeOf(ExpressionNode node) => Md(node)?.ExpressionType;

		private static void Set(STNode node, ExpressionMetadata md) => node.SetMetadata(md);

		private static ExpressionMetadata Copy(ExpressionMetadata from)
		{
			var md = new ExpressionMetadata { CallScope = from.CallScope };
			md.CopyFrom(from);
			return md;
		}

		private static string TypeName(ExpressionNode node) => BackendHelpers.GetTypeBaseType(TypeOf(node)).NameIdentifier.Value.ToLowerInvariant();

		/// <summary>The callable the code around the node runs in: the block's method, function or function block.</summary>
		private static ICallable CallScopeOf(STNode node)
		{
			for (var block = node.GetNearestParent<ExecutableBlockNode>(); block != null; block = block.GetNearestParent<ExecutableBlockNode>())
			{
				if (block.Metadata is ICallable callable)
					return callable;
			}
			return null;
		}

		/// <summary>The inputs a call takes its operands or positional arguments in, EN and ENO left out.</summary>
		private static IEnumerable<int> InputIndexes(ICallable call)
		{
			return call.Prototype.Inputs.Where(i => !call.Prototype.Variables[i].IsEnEno);
		}

		/// <summary>True when the function takes that many arguments of those types (a generic parameter any of its class).</summary>
		private static bool Takes(Function function, int count, List<Type> types)
		{
			FunctionPrototype proto = function.Prototype;
			var inputs = InputIndexes(function).ToList();
			int dynamic = count - inputs.Count;
			if (dynamic < 0 || dynamic > 0 && (proto.DynamicVariablesType == null || dynamic < proto.MinDynamicCount || dynamic > proto.MaxDynamicCount)
				|| dynamic == 0 && proto.DynamicVariablesType != null && proto.MinDynamicCount > 0)
				return false;
			for (int i = 0; i < count; i++)
			{
				Type parameter = i < inputs.Count ? proto.Variables[inputs[i]].Type : proto.DynamicVariablesType;
				Type type = BackendHelpers.GetTypeBaseType(types[i]);
				bool fits = parameter is GenericType generic
					? BackendHelpers.IsGenericParent(type, generic) || BackendHelpers.GetGenericNearest(type, generic) != null
					: BackendHelpers.IsImplicitlyConvertible(type, parameter);
				if (!fits)
					return false;
			}
			return true;
		}

		/// <summary>
		/// The type all the operands convert to: the common type of the typed ones, widened where an
		/// untyped literal doesn't fit it; the literals' own common type when all are untyped.
		/// </summary>
		private static Type CommonType(List<ExpressionNode> operands)
		{
			bool Untyped(ExpressionNode x) => Md(x).ConstantValue != null && !Md(x).StronglyTypedConstant;
			var typed = operands.Where(x => !Untyped(x)).ToList();
			Type common = null;
			foreach (ExpressionNode operand in typed.Count > 0 ? typed : operands)
			{
				common = common == null ? BackendHelpers.GetTypeBaseType(TypeOf(operand)) : BackendHelpers.GetCommonType(common, TypeOf(operand));
				if (common == null)
					return null;
			}
			foreach (ExpressionNode literal in operands.Where(Untyped))
			{
				if (!BackendHelpers.ConstantValueFit(Md(literal).ConstantValue, common))
					common = BackendHelpers.GetCommonType(common, TypeOf(literal));
				if (common == null)
					return null;
			}
			return common;
		}

		/// <summary>
		/// Gives the expression the type it is used as: an untyped literal (or a constant folded from
		/// them) takes it where its value fits, any expression where its type converts implicitly;
		/// else the mismatch is reported.
		/// </summary>
		private bool Convert(ExpressionNode node, Type to, CompilerMessageCode code = CompilerMessageCode.ExpressionTypecastNotFound)
		{
			ExpressionMetadata md = Md(node);
			Type from = md.ExpressionType;
			to = BackendHelpers.GetTypeBaseType(to);
			if (md.ConstantValue != null && (!md.StronglyTypedConstant && BackendHelpers.ConstantValueFit(md.ConstantValue, to) || BackendHelpers.IsImplicitlyConvertible(from, to)))
			{
				// the value itself is converted (an enumerated value to its position), as it is loaded as one of that type
				ConstantNode value = _ConstantEvalHelpers.Cast(from, to, md.ConstantValue) ?? md.ConstantValue;
				for (ExpressionNode n = node; n != null; n = (n as PrimaryExpressionNode)?.SubExpression)
					Set(n, new ExpressionMetadata { CallScope = md.CallScope, ExpressionType = to, ConstantValue = value, StronglyTypedConstant = md.StronglyTypedConstant, R_Value = true });
				return true;
			}
			if (BackendHelpers.IsImplicitlyConvertible(from, to))
			{
				md.ExpressionType = to;
				return true;
			}
			SemanticMessage.EmitError(node, code, GT._("can't implicitly cast from '{0:p}' to '{1:p}'"), from, to);
			return false;
		}

		/// <summary>
		/// True when every expression was analysed and is a value; an element that is no value (a
		/// function or type name) is reported. One analysed with an error is passed over silently.
		/// </summary>
		private static bool AreValues(IEnumerable<ExpressionNode> nodes)
		{
			bool values = true;
			foreach (ExpressionNode node in nodes)
			{
				ExpressionMetadata md = Md(node);
				if (md != null && md.ExpressionType == null)
					SemanticMessage.EmitError(node, CompilerMessageCode.InvalidExpression, GT._("{0:p} is not a value"), md.ExpressionObject);
				values &= md?.ExpressionType != null;
			}
			return values;
		}

		private static void NotImplemented(STNode node, string what)
		{
			SemanticMessage.EmitError(node, CompilerMessageCode.OperatorCallNotImplemented, GT._("{0} is not supported by this compiler"), what);
		}

		#endregion
	}
}
