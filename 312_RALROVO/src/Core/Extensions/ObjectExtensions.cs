/*
 * Resolves the compiler Type behind many model and UI objects, such as variables, FBD nodes, HMI
 * links, linked gadgets and dialog wrappers. Each wrapper is unwrapped to its inner object and the
 * lookup recurses until it reaches a Type or null. The public entry point can then walk
 * DerivedType chains down to the innermost base type.
 */
namespace RALROVO.Core.Extensions
{
    using RALROVO.SharkPLC.Compiler.STLib;
    using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
    using RALROVO.SharkPLC.IDE.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
    using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
    using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
    using System;
    using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

    /// <summary>
    /// Extensions for current class object.
    /// </summary>
    public static class ObjectExtensions
	{
        [Obsolete("Use type specific options instead")]
		public static Type GetVariableType(this object target, bool derivedTypeAsBaseType = true)
		{
			var type = _GetVariableType(target);
			if (derivedTypeAsBaseType)
			{
				// The loop strips every level of derivation, so a type derived from another
				// derived type yields the innermost base.
				while (type is DerivedType dt)
				{
					type = dt.BaseType;
				}
			}
			return type;
		}

		private static Type _GetVariableType(this object target)
		{
			if (target == null)
			{
				return null;
			}

			if (target is Type vType)
			{
				return vType;
			}

			if (target is Variable v)
			{
				return v.Type;
			}

			if (target is VariableModel vm)
			{
				return vm.Type as Type;
			}

			// Fbd Node has to be before HmiLinkProperties because HmiLinkProperties don't have implementation for fbds.
			if (target is FbdNode fbdNode)
			{
				var resultType = fbdNode.GetVariableType();
				// When the node reports no type itself, it falls back to the type of its
				// referenced element, but only if that element is a Variable.
				if (resultType == null && fbdNode.VariableRef != null)
				{
					Variable variable = fbdNode.VariableRef.Element as Variable;
					if(variable != null)
					{
						resultType = variable.Type;
					}
				}
				return resultType;
			}

			// The checks run in order and the first match wins, so an object implementing several
			// of these interfaces is resolved by the earliest one.
			if (target is IHmiStronglyTypedLink stlt)
			{
				return stlt.Type as Type;
			}
			if (target is IHmiDeviceVariableLink iHmiLink)
			{
				return (iHmiLink.InnerLink)._GetVariableType();
			}

			if (target is IHmiLinkedGadget lg && lg.Link != null)
			{
				return lg.Link._GetVariableType();
			}

			if (target is IDialogItemWrapperWithDataSourceVariable wdv)
			{
				return wdv.Type._GetVariableType();
			}

			if (target is IDialogItemWrapperWithVariableModel wvm)
			{
				return wvm.Model._GetVariableType();
			}

			// Checked before the library-element wrapper interface, so if an array item also
			// implements it, the item's own Type is used rather than its element's.
			if (target is LibraryElementArrayItemWrapper ari)
			{
				return ari.Type._GetVariableType();
			}

			if (target is IDialogItemWrapperWithLibraryElement ile)
			{
				return ile.Element._GetVariableType();
			}

			// Unrecognized objects yield null instead of an exception, which the public method
			// passes on unchanged.
			return null;
		}
	}
}
