/*
 * Builds an external variable link for one instance of a context control variable. The link is
 * made from two parts, a variable id and a field path. A fixed part always returns its stored
 * identifier. An array part replaces each placeholder segment of its format with an array index
 * equal to its offset plus the instance. The test routine builds one link for each whole step from
 * the variable's Min up to, but not including, its Max.
 */
using System;
using System.Linq;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	public class VariableModelContextualLink
	{
		public ContextVariablePart SharkVarIdPart
		{
			get;
			set;
		}
		public ContextVariablePart FieldPathPart
		{
			get;
			set;
		}

		/// <summary>
		/// Both parts must be set before calling. The new link is passed to LinkHelpers.ToInternal
		/// before it is returned.
		/// </summary>
		public HmiLinkBase GetLink(ContextControlVariable variable, int instance)
		{
			IIdentifier sharkVarId = SharkVarIdPart.GetPart(variable, instance);
			IIdentifier fieldPath = FieldPathPart.GetPart(variable, instance);

			ExternalVariableLink ret = new ExternalVariableLink(sharkVarId, fieldPath, String.Empty, null, null);
			LinkHelpers.ToInternal(ret);
			return ret;
		}
	}


	public abstract class ContextVariablePart
	{
		public abstract IIdentifier GetPart(ContextControlVariable variable, int instance);
	}

	public class FixedContextVariablePart : ContextVariablePart
	{
		IIdentifier m_FixedPart;

		[Obsolete("For deserialization")]
		public FixedContextVariablePart()
		{
		}

		public FixedContextVariablePart(IIdentifier identifier)
		{
			m_FixedPart = identifier;
		}


		public override IIdentifier GetPart(ContextControlVariable variable, int instance)
		{
			return m_FixedPart;
		}
	}

	public static class PH
	{
		/// <summary>
		/// Control character 2, used as the placeholder segment inside array formats.
		/// </summary>
		public const char StxChar = (char)2;
		public static readonly String StxString = new String(StxChar, 1);
		public static readonly IIdentifier StxIdent = CanonicalIdentifier.Create(StxString);
	}

	public class ArrayContextVariablePart : ContextVariablePart
	{
		private ICompoundIdentifier m_Format;
		int m_Offset;

		[Obsolete("For deserialization")]
		public ArrayContextVariablePart()
		{ }

		public ArrayContextVariablePart(ICompoundIdentifier format, int offset, int max)
		{
			m_Format = format;
			m_Offset = offset;
		}

		/// <summary>
		/// Copies the format's compounds and replaces every segment equal to the placeholder with
		/// an index. For example, offset 0 and instance 3 give [3]. All other segments stay
		/// unchanged.
		/// </summary>
		public override IIdentifier GetPart(ContextControlVariable variable, int instance)
		{
			Object[] newParts = m_Format.Compounds.ToArray();
			for (int i = 0; i < newParts.Length; i++)
			{
				if( newParts[i] is IIdentifier && PH.StxIdent.Equals(newParts[i]) )
				{
					newParts[i] = new ArrayOperator(new int[] { m_Offset + instance });
				}
			}

			return CasePreservingCompoundIdentifier.Create(newParts, false);
		}
	}

	public static class ContextVariableTest
	{
		public static void Test()
		{
			var contextVariable = new ContextControlVariable();
			contextVariable.UnderlyingType = RALROVO.SharkPLC.Compiler.STLib.ElementaryType.Sint;
			contextVariable.Min = 0;
			contextVariable.Max = 10;
			contextVariable.Id = Guid.NewGuid();

			var contextualLink = new VariableModelContextualLink();
			contextualLink.SharkVarIdPart = new FixedContextVariablePart(IdentifierHelpers.Parse("$main$.$pole$"));
			contextualLink.FieldPathPart = new ArrayContextVariablePart(IdentifierHelpers.Parse("$" + (char)2 + "$" + ".$Out$") as ICompoundIdentifier, 0, 16);


			// With Min 0 and Max 10 this builds links for instances 0 through 9.
			for(Decimal i = contextVariable.Min; i < contextVariable.Max; i++)
			{
				contextualLink.GetLink(contextVariable, (int)i);
			}


		}
	}
}
