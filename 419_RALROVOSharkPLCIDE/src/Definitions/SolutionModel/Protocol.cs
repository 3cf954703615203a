/*
 * Defines the base for communication protocols; [InheritedExport] makes every subclass a
 * composition export. It declares two aggregable boolean options shared by all protocols and
 * compares protocols by Name and Kind through the == and != operators. Subclasses can supply
 * per-link parameter initializers, driver-specific attribute items and a data-type filter. The
 * default filter accepts elementary types except the kinds it lists.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler.STLib;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using System.Linq;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	/// <summary>
	/// Pairs a link protocol with the callback that initializes parameters for it.
	/// </summary>
	public class ProtocolParametersInitializer
	{
		public Protocol Protocol;
		public Action<object, PropertyDefinitionBase> Initializer;
	}
	[InheritedExport]
	public abstract class Protocol: Parameters
	{
		[ItemDefinition, Definition(typeof(Protocol))]
		public readonly static PropertyDefinitionBase<bool> SyncModeProperty =
			PropertyDefinitions.DefineAggregable<bool>("Protocol.SyncMode", false);

		[ItemDefinition, Definition(typeof(Protocol))]
		public readonly static PropertyDefinitionBase<bool> IntegrationDriverModeProperty =
			PropertyDefinitions.DefineAggregable<bool>("Protocol.IntegrationMode", false);

        public abstract string Kind { get; }
        public abstract IEnumerable<Protocol> SupportedCoProtocols { get; }

        public abstract string Name { get; }

		public virtual IEnumerable<PropertyDefinitionBase> AvailableAssignableProperties { get { return new PropertyDefinitionBase[0]; } }
		protected virtual IEnumerable<ProtocolParametersInitializer> ParametersInitializator { get { return null; } }

		/// <summary>
		/// Runs the first initializer whose Protocol equals linkProtocol under the Name and Kind
		/// comparison; it does nothing when the subclass supplies no list or no entry matches.
		/// </summary>
		public void InitializeParameters(Protocol linkProtocol, object parameters, PropertyDefinitionBase property)
		{
			if(ParametersInitializator != null)
			{
				var init = ParametersInitializator.Where(x => x.Protocol == linkProtocol).FirstOrDefault();
				if(init != null)
					init.Initializer(parameters, property);
			}
		}

        /// <summary>
        /// Returns false for non-elementary types and for the listed kinds. For example, String is
        /// rejected, while any elementary kind not listed is accepted.
        /// </summary>
        public virtual bool IsSupportedDataType(LibraryElement type)
		{
			if (type is ElementaryType)
			{
				var itype = (type as ElementaryType).Type;
				switch (itype)
				{
					case ElementaryType.Kind.String:
					case ElementaryType.Kind.Pbyte:
					case ElementaryType.Kind.Pword:
					case ElementaryType.Kind.Plong:
					case ElementaryType.Kind.Pptr:
					case ElementaryType.Kind.Pbool:
					case ElementaryType.Kind.Pstring:
					case ElementaryType.Kind.Ppstring:
						return false;
					default: 
						return true;
				}
			}
			return false;
		}
		/// <summary>
		/// By default a protocol adds no driver-specific attribute items.
		/// </summary>
		public virtual Item[] CreateDriverSpecificAttributes(Factory factory, Item parent, string namePrefix)
		{
			return new Item[0];
		}

		/// <summary>
		/// Two nulls are equal and one null is never equal; otherwise both Name and Kind must
		/// match.
		/// </summary>
		public static bool operator ==(Protocol first, Protocol other)
			=> ReferenceEquals(first, other) || 
			(!ReferenceEquals(first, null) && !ReferenceEquals(other, null) && 
				first.Name == other.Name && 
				first.Kind == other.Kind);

		public static bool operator !=(Protocol first, Protocol other)
			=> !(first == other);

		/// <summary>
		/// Equals and GetHashCode defer to the base type, so only the == and != operators compare
		/// by Name and Kind.
		/// </summary>
		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// An empty hook that subclasses may override to set up a channel item.
		/// </summary>
		public virtual void InitializeProtocol(Item channel)
		{

		}
	}
	public static class ProtocolMetadata
	{
		[ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
		private readonly static MetadataDefinition m_SyncModePropertyMetadata =
			MetadataDefinition.Create(Protocol.SyncModeProperty,
				MetadataProperties.DisplayName, GT._("Sync mode"));

		[ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
		private readonly static MetadataDefinition m_IntegrationModePropertyMetadata =
			MetadataDefinition.Create(Protocol.IntegrationDriverModeProperty,
				MetadataProperties.DisplayName, GT._("Integration mode"),
				MetadataProperties.Hint, GT._("If unchecked, communication runs in \"read all data then write all data\" sequence,\r\n if checked, the reads are interleaved with writes triggered by event change"));
	}
}
