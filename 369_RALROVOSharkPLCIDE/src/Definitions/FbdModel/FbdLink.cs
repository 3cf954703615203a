/*
 * Models a connection between two FbdPort endpoints of an FBD graph, with undo, serialization and
 * cloning support. Assigning either endpoint raises a property change, calls LinkAdded on the new
 * port, and increments the owning graph's version once Graph is set. Serialization handles the two
 * ports first and the remaining properties after, in the same order for reading and writing.
 * Cloning copies state deeply and assigns the clone's endpoints through callbacks registered with
 * the cloning context. The untyped interface members forward to the typed From and To.
 */
using System;
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;
using RALROVO.Diagrams.Graphs;
using ICloneable = System.ICloneable;

namespace RALROVO.SharkPLC.IDE.Definitions.FbdModel
{
	[Undo]
	[SerializationGuid("DA195D3C-061F-4989-8832-DE694D73080F")]
	public class FbdLink : PropertyChangedNotifierBase,
		IRalrovoSerializable,
		ICloneable,
		ILogicalLinkModel<FbdPort>,
		ILogicalLinkModel
	{
		/// <summary>
		/// Clone creates its copy through this parameterless constructor before filling it in.
		/// </summary>
		public FbdLink()
		{
		}

		#region ILogicalLinkModel<FbdPort> Implmentation

		private FbdPort m_From;

		/// <summary>
		/// Setting the same port again still calls LinkAdded and increments the graph version,
		/// because neither step depends on whether the value changed.
		/// </summary>
		[Undo]
		public FbdPort From
		{
			get { return this.m_From; }
			set
			{
				DoPropertyChange(ref this.m_From, "From", value);
				// A null endpoint detaches the link on this side, and no port is notified.
				if (value != null)
				{
					value.LinkAdded(this);
				}

				// Graph stays null until internal code assigns it, so endpoints set before that,
				// for example during ReadFrom, do not touch any graph version.
				if (Graph != null)
					((FbdGraph) Graph).IncrementVersion();
			}
		}

		private FbdPort m_To;

		[Undo]
		public FbdPort To
		{
			get { return this.m_To; }
			set
			{
				DoPropertyChange(ref this.m_To, "To", value);
				if (value != null)
				{
					value.LinkAdded(this);
				}

				if (Graph != null)
					((FbdGraph) Graph).IncrementVersion();
			}
		}

		/// <summary>
		/// The setter is internal, so only code in this assembly can attach the link to a graph.
		/// </summary>
		public FbdGraph Graph { get; internal set; }

		#endregion

		#region IRalrovoSerializable implementation

		string IRalrovoSerializable.DefaultName
		{
			get { return "link"; }
		}

		void IRalrovoSerializable.ReadFrom(IReader reader)
		{
			// The ports must be read in the same order that WriteTo writes them, fromPort then
			// toPort, before the generic properties.
			this.From = reader.ReadObject<FbdPort>("http://dev.vendor.example/shark-ide-2", "fromPort");
			this.To = reader.ReadObject<FbdPort>("http://dev.vendor.example/shark-ide-2", "toPort");
			PropertySerializer.ReadProperties(reader, this);
		}

		/// <summary>
		/// The GUID comes from the runtime type's SerializationGuid attribute, so a derived type
		/// reports its own attribute's value.
		/// </summary>
		Guid IRalrovoSerializable.TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		void IRalrovoSerializable.WriteTo(IWriter writer)
		{
			writer.WriteObject("http://dev.vendor.example/shark-ide-2", "fromPort", From);
			writer.WriteObject("http://dev.vendor.example/shark-ide-2", "toPort", To);
			PropertySerializer.WriteProperties(writer, this);
		}
		#endregion

		#region ICloneable Implementation

		public object Clone()
		{
			var clone = new FbdLink();
			// The original-to-copy mapping is registered right after the deep copy, so other
			// objects cloned in the same context can find this link's copy.
			Factory.Current.DeepInto(this, clone);
			CloningContext.Current.AddOriginal2CopyMapping(this, clone);
			
			// The clone's ports are not copied here; each callback casts whatever the context
			// supplies for the original port to FbdPort and assigns it through the setter.
			CloningContext.Current.FillInLazily(From, x => clone.From = (FbdPort) x);
			CloningContext.Current.FillInLazily(To, x => clone.To = (FbdPort) x);
			return clone;
		}

		#endregion

		#region Implementation of ILogicalLinkModel<ILogicalPortModel>

		/// <summary>
		/// The casts throw InvalidCastException when a non-null port of another type is assigned;
		/// null passes through.
		/// </summary>
		ILogicalPortModel ILogicalLinkModel<ILogicalPortModel>.From
		{
			get { return this.From; }
			set { this.From = (FbdPort) value; }
		}

		ILogicalPortModel ILogicalLinkModel<ILogicalPortModel>.To
		{
			get { return this.To; }
			set { this.To = (FbdPort) value; }
		}
		#endregion
	}
}
