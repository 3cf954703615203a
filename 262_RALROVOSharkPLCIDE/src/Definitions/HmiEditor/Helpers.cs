/*
 * Resolves the elementary IEC type behind an HMI link target and holds the integer and real type
 * sets that the gadget rules compare against. The target is matched as a Variable, a VariableModel
 * or an FBD node, and any derived type is then unwrapped to its base.
 */
using System.Runtime.CompilerServices;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.Core.Logging;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	public static class Helpers
	{
		public static readonly Type[] IntegerTypes;
		public static readonly Type[] RealTypes;

		static Helpers()
		{
			IntegerTypes = new ElementaryType[]
			               	{
			               		ElementaryType.Bool, ElementaryType.Byte, ElementaryType.Word, ElementaryType.Dword,
			               		ElementaryType.Lword, ElementaryType.Sint, ElementaryType.Usint, ElementaryType.Int,
			               		ElementaryType.Uint, ElementaryType.Dint, ElementaryType.Udint, ElementaryType.Lint,
			               		ElementaryType.Ulint
			               	};

			RealTypes = new ElementaryType[]
			            	{
			            		ElementaryType.Real, ElementaryType.Lreal
			            	};
		}

		public static Type GetVariableType(object target)
		{
		    var type = _GetVariableType(target);
            // Walks the chain of derived types down to the underlying base, so a type derived from
            // another derived type over INT ends as INT; a null type skips the loop and null is
            // returned.
            while (type is DerivedType)
            {
                type = (type as DerivedType).BaseType;
            }
		    return type;
		}

		private static Type _GetVariableType(object target)
		{
            if (target is Variable)
			{
				return (target as Variable).Type;	
			}
            if (target is VariableModel)
			{
                // Yields null when the model's Type is not an STLib Type.
                return (target as VariableModel).Type as Type;
			}
			if (target is FbdNode)
			{
				var node = target as FbdNode;
				Type type = node.GetVariableType();
                // The node's own type wins; only when it has none is the type of a referenced
                // Variable used, and otherwise null is returned.
                if (type == null && node.VariableRef != null)
					if (node.VariableRef.Element is Variable) type = (node.VariableRef.Element as Variable).Type;
				return type;
			}
			return default(Type);
		}
	}
}
