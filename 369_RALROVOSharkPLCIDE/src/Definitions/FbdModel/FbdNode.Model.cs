using System;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf.NodesBase;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using ICloneable = System.ICloneable;

namespace RALROVO.SharkPLC.IDE.Definitions.FbdModel
{
	/// <summary>
	/// A block of an FBD graph (never came; written from its callers in 369, 312, 262
	/// and 340): a call (Call), a global variable (VariableRef), a field declared on the diagram
	/// (FieldDef), or a function block instance (FieldDef and Call), with its ports. Saved with
	/// its graph: its name, what it refers to, its ports and its properties (position...).
	/// </summary>
	[Undo]
	[SerializationGuid("fea945f8-5596-4a97-a853-4b9bb24ae1da")]
	public partial class FbdNode : PropertyChangedNotifierBase,
		IRalrovoSerializable,
		ICloneable,
		ILogicalNodeModel<FbdPort>,
		ILogicalNodeModel,
		IExposedChangedNotificationMethod
	{
		private const string Ns = FbdGraph.Namespace;

		private FieldDefinition m_FieldDef;
		private DeferredReference m_VariableRef;
		private DeferredReference m_Call;
		private GetSetMode m_GetSet;
		private IIdentifier m_NameIdentifier;

		public FbdNode()
		{
			Ports = new ObservableCollectionImpl<FbdPort>();
		}

		#region what the node is

		/// <summary>The field of the diagram the node declares (a local, an input or an output).</summary>
		[Undo]
		public FieldDefinition FieldDef
		{
			get { return m_FieldDef; }
			set { DoPropertyChange(ref m_FieldDef, "FieldDef", value); }
		}

		/// <summary>The global variable the node reads or writes.</summary>
		[Undo]
		public DeferredReference VariableRef
		{
			get { return m_VariableRef; }
			set { DoPropertyChange(ref m_VariableRef, "VariableRef", value); }
		}

		/// <summary>The function or function block the node calls.</summary>
		[Undo]
		public DeferredReference Call
		{
			get { return m_Call; }
			set { DoPropertyChange(ref m_Call, "Call", value); }
		}

		/// <summary>Whether a variable node reads (get) and/or writes (set) it; null for other nodes.</summary>
		[Undo]
		public GetSetMode GetSet
		{
			get { return m_GetSet; }
			set { DoPropertyChange(ref m_GetSet, "GetSet", value); }
		}

		/// <summary>The node's name (a field's name, or the name given to a call box).</summary>
		[Undo]
		public IIdentifier NameIdentifier
		{
			get { return m_NameIdentifier ?? (m_FieldDef != null ? m_FieldDef.NameIdentifier : null); }
			set { DoPropertyChange(ref m_NameIdentifier, "NameIdentifier", value); }
		}

		public bool IsCall
		{
			get { return Call != null; }
		}

		public bool IsFunction
		{
			get { return Call != null && Call.Element is Function; }
		}

		public bool IsFunctionBlock
		{
			get { return Call != null && FieldDef != null; }
		}

		public bool IsMethod
		{
			get { return Call != null && Call.Element is Method; }
		}

		public bool IsProgram
		{
			get { return Call != null && Call.Element is Program; }
		}

		#endregion

		#region graph

		public IObservableList<FbdPort> Ports { get; private set; }

		IObservableList<ILogicalPortModel> ILogicalNodeModel<ILogicalPortModel>.Ports
		{
			get { return new ObservableCollectionWrapper<ILogicalPortModel> { Wrapped = Ports }; }
		}

		/// <summary>The graph holding the node (set when the graph takes it).</summary>
		public FbdGraph Graph { get; internal set; }

		/// <summary>The code unit the node's graph belongs to.</summary>
		public Item CodeUnit
		{
			get { return Graph != null ? Graph.Parent : null; }
		}

		/// <summary>The project the node's graph belongs to.</summary>
		public Item Project
		{
			get { return Graph != null ? Graph.ParentProject : null; }
		}

		public string AutomationDescription
		{
			get { return NameIdentifier != null ? NameIdentifier.Value : string.Empty; }
		}

		/// <summary>Takes the ports off the node (the graph drops them with it).</summary>
		public void RemovePorts(FbdPort[] ports)
		{
			foreach (var port in ports)
				Ports.Remove(port);
		}

		#endregion

		#region creation

		/// <summary>
		/// A node declaring the field: an input of the unit is read (get: its value on an output port), an
		/// output is written (set: the value it takes on an input port), a local both (the ladder side it
		/// sits on telling which it is, as the node view reads it).
		/// </summary>
		public static FbdNode CreateFrom(FieldDefinition fieldDef)
		{
			var get = fieldDef.Kind != LocalDefinitionKind.Output;
			var set = fieldDef.Kind != LocalDefinitionKind.Input;
			var node = new FbdNode { FieldDef = fieldDef, GetSet = new GetSetMode(get, set) };
			if (set)
				node.Ports.Add(FbdPort.Create(node, ScopedVariableReference.Create(fieldDef.NameIdentifier), PortOrientation.Input, 0));
			if (get)
				node.Ports.Add(FbdPort.Create(node, ScopedVariableReference.Create(fieldDef.NameIdentifier), PortOrientation.Output, 0));
			return node;
		}

		/// <summary>A function block instance: the field holding the instance, calling the block.</summary>
		public static FbdNode CreateFrom(FieldDefinition fieldDef, ICallable callable)
		{
			var node = new FbdNode { FieldDef = fieldDef, Call = ((LibraryElement)callable).GetRef() };
			node.AddParameterPorts(callable);
			return node;
		}

		/// <summary>A call of the function (or function block).</summary>
		public static FbdNode CreateFrom(ICallable callable)
		{
			var node = new FbdNode { Call = ((LibraryElement)callable).GetRef() };
			node.AddParameterPorts(callable);
			return node;
		}

		/// <summary>A node reading the global variable.</summary>
		public static FbdNode CreateFrom(Variable variable)
		{
			var node = new FbdNode { VariableRef = variable.GetRef(), GetSet = new GetSetMode(true, false) };
			node.Ports.Add(FbdPort.Create(node, node.VariableRef, PortOrientation.Output, 0));
			return node;
		}

		/// <summary>A node for the referenced element: a call of a callable, else a variable node.</summary>
		public static FbdNode CreateFrom(DeferredReference reference)
		{
			if (reference.Element is ICallable)
				return CreateFrom((ICallable)reference.Element);
			return CreateFrom((Variable)reference.Element);
		}

		/// <summary>
		/// One port a parameter of the callable: its inputs on the left, its outputs on the right,
		/// each with its settings (shown, not negated, no default value).
		/// </summary>
		private void AddParameterPorts(ICallable callable)
		{
			var prototype = callable.Prototype;
			var index = 0;
			foreach (var i in prototype.Inputs)
				Ports.Add(FbdPort.Create(this, prototype.Variables[i].GetRef(), PortOrientation.Input, index++));
			foreach (var i in prototype.Outputs)
				Ports.Add(FbdPort.Create(this, prototype.Variables[i].GetRef(), PortOrientation.Output, index++));
			foreach (var port in Ports)
				port.Setting = new ParameterSetting();
		}

		#endregion

		#region IRalrovoSerializable

		string IRalrovoSerializable.DefaultName
		{
			get { return "node"; }
		}

		Guid IRalrovoSerializable.TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		void IRalrovoSerializable.WriteTo(IWriter writer)
		{
			if (m_NameIdentifier != null)
				writer.WriteValueAsAttribute(Ns, "name", m_NameIdentifier.Value);
			if (GetSet != null)
			{
				writer.WriteValueAsAttribute(Ns, "get", GetSet.IsGet);
				writer.WriteValueAsAttribute(Ns, "set", GetSet.IsSet);
			}
			writer.WriteObject(Ns, "fieldDef", FieldDef);
			writer.WriteAbstractObject(Ns, "variableRef", VariableRef);
			writer.WriteAbstractObject(Ns, "call", Call);
			writer.WriteListOfObjects(Ns, "ports", Ports);
			PropertySerializer.WriteProperties(writer, this);
		}

		void IRalrovoSerializable.ReadFrom(IReader reader)
		{
			var name = reader.ReadValueAsAttribute<string>(Ns, "name", null);
			if (name != null)
				NameIdentifier = name.AsIdentifier(true);
			var isGet = reader.ReadValueAsAttribute<bool?>(Ns, "get", null);
			var isSet = reader.ReadValueAsAttribute<bool?>(Ns, "set", null);
			if (isGet.HasValue || isSet.HasValue)
				GetSet = new GetSetMode(isGet ?? false, isSet ?? false);
			FieldDef = reader.ReadObject<FieldDefinition>(Ns, "fieldDef");
			VariableRef = (DeferredReference)reader.ReadAbstractObject(Ns, "variableRef");
			Call = (DeferredReference)reader.ReadAbstractObject(Ns, "call");
			foreach (var port in reader.ReadListOfObjects<FbdPort>(Ns, "ports"))
			{
				port.Node = this;
				Ports.Add(port);
			}
			PropertySerializer.ReadProperties(reader, this);
		}

		#endregion

		/// <summary>
		/// A copy with copies of its field and ports; the ports' copies are registered in the
		/// cloning context, so links cloned with it join them.
		/// </summary>
		public object Clone()
		{
			var clone = new FbdNode();
			Factory.Current.DeepInto(this, clone);
			CloningContext.Current.AddOriginal2CopyMapping(this, clone);
			clone.m_NameIdentifier = m_NameIdentifier;
			clone.FieldDef = FieldDef != null ? (FieldDefinition)FieldDef.Clone() : null;
			clone.VariableRef = VariableRef;
			clone.Call = Call;
			clone.GetSet = GetSet;
			foreach (var port in Ports)
			{
				var portClone = (FbdPort)port.Clone();
				portClone.Node = clone;
				clone.Ports.Add(portClone);
			}
			return clone;
		}

		void IExposedChangedNotificationMethod.RaisePropertyChanged(string propertyName)
		{
			RaisePropertyChanged(propertyName);
		}

		/// <summary>Whether a variable node reads it (get), writes it (set) or both.</summary>
		public sealed class GetSetMode
		{
			public GetSetMode(bool isGet, bool isSet)
			{
				IsGet = isGet;
				IsSet = isSet;
			}

			public bool IsGet { get; private set; }

			public bool IsSet { get; private set; }
		}
	}
}
