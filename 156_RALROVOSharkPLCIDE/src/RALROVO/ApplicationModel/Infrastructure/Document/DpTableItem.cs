/*
 * Represents one node in a data-point table tree that persists itself through the IReader/IWriter
 * serializer and can be deep-cloned. Reading sets TypeId first. Initialize then resolves the
 * Definition and builds per-instance metadata, after which properties and child items are read and
 * the children get fresh order indices. Writing emits children sorted by those indices. On the
 * next read, stable reindexing keeps that order within the data-point group and within the
 * remaining items.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using RALROVO.ApplicationModel.Collections.Specialized;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Persistence.Serialization;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using DpTableTemplateModel = RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
	[SerializationGuid("{F169C438-D03D-48D6-B5D4-87BFBF77FB94}")]
	public class DpTableItem : TreeModelGeneric<DpTableItem>, IRalrovoSerializable, ITypedById, ICloneable, IExposedChangedNotificationMethod
	{
		private IDictionary<string, object[]> m_DefinitionMetadata = null;

		public string DefaultName
		{
			get { return TypeId; }
		}

		Guid IRalrovoSerializable.TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(typeof (DpTableItem)); }
		}

		/// <summary>
		/// Assigns OrderIndex values 0, 1, 2, … with items that IsItem matches to "dpt_data_point"
		/// first and the rest after them. OrderBy is stable, so each group keeps its incoming
		/// order. Example: [group, pointA, pointB] gives pointA 0, pointB 1 and group 2. Entries
		/// that are not DpTableItem are skipped and get no index.
		/// </summary>
		internal static void IndexItems(IEnumerable items)
		{
			var itemsSorted = items
				.OfType<DpTableItem>()
				.OrderBy(item => item.IsItem("dpt_data_point") ? 0 : 1)
				.ToArray();

			var indexCounter = 0;

			foreach (var item in itemsSorted)
			{
				DpTableTemplateModel.DpTableItemProperties.OrderIndex.Set(item, indexCounter++);
			}
		}

		public virtual void ReadFrom(IReader reader)
		{
			IsDeserializing = true;

			// A DeserializationContext is created only when none is current, so a read that starts
			// inside an existing context reuses it, and only the call that created a context
			// disposes it.
			var ownDeserializationContextExists = DeserializationContext.Current == null;

			var deserializationContext = ownDeserializationContextExists ? new DeserializationContext() : null;

			// TypeId must be set before Initialize, which looks up the Definition for this item.
			TypeId = StringHelper.InternSafe(reader.ReadValueAsAttribute("http://vendor.example/shark-ide-2", "type", string.Empty));

			Initialize();

			PropertySerializer.Initialize(() => { });

			PropertySerializer.ReadProperties(reader, this);

			var itemsCollection = reader.ReadListOfObjects<DpTableItem>("http://vendor.example/shark-ide-2", "items");

			// Children are indexed before they join the tree, so they arrive with OrderIndex
			// already set.
			IndexItems(itemsCollection);

			Children.AddRange(itemsCollection);

			PropertySerializer.Finish(() =>
			{
				PropertySerializer.Cleanup();
			});

			if (ownDeserializationContextExists)
				deserializationContext.Dispose();

			IsDeserializing = false;
      }

		public virtual void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute("http://vendor.example/shark-ide-2", "type", TypeId);
			PropertySerializer.Initialize(() => { });

			PropertySerializer.WriteProperties(writer, this);

			// Children are written in OrderIndex order, regardless of their position in Children.
			var itemsOrdered = Children.OfType<DpTableItem>().OrderBy(item => DpTableTemplateModel.DpTableItemProperties.OrderIndex.Get(item)).ToArray();

			writer.WriteListOfObjects("http://vendor.example/shark-ide-2", "items", itemsOrdered);

			PropertySerializer.Finish(() =>
			{
				PropertySerializer.Cleanup();
			});
      }

		public Definition Definition { get; private set; }

		public IDictionary<string, object[]> Metadata
		{
			get { return m_DefinitionMetadata; }
		}

		public bool IsInitialized { get; private set; }

		public bool IsDeserializing { get; private set; }

		/// <summary>
		/// Leaves the item uninitialized with no TypeId; ReadFrom fills in both.
		/// </summary>
		public DpTableItem()
		{
		}

		public DpTableItem(string typeId)
		{
			TypeId = typeId;

			Initialize();
		}

		protected virtual void Initialize()
		{
			if (IsInitialized)
				return;

			Definition = DefinitionManager.Current.GetDefinition(this);

			IDictionary<string, object[]> foundationMetadata = null;

			// Metadata is a read-only wrapper over a stacked layer that sits on
			// Definition.Metadata; the command entry below is written through the stacked layer,
			// not through the wrapper callers see.
			m_DefinitionMetadata = new ReadOnlyDictionary<string, object[]>()
			{
				Wrapped = foundationMetadata = new StackedDictionary<string, object[]>()
				{
					Wrapped = Definition.Metadata,
				}
			};

			// Each item gets its own command instances, created from the definition's assigned
			// commands with this item passed in.
			foundationMetadata["ICommandable"] = Definition.AssignedCommands.Select(x => x.GetCommandInstance(this)).ToArray();
         
			IsInitialized = true;
      }

		public override string ToString()
		{
			return base.ToString() + "[" + TypeId + "]" + this.GetName();
		}
		
		public string TypeId { get; private set; }

		/// <summary>
		/// Copies source into a new T via Factory.Current.DeepInto, then recurses into children of
		/// type T; children of other types are added as the same instances. With checkSupportsCopy,
		/// children whose SupportsCopyProperty is false are left out. The copied children are
		/// reindexed, so data points come first in the copy.
		/// </summary>
		private T DeepCopy<T>(T source, Func<T, T> constructor = null, bool checkSupportsCopy = false) where T : DpTableItem
		{
			var target = constructor != null ? constructor(source) : Activator.CreateInstance<T>();

			RALROVO.ApplicationModel.Infrastructure.Document.Factory.Current.DeepInto(source, target);

			foreach (DpTableItem child in source.Children)
			{
				if (!checkSupportsCopy || BaseProperties.SupportsCopyProperty.Get(child))
				{
					if (child is T)
						target.Children.Add((DpTableItem)DeepCopy((T)child, constructor, checkSupportsCopy));
					else
						target.Children.Add(child);
				}
			}

			IndexItems(target.Children);

			return target;
		}

		public object Clone()
		{
			// Each copy is built with the typed constructor, so it is initialized with the same
			// TypeId; all children are kept because checkSupportsCopy stays false.
			return DeepCopy(this, itemDpTableItem => new DpTableItem(itemDpTableItem.TypeId));
		}

		void IExposedChangedNotificationMethod.RaisePropertyChanged(string propertyName)
		{
			RaisePropertyChanged(propertyName);
		}
	}
}
