/*
 * Creates schema links, either of a default kind or of a requested link type.
 */
using System;
using RALROVO.AlvoTix.IDE.GadgetVisualDescriptors;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	public interface IPLCObjectFactory
	{
		IPLCVisualLinkBase CreateLink();
		IPLCVisualLinkBase CreateLink(Type linktype);
	}
}
