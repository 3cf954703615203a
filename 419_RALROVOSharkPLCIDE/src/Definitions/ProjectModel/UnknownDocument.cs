/*
 * Code unit document whose content is ignored: loading and storing do nothing, and both the saved
 * and current version are always zero. It keeps only an ItemReference to its parent, which is
 * resolved again on each Parent read.
 */
using System.IO;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.ProjectModel
{
	public class UnknownDocument : ICodeUnitDocument
	{
		private ItemReference m_ParentRef;

		public UnknownDocument(Item parent)
		{
			this.m_ParentRef = parent.GetRef();
		}

		void IPersistentDocument.LoadFrom(Stream documentData)
		{ 
		}

		void IPersistentDocument.StoreTo(Stream documentData)
		{ 
		}

		public Item Parent
		{
			get { return this.m_ParentRef.Element; }
		}

		public long SavedVersion
		{
			get { return 0; }
		}

		public long Version
		{
			get { return 0; }
		}
	}
}
