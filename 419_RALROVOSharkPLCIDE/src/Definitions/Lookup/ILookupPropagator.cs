/*
 * Something that can be attached to and detached from a LookupBase.
 */
using System.Linq;
using RALROVO.ApplicationModel.Lookup;

namespace RALROVO.SharkPLC.IDE.Definitions.Lookup
{
	public interface ILookupPropagator
	{
		void Attach(LookupBase lookup);
		void Detach(LookupBase lookup);
	}
}
