/*
 * Answers common service locator requests from a MEF container's exports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using System.ComponentModel.Composition.Hosting;

namespace RALROVO.ApplicationModel.Infrastructure
{
	/// <summary>
	/// Simple composition service based on MEF catalog.
	/// </summary>
	[Export(typeof(IServiceLocator))]
	public class ServiceLocatorAdapter : ServiceLocatorImplBase
	{
		private readonly CompositionContainer m_locator;

		public ServiceLocatorAdapter(CompositionContainer container)
		{
			this.m_locator = container;
		}

		protected override IEnumerable<Object> DoGetAllInstances(Type serviceType)
		{
			// Select is deferred, so export values are only pulled as the caller enumerates.
			var exports = this.m_locator.GetExports(serviceType, typeof(IDictionary<String, Object>), AttributedModelServices.GetContractName(serviceType));
			return exports.Select(export => export.Value);
		}

		protected override Object DoGetInstance(Type serviceType, String key)
		{
			// The key is ignored; ZeroOrMore cardinality lets no match yield null instead of
			// throwing, and the first match wins.
			var definition = new ContractBasedImportDefinition(AttributedModelServices.GetContractName(serviceType), AttributedModelServices.GetTypeIdentity(serviceType), null, ImportCardinality.ZeroOrMore, false, true, CreationPolicy.Any);
			Object service = this.m_locator.GetExports(definition).Select(export => export.Value).FirstOrDefault();
			// Unexported types are created through their parameterless constructor, then get their
			// imports satisfied from the container.
			if (service == null)
			{
				service = Activator.CreateInstance(serviceType);
				AttributedModelServices.ComposeParts(this.m_locator, service);
			}
			return service;
		}
	}
}
