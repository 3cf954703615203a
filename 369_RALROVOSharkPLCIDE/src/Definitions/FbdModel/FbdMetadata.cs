/*
 * Registers property grid metadata for FbdNode and FbdNote, putting their properties under the
 * localized groups "Node Properties" and "Note Properties" and making them editable in the grid.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.FbdModel
{
	internal static class FbdMetadata
	{
		/// <summary>
		/// Both fields are private and are never read in this class; the Definition and
		/// ItemDefinition attributes are what expose them.
		/// </summary>
		[Definition(typeof(Type))]
		[ItemDefinition]
		private static readonly MetadataDefinition m_FbdNodePropertyMetadata =
			MetadataDefinition
				.Create(typeof (FbdNode),
				        MetadataProperties.PropertyGridGroupName, GT._("Node Properties"),
				        MetadataProperties.EditableInPropertyGrid, true
				);

		[Definition(typeof(Type))]
		[ItemDefinition]
		private static readonly MetadataDefinition m_FbdNotePropertyMetadata =
			MetadataDefinition
				.Create(typeof (FbdNote),
				        MetadataProperties.PropertyGridGroupName, GT._("Note Properties"),
				        MetadataProperties.EditableInPropertyGrid, true
				);
	}
}
