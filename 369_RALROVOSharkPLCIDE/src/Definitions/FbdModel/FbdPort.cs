using System.Windows;
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.Core.Nt;
using RALROVO.Core.Persistence;
using RALROVO.Core.Extensions;
using System;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;
using RALROVO.Diagrams.Graphs.Wpf.NodesBase;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using ICloneable = System.ICloneable;

namespace RALROVO.SharkPLC.IDE.Definitions.FbdModel
{
	/// <summary>
	/// A port of an FBD node (this file came as an empty namespace; written from its
	/// callers in 369, 312, 262 and 340): the argument it stands for (Variable: a parameter of the
	/// called block, the node's own field, an expression such as the return value), its side
	/// (Orientation), its position among the node's ports (LayoutOrder) and its settings. Saved inside
	/// its node; the links of the graph refer to it.
	/// </summary>
	[Undo]
	[SerializationGuid("cf83d7cb-57b4-4053-9c31-54346b71edd3")]
	public partial class FbdPort : PropertyChangedNotifierBase,
		IRalrovoSerializable,
		ICloneable,
		ILogicalPortModel<FbdNode>,
		ILogicalPortModel,
		IExposedChangedNotificationMethod
	{
		private const string Ns = FbdGraph.Namespace;

		private FbdNode m_Node;
		private DeferredReference m_Variable;
		private PortOrientation m_Orientation;
		private int m_LayoutOrder;
		private ParameterSetting m_Setting;

		public FbdPort()
		{
		}

		/// <summary>A port of the node for the argument, on the given side, at the given position.</summary>
		public static FbdPort Create(FbdNode node, DeferredReference variable, PortOrientation orientation, int index)
		{
			return new FbdPort { m_Node = node, m_Variable = variable, m_Orientation = orientation, m_LayoutOrder = index };
		}

		public FbdNode Node
		{
			get { return m_Node; }
			internal set { DoPropertyChange(ref m_Node, "Node", value); }
		}

		ILogicalNodeModel ILogicalPortModel<ILogicalNodeModel>.Node
		{
			get { return Node; }
		}

		/// <summary>The argument the port stands for.</summary>
		[Undo]
		public DeferredReference Variable
		{
			get { return m_Variable; }
			set { DoPropertyChange(ref m_Variable, "Variable", value); }
		}

		[Undo]
		public PortOrientation Orientation
		{
			get { return m_Orientation; }
			set { DoPropertyChange(ref m_Orientation, "Orientation", value); }
		}

		public bool IsInputPort
		{
			get { return Orientation == PortOrientation.Input; }
		}

		public bool IsOutputPort
		{
			get { return Orientation == PortOrientation.Output; }
		}

		/// <summary>The port's position among its node's ports on its side.</summary>
		[Undo]
		public int LayoutOrder
		{
			get { return m_LayoutOrder; }
			set { DoPropertyChange(ref m_LayoutOrder, "LayoutOrder", value); }
		}

		/// <summary>Its settings (visible, negated, default value...); null when it has none.</summary>
		[Undo]
		public ParameterSetting Setting
		{
			get { return m_Setting; }
			set
			{
				DoPropertyChange(ref m_Setting, "Setting", value);
				if (m_Setting != null)
					m_Setting.Port = this;
			}
		}

		/// <summary>
		/// Told by a link that it now ends at this port (FbdLink.From/To). The links are kept by
		/// the graph; the port only tells its watchers that its connections changed.
		/// </summary>
		internal void LinkAdded(FbdLink link)
		{
			RaisePropertyChanged("Links");
		}

		#region IRalrovoSerializable

		string IRalrovoSerializable.DefaultName
		{
			get { return "port"; }
		}

		Guid IRalrovoSerializable.TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		void IRalrovoSerializable.WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(Ns, "orientation", Orientation);
			writer.WriteValueAsAttribute(Ns, "layoutOrder", LayoutOrder);
			writer.WriteAbstractObject(Ns, "variable", Variable);
			writer.WriteObject(Ns, "setting", Setting);
			PropertySerializer.WriteProperties(writer, this);
		}

		void IRalrovoSerializable.ReadFrom(IReader reader)
		{
			Orientation = reader.ReadValueAsAttribute(Ns, "orientation", PortOrientation.Input);
			LayoutOrder = reader.ReadValueAsAttribute(Ns, "layoutOrder", 0);
			Variable = (DeferredReference)reader.ReadAbstractObject(Ns, "variable");
			Setting = reader.ReadObject<ParameterSetting>(Ns, "setting");
			PropertySerializer.ReadProperties(reader, this);
		}

		#endregion

		/// <summary>
		/// A copy on no node (the node's copy takes it); registered in the cloning context so the
		/// links cloned with it join the copy.
		/// </summary>
		public object Clone()
		{
			var clone = new FbdPort();
			Factory.Current.DeepInto(this, clone);
			CloningContext.Current.AddOriginal2CopyMapping(this, clone);
			clone.m_Variable = m_Variable;
			clone.m_Orientation = m_Orientation;
			clone.m_LayoutOrder = m_LayoutOrder;
			clone.Setting = m_Setting != null ? (ParameterSetting)m_Setting.Clone() : null;
			return clone;
		}

		void IExposedChangedNotificationMethod.RaisePropertyChanged(string propertyName)
		{
			RaisePropertyChanged(propertyName);
		}
	}
}
