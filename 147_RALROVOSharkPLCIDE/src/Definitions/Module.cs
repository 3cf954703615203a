/*
 * Module start-up whose only step populates the XML serializer's abstract-object identification
 * table, through a method kept from inlining.
 */
using System.Runtime.CompilerServices;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence.Xml;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	internal class Module : IModule
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Initialize()
		{
			RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
		}
	}
}
