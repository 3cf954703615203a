/*
 * Describes one ST elementary type for descriptor lookup. Its only identifier is the type's
 * full-name identifier, and Match compares a given type by that same identifier.
 * PartNotDiscoverable stops MEF catalogs from creating it by scanning, so instances are built
 * explicitly.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using STLib = RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
	[PartNotDiscoverable]
	public class ElementaryTypeDescriptor : IElementaryTypeDescriptor, IIdentifiableTypeDescriptor
	{
		#region Constructors

		public ElementaryTypeDescriptor(ElementaryType type)
		{
			if (type == null)
			{
				throw new ArgumentNullException(nameof(type));
			}

			m_Type = type;
			m_Identifier = new IIdentifier[] { m_Type.FullNameIdentifier };
		}

		#endregion Constructors

		#region methods

		public ElementaryType.Kind GetKind()
		{
			return m_Type.Type;
		}

		public bool Match(STLib.Type type)
		{
			// A null type throws NullReferenceException here. The manager's TryGetDescriptor
			// returns early on null before calling Match.
			return type.FullNameIdentifier.Equals(m_Type.FullNameIdentifier);
		}

		#endregion methods

		#region fields

		IIdentifier[] m_Identifier;
		ElementaryType m_Type;

		#endregion fields

		#region properties

		IEnumerable<IIdentifier> IIdentifiableTypeDescriptor.StTypeIdentifiers => m_Identifier;

		#endregion properties
	}
}
