using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;
using RALROVO.Diagrams.Graphs;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;

namespace RALROVO.SharkPLC.IDE.Definitions.FbdModel
{
	/// <summary>
	/// The FBD diagram of a code unit (never came; written from its callers in 369, 312,
	/// 262 and 340): its nodes (with their ports), links and notes. It is the code unit's document
	/// (FbdLanguage.CreateDocument), saved with the solution as an "fbdGraph" element, the one
	/// FbdLanguage.GetCanBeCreatedFrom/GetKind look for (with the unit's "codeKind"), and read back
	/// from it. A node, link or note added to it gets it as its Graph; the ports of its nodes are
	/// its Ports. Every change of the diagram bumps Version.
	/// </summary>
	[SerializationGuid("2f37309d-3eb3-486d-a23b-7e4fc77980cf")]
	public partial class FbdGraph : PropertyChangedNotifierBase,
		ILogicalGraphModel<FbdNode, FbdPort, FbdLink>,
		ILogicalGraphModel,
		ICodeUnitDocument,
		IPersistentDocument,
		IVersionable,
		IDocumentContextAware,
		IExposedChangedNotificationMethod
	{
		public const string Namespace = "http://dev.jalmedor.eu/shark-ide-2";

		private readonly Item m_Parent;
		private readonly bool m_IsDocument;
		private long m_Version;
		private long m_SavedVersion;
		private long m_BuildVersion = -1;

		/// <summary>
		/// parent: the code unit owning the diagram (null for a diagram of its own, as the
		/// overview's); isDocument: whether it is the code unit's document.
		/// </summary>
		public FbdGraph(Item parent, bool isDocument)
		{
			m_Parent = parent;
			m_IsDocument = isDocument;
			Nodes = new ObservableCollectionImpl<FbdNode>();
			Ports = new ObservableCollectionImpl<FbdPort>();
			Links = new ObservableCollectionImpl<FbdLink>();
			Notes = new ObservableCollectionImpl<FbdNote>();
			Nodes.CollectionChanged += OnNodesChanged;
			Links.CollectionChanged += OnLinksChanged;
			Notes.CollectionChanged += OnNotesChanged;
			Context = new SolutionDocumentContext();
			Context.AdaptDocumentPart(this);
		}

		#region graph

		public IObservableList<FbdNode> Nodes { get; private set; }

		public IObservableList<FbdPort> Ports { get; private set; }

		public IObservableList<FbdLink> Links { get; private set; }

		public IObservableList<FbdNote> Notes { get; private set; }

		private void OnNodesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
				foreach (FbdNode node in e.OldItems)
				{
					node.Ports.CollectionChanged -= OnNodePortsChanged;
					foreach (var port in node.Ports)
						Ports.Remove(port);
					if (node.Graph == this)
						node.Graph = null;
				}
			if (e.NewItems != null)
				foreach (FbdNode node in e.NewItems)
				{
					node.Graph = this;
					Adapt(node);
					foreach (var port in node.Ports)
					{
						Adapt(port);
						if (!Ports.Contains(port))
							Ports.Add(port);
					}
					node.Ports.CollectionChanged += OnNodePortsChanged;
				}
			IncrementVersion();
		}

