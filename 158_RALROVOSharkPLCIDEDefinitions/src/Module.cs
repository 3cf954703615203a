/*
 * Module start-up: Initialize fills the XML serializer's abstract-object identification table when
 * the module is initialized.
 */
#pragma warning disable 1591

using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence.Xml;


namespace RALROVO.SharkPLC.IDE.Definitions
{
	internal class Module : IModule
	{
        [MethodImpl( MethodImplOptions.NoInlining )]
		public void Initialize()
		{			
			RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();			
		}		
	}
}
