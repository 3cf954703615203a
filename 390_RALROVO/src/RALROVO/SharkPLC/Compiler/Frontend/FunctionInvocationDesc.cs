/*
 * Describes one resolved call: the callable, the invocation and target expressions, arguments
 * indexed by parameter position, optional En and Eno arguments, and the inference results for each
 * prototype type. The accessor methods turn a missing argument into null or None, and map a
 * parameter index to its inferred concrete type.
 */
using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.Compiler.Frontend
{
	public struct FunctionInvocationParam
	{
		public ExpressionNode ExpressionNode;

		/// <summary>
		/// Looks up the metadata on every access rather than caching it.
		/// </summary>
		public ExpressionMetadata Expression => ExpressionNode.TryGetMetadata<ExpressionMetadata>();

		public FunctionInvocationParamFlags Flags;
	}


	public class FunctionInvocationDesc
	{
		/// <summary>
		/// Invocation expression.
		/// </summary>
		public ExpressionNode ExpressionNode;

		/// <summary>
		/// Arguments keyed by parameter index.
		/// </summary>
		public Dictionary<int, FunctionInvocationParam> StaticParameterVals;

		/// <summary>
		/// Declared parameter count plus the dynamic argument count; for example, 3 declared
		/// variables and 2 dynamic arguments give 5.
		/// </summary>
		public int GetHighestArgumentIndex() => Call.Prototype.Variables.Count + DynamicCount;

		public Dictionary<Type, ParamInferInfo> InferTypeInfo;

		public ICallable Call;

		/// <summary>
		/// Target null if function call without dot expression. 
		/// </summary>
		public ExpressionNode Target;
		public int DynamicCount;

		public FunctionInvocationParam? En;
		public FunctionInvocationParam? Eno;

		public bool SupressDynamicInvocation;

		public ExpressionMetadata GetIthExpression(int i)
		{
			if (StaticParameterVals.TryGetValue(i, out FunctionInvocationParam ei))
				return ei.Expression;

			return null;
		}

		public FunctionInvocationParam? GetIth(int i)
		{
			if (StaticParameterVals.TryGetValue(i, out FunctionInvocationParam ei))
				return ei;

			return null;
		}

		public FunctionInvocationParamFlags GetIthFlags(int i)
		{
			if (StaticParameterVals.TryGetValue(i, out FunctionInvocationParam ei))
				return ei.Flags;

			return FunctionInvocationParamFlags.None;
		}

		/// <summary>
		/// An index at or past the declared count uses the prototype's DynamicVariablesType; for
		/// example, index 4 with 3 declared variables. The dictionary indexer throws if that type
		/// has no entry in InferTypeInfo. When inference produced no type, a generic type falls
		/// back to its first representant and any other type to itself.
		/// </summary>
		public STLib.Type GetInferredType(int index)
		{
			STLib.Type origType = index >= Call.Prototype.Variables.Count ? Call.Prototype.DynamicVariablesType : Call.Prototype.Variables[index].Type;
			STLib.Type type = BackendHelpers.GetTypeBaseType(InferTypeInfo[origType].InferredType);
			if (type == null && origType is GenericType t)
				type = BackendHelpers.GetGenericRepresentants(t)[0];
			else if (type == null)
				type = origType;

			return type;
		}

		public STLib.Type GetInferredDynamic() => BackendHelpers.GetTypeBaseType(InferTypeInfo[Call.Prototype.DynamicVariablesType].InferredType);
		/// <summary>
		/// Only a generic return type is looked up in InferTypeInfo; any other return type is used
		/// directly after GetTypeBaseType.
		/// </summary>
		public STLib.Type GetInferredReturnType() => Call.Prototype.ReturnType is GenericType ? BackendHelpers.GetTypeBaseType(InferTypeInfo[Call.Prototype.ReturnType].InferredType) : BackendHelpers.GetTypeBaseType(Call.Prototype.ReturnType);
	}
}