		private void OnNodePortsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
				foreach (FbdPort port in e.OldItems)
					Ports.Remove(port);
			if (e.NewItems != null)
				foreach (FbdPort port in e.NewItems)
				{
					Adapt(port);
					if (!Ports.Contains(port))
						Ports.Add(port);
				}
			IncrementVersion();
		}

		private void OnLinksChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
				foreach (FbdLink link in e.OldItems)
					if (link.Graph == this)
						link.Graph = null;
			if (e.NewItems != null)
				foreach (FbdLink link in e.NewItems)
				{
					link.Graph = this;
					Adapt(link);
				}
			IncrementVersion();
		}

		private void OnNotesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
				foreach (FbdNote note in e.OldItems)
					if (note.Graph == this)
						note.Graph = null;
			if (e.NewItems != null)
				foreach (FbdNote note in e.NewItems)
				{
					note.Graph = this;
					Adapt(note);
					note.UpdateImage();
				}
			IncrementVersion();
		}

		/// <summary>
		/// Puts a part taken by the graph (and a port of its nodes) under the graph's context, so
		/// its changes go to the diagram's undo history; a part under a context already stays there.
		/// </summary>
		private void Adapt(object part)
		{
			if (BaseProperties.DocumentContext.Get(part) == null)
				Context.AdaptDocumentPart(part);
		}

		IObservableList<ILogicalNodeModel> ILogicalGraphModel<ILogicalNodeModel, ILogicalPortModel, ILogicalLinkModel>.Nodes
		{
			get { return new ObservableCollectionWrapper<ILogicalNodeModel> { Wrapped = Nodes }; }
		}

		IObservableList<ILogicalPortModel> ILogicalGraphModel<ILogicalNodeModel, ILogicalPortModel, ILogicalLinkModel>.Ports
		{
			get { return new ObservableCollectionWrapper<ILogicalPortModel> { Wrapped = Ports }; }
		}

		IObservableList<ILogicalLinkModel> ILogicalGraphModel<ILogicalNodeModel, ILogicalPortModel, ILogicalLinkModel>.Links
		{
			get { return new ObservableCollectionWrapper<ILogicalLinkModel> { Wrapped = Links }; }
		}

		#endregion

		#region document

		/// <summary>The code unit owning the diagram.</summary>
		public Item Parent
		{
			get { return m_Parent; }
		}

		/// <summary>The project holding the code unit: its nearest ancestor of type "project".</summary>
		public Item ParentProject
		{
			get { return m_Parent != null ? m_Parent.ParentsFirstOrDefault("project") : null; }
		}

		/// <summary>True for the code unit's document, false for a diagram of its own.</summary>
		public bool IsDocument
		{
			get { return m_IsDocument; }
		}

		[Undo]
		public long Version
		{
			get { return m_Version; }
			internal set
			{
				DoPropertyChange(ref m_Version, "Version", value);
				RaisePropertyChanged("HasChange");
				RaisePropertyChanged("HasChangeSinceLastBuild");
			}
		}

		public long SavedVersion
		{
			get { return m_SavedVersion; }
			internal set
			{
				DoPropertyChange(ref m_SavedVersion, "SavedVersion", value);
				RaisePropertyChanged("HasChange");
			}
		}

		public long BuildVersion
		{
			get { return m_BuildVersion; }
			set
			{
				DoPropertyChange(ref m_BuildVersion, "BuildVersion", value);
				RaisePropertyChanged("HasChangeSinceLastBuild");
			}
		}

		public bool HasChange
		{
			get { return SavedVersion != Version; }
		}

		public bool HasChangeSinceLastBuild
		{
			get { return BuildVersion != Version; }
		}

		/// <summary>The diagram's own undo history (the editor's undo and redo).</summary>
		public IDocumentContext Context { get; private set; }

		/// <summary>Drops the diagram's undo history.</summary>
		public void ResetUndo()
		{
			Context.UndoManager.ClearUndoItems();
		}

		/// <summary>Marks the diagram changed (a link's end, a node, a note...).</summary>
		public void IncrementVersion()
		{
			Version = Version + 1;
		}

		/// <summary>
		/// Raises the version by step (at least one), so the next build takes the diagram again; unless
		/// markChanged, a diagram that was saved stays saved (its references were rebound, its content
		/// the same).
		/// </summary>
		public void IncrementVersion(int step, bool markChanged)
		{
			var wasSaved = !HasChange;
			Version = Version + Math.Max(step, 1);
			if (wasSaved && !markChanged)
				SavedVersion = Version;
		}

		/// <summary>Reads the diagram saved by StoreTo in place of the present one.</summary>
		void IPersistentDocument.LoadFrom(Stream documentData)
		{
			Links.Clear();
			Notes.Clear();
			Nodes.Clear();
			new RalrovoXmlSerializer(documentData).ReadRoot<Content>(Namespace, "fbdGraph", this);
			SavedVersion = Version = Version + 1;
			BuildVersion = -1;
		}

		void IPersistentDocument.StoreTo(Stream documentData)
		{
			new RalrovoXmlSerializer(documentData).WriteRoot(Namespace, "fbdGraph", new Content(this));
			SavedVersion = Version;
		}

		/// <summary>
		/// The saved form of a graph: the code unit's kind as the "codeKind" attribute, then the
		/// nodes (each with its ports), the links (joining those ports by reference), the notes and
		/// the graph's own saved properties (its bounds...).
		/// </summary>
		public sealed class Content : IRalrovoSerializable
		{
			private readonly FbdGraph m_Graph;

			public Content(FbdGraph graph)
			{
				m_Graph = graph;
			}

			public string DefaultName
			{
				get { return "fbdGraph"; }
			}

			public Guid TypeId
			{
				get { return SerializationGuidAttribute.GetTypeGuid(typeof(FbdGraph)); }
			}

			public void WriteTo(IWriter writer)
			{
				if (m_Graph.Parent != null)
					writer.WriteValueAsAttribute(Namespace, "codeKind", CodeUnitProperties.CodeUnitKindProperty.Get(m_Graph.Parent).ToString());
				writer.WriteListOfObjects(Namespace, "nodes", m_Graph.Nodes);
				writer.WriteListOfObjects(Namespace, "links", m_Graph.Links);
				writer.WriteListOfObjects(Namespace, "notes", m_Graph.Notes);
				PropertySerializer.WriteProperties(writer, m_Graph);
			}

			public void ReadFrom(IReader reader)
			{
				foreach (var node in reader.ReadListOfObjects<FbdNode>(Namespace, "nodes"))
					m_Graph.Nodes.Add(node);
				foreach (var link in reader.ReadListOfObjects<FbdLink>(Namespace, "links"))
					m_Graph.Links.Add(link);
				foreach (var note in reader.ReadListOfObjects<FbdNote>(Namespace, "notes"))
					m_Graph.Notes.Add(note);
				PropertySerializer.ReadProperties(reader, m_Graph);
			}
		}

		#endregion

		void IExposedChangedNotificationMethod.RaisePropertyChanged(string propertyName)
		{
			RaisePropertyChanged(propertyName);
		}
	}
}
