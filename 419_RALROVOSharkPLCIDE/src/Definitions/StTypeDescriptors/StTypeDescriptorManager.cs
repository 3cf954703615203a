/*
 * Lazily creates one shared manager that pulls every exported IStTypeDescriptor and
 * IIdentifiableTypeDescriptor from the global MEF container and answers descriptor lookups. The
 * constructor composes the imports before calling Initialize, which reads the imported arrays to
 * build an identifier-to-descriptors map. Lookup by ST type scans m_Descriptors in array order and
 * takes the first descriptor of the requested type whose Match succeeds. Lookup by identifier uses
 * the map instead. GetDescriptor falls back to an imported DefaultStTypeDescriptor.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using STLib = RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
	public class StTypeDescriptorManager
	{
		#region fields

		/// <summary>
		/// Lazy's default thread-safety mode runs the constructor once, even when Current is first
		/// read from several threads.
		/// </summary>
		static readonly Lazy<StTypeDescriptorManager> m_Current = new Lazy<StTypeDescriptorManager>(() => new StTypeDescriptorManager());

		[ImportMany]
		IStTypeDescriptor[] m_Descriptors;
		[ImportMany]
		IIdentifiableTypeDescriptor[] m_IdentifiableDescriptors;
		IStTypeDescriptor m_DefaultDescriptor;
		Dictionary<IIdentifier, IIdentifiableTypeDescriptor[]> m_IdentifierToDescriptors;

		#endregion fields

		#region Constructors

		private StTypeDescriptorManager()
		{
			GlobalContext.Container.ComposeParts(this);
			Initialize();
		}

		#endregion Constructors

		#region methods

		private void Initialize()
		{
			// Null when no DefaultStTypeDescriptor was exported, in which case GetDescriptor
			// returns null on a miss.
			m_DefaultDescriptor = m_Descriptors.OfType<DefaultStTypeDescriptor>().FirstOrDefault();

			var identifierToDescriptors = new Dictionary<IIdentifier, List<IIdentifiableTypeDescriptor>>();
			foreach (var desc in m_IdentifiableDescriptors)
			{
				foreach (var identifier in desc.StTypeIdentifiers)
				{
					identifierToDescriptors.GetCreate(identifier, () => new List<IIdentifiableTypeDescriptor>()).Add(desc);
				}
			}

			// The lists become arrays once. Key matching relies on IIdentifier's Equals and
			// GetHashCode.
			m_IdentifierToDescriptors = identifierToDescriptors.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToArray());
		}

		public TDescriptor GetDescriptor<TDescriptor>(STLib.Type stType) where TDescriptor : class
		{
			TDescriptor retVal;
			TryGetDescriptor(stType, out retVal);
			// Because as binds tighter than ??, this reads retVal ?? (m_DefaultDescriptor as
			// TDescriptor). A request for INumericTypeDescriptor therefore falls back to null
			// unless the default descriptor implements that interface.
			return retVal ?? m_DefaultDescriptor as TDescriptor;
		}

		public bool TryGetDescriptor<TDescriptor>(STLib.Type stType, out TDescriptor descriptor) where TDescriptor : class
		{
			descriptor = default;

			if (stType == null)
			{
				return false;
			}

			// Stops at the first descriptor that is a TDescriptor and matches, so array order
			// decides between several candidates.
			for (int i = 0; i < m_Descriptors.Length; i++)
			{
				if (m_Descriptors[i] is TDescriptor && m_Descriptors[i].Match(stType))
				{
					descriptor = (TDescriptor)m_Descriptors[i];
					break;
				}
			}

			return descriptor != null;
		}

		public bool TryGetDescriptor<TDescriptor>(IIdentifier typeIdentifier, out TDescriptor descriptor) where TDescriptor : class
		{
			descriptor = default;

			if (typeIdentifier == null)
			{
				return false;
			}

			if (m_IdentifierToDescriptors.TryGetValue(typeIdentifier, out var found))
			{
				for (int i = 0; i < found.Length; i++)
				{
					// The first entry castable to TDescriptor wins, so the identifier's array
					// order decides between several descriptors of the same interface.
					TDescriptor typedMatch = found[i] as TDescriptor;
					if (typedMatch != null)
					{
						descriptor = typedMatch;
						break;
					}
				}
			}

			return descriptor != null;
		}

		#endregion methods

		#region properties

		/// <summary>
		/// Reading Current is what triggers composition and Initialize on first use.
		/// </summary>
		public static StTypeDescriptorManager Current => m_Current.Value;

		#endregion properties
	}
}
