/*
 * Graph visual properties that carry a list of text-to-order mappings, each persisted as a small
 * text/order pair. GraphProperties builds the list lazily through AddOrderMapping and writes it as
 * one "ordMap" list that ReadFrom reads back; the property type it reports marks it as the graph
 * kind of standard visual property.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using RALROVO.Core;
using RALROVO.Core.Utility;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	/// <summary>
	/// Order mapping for graphs.
	/// </summary>
	[SerializationGuid("CA6860C0-0CE7-4012-B471-B9B6837DE991")]
	public struct GraphOrderMapping
		: IRalrovoSerializable
	{
		/// <summary>
		/// Text to map.
		/// </summary>
		public string Text;

		/// <summary>
		/// Order to map to.
		/// </summary>
		public int Order;

		#region IRalrovoSerializable Members

		public string DefaultName { get { return "grOrd"; } }
		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
		{
			// A missing "t" element reads as an empty string, which is then interned.
			this.Text = reader.ReadValueAsElement<string>("http://dev.example/scada/basic-props", "t", "").InternSafe();
			// A missing "o" element reads as order 0.
			this.Order = reader.ReadValueAsElement<int>("http://dev.example/scada/basic-props", "o", 0);
		}

		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
		{
			writer.WriteValueAsElement<string>("http://dev.example/scada/basic-props", "t", this.Text);
			writer.WriteValueAsElement<int>("http://dev.example/scada/basic-props", "o", this.Order);
		}

		#endregion
	}

	/// <summary>
	/// Standard graph visual properties.
	/// </summary>
	[SerializationGuid("256A44F6-32E4-4A75-B7C2-08EED38F151D")]
	public struct GraphProperties
		: IRalrovoSerializable, IStandardVisualProperties
	{
		/// <summary>
		/// Adds an order Mapping.
		/// </summary>
		/// <param name="text">Text.</param>
		/// <param name="order">Order.</param>
		public void AddOrderMapping(string text, int order)
		{
			// The list is created on first add; since this is a struct, a call on a copy whose
			// list is still null gives only that copy the new list, while copies made after
			// creation share one list.
			if (this.OrderMapping == null)
				this.OrderMapping = new List<GraphOrderMapping>();
			this.OrderMapping.Add(new GraphOrderMapping() { Text = text, Order = order });
		}

		#region IStandardVisualProperties Members

		StandardVisualPropertyType IStandardVisualProperties.PropertyType
		{ get { return StandardVisualPropertyType.Graph; } }

		#endregion

		#region IRalrovoSerializable Members

		public string DefaultName { get { return "graphProps"; } }
		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

		#endregion

		#region    property

		/// <summary>
		/// Gets/sets the order mapping.
		/// </summary>
		public List<GraphOrderMapping> OrderMapping;

		#endregion

		#region IRalrovoSerializable Members

		public void ReadFrom(IReader reader)
		{
			try
			{
				// Any failure while reading is swallowed, leaving OrderMapping as it was before
				// the call.
				this.OrderMapping = (List<GraphOrderMapping>)reader.ReadListOfObjects<GraphOrderMapping>("http://dev.example/scada/basic-props", "ordMap");
			}
#pragma warning disable 1058
			catch { }
#pragma warning restore 1058
		}

		public void WriteTo(IWriter writer)
		{
			// A null or empty list writes nothing, so an empty list read back comes out as
			// whatever OrderMapping held before ReadFrom, null on a fresh struct.
			if (this.OrderMapping != null && this.OrderMapping.Count > 0)
				writer.WriteListOfObjects<GraphOrderMapping>("http://dev.example/scada/basic-props", "ordMap", this.OrderMapping);
		}

		#endregion
	}
}
