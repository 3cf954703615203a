/*
 * Each instance is one node in a tree of HMI text menu entries. A node holds a gadget, a parent
 * pointer and a child list, which is either the base tree model's list or the list of a gadget
 * that implements ICustomChildrenTextGadget. SetParent attaches a node once, and RemoveFromParent
 * detaches it and flags its whole subtree deleted. Gadget changes arrive through OnPropertyChanged
 * and rebuild the link subscription and the child source. Link watching starts from a node and
 * spreads to its descendants, and a state field lets only one thread start or stop it. The root
 * subclass refers to its template through a weak reference and also serializes template
 * informations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using Bindable.Linq;
using RALROVO.Core.UndoRedo;
using RALROVO.SharkPLC.IDE.BuildEngine;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Hmi.Base;
using RALROVO.SharkPLC.IDE.Refactor;
using RALROVO.SharkPLC.IDE.SimpleMode;
using RALROVO.SharkPLC.IDE.Solution;
using RALROVO.SharkPLC.IDE.ValueEditors.Base;
using RALROVO.SharkPLC.IDE.Views.HmiEditor;
using RALROVO.SharkPLC.Compiler;
using GT = RALROVO.Core.Gettext.GT;



namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	// HmiTextMenuEntry unterstützt undo/redo
	[Undo]
	[SerializationGuid("E12C14B5-EBDB-40C2-8D43-F8C83C497506")]
	public class HmiTextMenuEntry : TreeModel, IRalrovoSerializable, IExposedChangedNotificationMethod
	{
		/// <summary>
		/// Static, so one lock serializes SetParent across every entry in the process, keeping the
		/// parent check, the parent assignment and the insertion into the child list atomic.
		/// </summary>
		private static readonly object locker = new object();

		[NonSerialized]
		private HmiTextMenuEntry m_ParentEntry;

		[NonSerialized]
		private static int m_EntryCounter = 0;

		/// <summary>
		/// Set from the shared counter at construction, so the first entry gets 1, the next 2, and
		/// so on. It is not serialized, so a reloaded entry receives a new id.
		/// </summary>
		[NonSerialized]
		private int m_GlobalId = Interlocked.Increment(ref m_EntryCounter);

		/// <summary>
		/// Records whether Children currently comes from a gadget, so that OnGadgetChanged can
		/// raise a "Children" change when the node switches back to the base list.
		/// </summary>
		[NonSerialized]
		private bool m_UseGadgetChildren;

		/// <summary>
		/// Clipboard position of an entry pasted during the current command. PasteEntry reads it to
		/// keep several pasted entries in clipboard order, and it is cleared when the command
		/// context is disposed.
		/// </summary>
		[NonSerialized]
		private int? m_CopyPasteHelpIndex;

		[NonSerialized]
		private bool m_IsDeleted;

		[NonSerialized]
		private bool m_HasBuildWarning;

		[NonSerialized]
		private bool m_HasBuildError;

		/// <summary>
		/// The custom-children gadget that last took ownership of this entry. It is notified of
		/// delete and undelete, and it is told OnParentDeleted when the gadget is replaced.
		/// </summary>
		[NonSerialized]
		private ICustomChildrenTextGadget m_TemplateGadgetCache;

		public IHmiTextGadget Gadget
		{
			get { return HmiTextProperties.TextGadget.Get(this); }
			set { HmiTextProperties.TextGadget.Set(this, value); }
		}

		public bool SelectOnInit { get; set; }

		public virtual IObservableList<object> Children
		{
			get
			{
				// A gadget with its own children takes precedence, so the base list is ignored
				// while such a gadget is set.
				ICustomChildrenTextGadget templateGadget = this.Gadget as ICustomChildrenTextGadget;
				if (templateGadget != null)
					return templateGadget.Children;

				return base.Children;
			}
		}

		public int Depth
		{
			// Children of the root, and parentless entries, have depth 0. For root → A → B, A is 0
			// and B is 1.
			get
			{
				HmiTextMenuEntry parentEntry = this.ParentEntry;
				if (parentEntry is HmiTextRootMenuEntry)
					return 0;
				if (parentEntry == null)
					return 0;

				return parentEntry.Depth + 1;
			}
		}

		public IEnumerable<HmiTextMenuEntry> ChildrenEx
		{
			get { return Children.OfType<HmiTextMenuEntry>(); }
		}

		public IEnumerable<HmiTextMenuEntry> FlatChildren
		{
			// Descendants are collected by flattening each direct child through
			// HmiTemplateEditorView.GetFlattenedChildren.
			get { return ChildrenEx.SelectMany(ch => HmiTemplateEditorView.GetFlattenedChildren(ch)); }
		}

		public int GlobalId
		{
			get { return m_GlobalId; }
		}

		/// <summary>
		/// Guards m_GadgetLinks and m_OnGadgetLinkPropertyChanged against concurrent use by setup,
		/// teardown and the property-changed callback. Monitor is reentrant, so
		/// StopLinkSubscription can lock it again while a caller already holds it.
		/// </summary>
		[NonSerialized]
		private readonly object m_LinkLock = new object();


		[Undo]
		public bool IsDeleted
		{
			get { return m_IsDeleted; }
			// The cached gadget is told about every change so that its own children follow the
			// deleted state of this entry.
			private set
			{
				DoPropertyChange(ref m_IsDeleted, "IsDeleted", value);
				if (m_TemplateGadgetCache != null)
				{
					if (value)
						m_TemplateGadgetCache.OnParentDeleted();
					else
						m_TemplateGadgetCache.OnParentUndeleted();
				}
			}
		}

		[Undo]
		public HmiTextMenuEntry ParentEntry
		{
			get { return m_ParentEntry; }
			protected set
			{
				// Reviving happens only when the new parent is non-null and alive and this entry
				// is deleted. Re-attaching a removed entry under a live parent therefore undeletes
				// it and all of its descendants.
				HmiTextMenuEntry newParent = value;
				DoPropertyChange(ref m_ParentEntry, "ParentEntry", value);

				if (newParent != null && IsDeleted && !newParent.IsDeleted)
				{
					IsDeleted = false;
					foreach (var child in FlatChildren)
						child.IsDeleted = false;
				}
			}
		}

		public virtual HmiTextTemplate ParentTemplate
		{
			// Walks up the parents until the root's override returns its template. A detached
			// chain yields null.
			get
			{
				HmiTextMenuEntry parentEntry = this.ParentEntry;
				if (parentEntry != null)
					return parentEntry.ParentTemplate;
				return null;
			}
		}

		public virtual bool IsLocked
		{
			get { return false; }
		}
		public bool CanUnlock
		{
			// True when the entry is locked or when it holds a template gadget.
			get { return IsLocked || Gadget is HmiTemplateGadget; }
		}
		public virtual bool CanAddChildren
		{
			get
			{
				IHmiTextGadget gadget = Gadget;
				return gadget != null && gadget.CanAddChildren;
			}
		}

		public bool HasBuildWarning
		{
			get { return m_HasBuildWarning; }
			set
			{
				DoPropertyChange(ref m_HasBuildWarning, "HasBuildWarning", value);
			}
		}
		public bool HasBuildError
		{
			get { return m_HasBuildError; }
			set
			{
				DoPropertyChange(ref m_HasBuildError, "HasBuildError", value);
			}
		}

		public bool HasOpenableGadget
		{
			get
			{
				// An always-openable gadget is openable even with no children; any other entry is
				// openable only when it has children.
				if (Gadget is IAlwaysOpenableTextGadget)
					return true;

				return Children.Any();
			}
		}

		/// <summary>
		/// Link-watching state: 0 idle, 2 starting, 1 watching, -1 stopping. Compare-exchange moves
		/// it from 0 to 2 and from 1 to -1, so only one caller can start or stop watching at a
		/// time.
		/// </summary>
		[NonSerialized]
		private int m_LinkWatchingState;

		[NonSerialized]
		private IDisposable m_OnGadgetLinkPropertyChanged;

		[NonSerialized]
		private IHmiLinkBase[] m_GadgetLinks;

		[NonSerialized]
		private IDisposable m_OnChildrenCollectionChanged;

		public HmiTextMenuEntry(HmiTextMenuEntry parent, IHmiTextGadget gadget, int? insertionIndex = null, bool selectOnInit = false)
		{
			// The parent is attached before the gadget is set, so OnGadgetChanged already sees the
			// entry in the tree.
			this.SelectOnInit = selectOnInit;
			this.SetParent(parent, insertionIndex);
			this.Set(HmiTextProperties.TextGadget, gadget);
		}


		public HmiTextMenuEntry(HmiTextMenuEntry parent)
		{
			SetParent(parent);
		}

		/// <summary>
		/// Only the first non-null parent takes effect. Calling again with the same parent does
		/// nothing, calling with a different parent throws, and passing null to a detached entry is
		/// ignored. insertionIndex may range from 0 to Count inclusive: with 3 children, 0–3 are
		/// accepted and 4 throws.
		/// </summary>
		public void SetParent(HmiTextMenuEntry parentEntry, int? insertionIndex = null)
		{
			lock (locker)
			{
				if (ParentEntry == null)
				{
					if (parentEntry != null)
					{
						ParentEntry = parentEntry;

						if (!insertionIndex.HasValue)
							parentEntry.Children.Add(this);
						else
						{
							if (insertionIndex < 0 || insertionIndex > parentEntry.Children.Count)
								throw new ArgumentException("Invalid insetionIndex: " + insertionIndex);

							parentEntry.Children.Insert(insertionIndex.Value, this);
						}

						// register to context if required
						if (!(this is IImmutable) && this.GetContext() == null)
						{
							// While a change context is active, joining the parent's document
							// context is deferred until that context is disposed; otherwise it
							// happens immediately.
							var currentChangeContext = ChangeContext.Current;
							if (currentChangeContext != null)
								currentChangeContext.Disposing += _ => InitContext();
							else
								InitContext();
						}
					}
				}
				else if (ParentEntry != parentEntry)
					throw new Exception("Parent entry already set!");
			}
		}

		protected void InitContext()
		{
			// Joins the parent's document context only if the parent has one and this entry has
			// none yet. The method depends on m_ParentEntry already being set.
			IDocumentContext context = m_ParentEntry.GetContext();
			if (context != null && this.GetContext() == null)
				context.AdaptDocumentPart(this);
		}

		public int GetIndex()
		{
			// Returns -1 when the entry has no parent.
			HmiTextMenuEntry parentEntry = this.ParentEntry;
			if (parentEntry != null)
				return parentEntry.Children.IndexOf(this);

			return -1;
		}

		/// <summary>
		/// The entry keeps its ParentEntry unless resetParent is true. An entry that keeps its
		/// parent cannot be attached elsewhere, because SetParent throws for a different parent.
		/// </summary>
		public virtual void RemoveFromParent(bool resetParent = false)
		{
			HmiTextMenuEntry parentEntry = this.ParentEntry;
			if (parentEntry != null)
			{
				parentEntry.Children.Remove(this);

				this.IsDeleted = true;
				foreach (var child in FlatChildren)
					child.IsDeleted = true;

				if (resetParent)
					ResetParent();
			}
		}
		public void ResetParent()
		{
			// ParentEntry is cleared before the base reset runs.
			ParentEntry = null;
			base.ResetParent();
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			// Dispatches gadget and child-source changes before the base notification.
			if (propertyName.Equals(HmiTextProperties.TextGadget.Name))
				OnGadgetChanged();
			if (propertyName == "Children")
				OnChildrenChanged();

			base.OnPropertyChanged(propertyName);
		}

		protected virtual void OnGadgetChanged()
		{
			// The old link registrations are released and the new gadget's links are registered,
			// the old custom-children gadget is notified and dropped, and "Children" is raised
			// only when the child source changes.
			var gadget = Gadget;

			// set hook for user click events on string and template gadgets
			if (gadget != null)
				gadget.SetParent(this);

			// invalidate the TextDisplayType
			HmiTextTemporaryProperties.TextDisplayType.Refresh(this);

			// init or reset the link event subscription to the gadget
			lock (m_LinkLock)
			{
				// The subscription is rebuilt for the new gadget. InitLinkSubscription releases the
				// old one first, then replaces m_GadgetLinks and the handler field.
				InitLinkSubscription();
			}

			// clear template gadget cache
			if (m_TemplateGadgetCache != null)
			{
				// The gadget being replaced receives OnParentDeleted before it is dropped, so its
				// children see this entry as gone.
				m_TemplateGadgetCache.OnParentDeleted();
				m_TemplateGadgetCache = null;
			}

			// update children (if the gadget supports children)
			ICustomChildrenTextGadget newTemplateGadget = gadget as ICustomChildrenTextGadget;
			if (newTemplateGadget != null)
			{
				newTemplateGadget.TakeOwnership(this);
				m_TemplateGadgetCache = newTemplateGadget;
				m_UseGadgetChildren = true;

				RaisePropertyChanged("Children");
			}
			else if (m_UseGadgetChildren)
			{
				m_UseGadgetChildren = false;
				RaisePropertyChanged("Children");
			}
		}

		/// <summary>
		/// All items are detached with resetParent=true first, so the later SetParent calls accept
		/// this entry as the new parent.
		/// </summary>
		public void ReceiveMovedEntries(HmiTextMenuEntry[] wrappedItems, HmiTextMenuEntry sibbling = null, bool dirUp = false)
		{
			foreach (HmiTextMenuEntry wrappedItem in wrappedItems)
			{
				wrappedItem.RemoveFromParent(true);
				wrappedItem.SelectOnInit = true;
			}

			if (sibbling != null)
			{
				// The sibling index is read once, after detaching. With dirUp every entry is
				// inserted at that index, so each lands ahead of the ones placed before it.
				// Without dirUp every entry is inserted right after the sibling, recomputed each
				// time.
				var sibblingIndex = sibbling.GetIndex();
				// plac the items next to the sibbling
				foreach (HmiTextMenuEntry entry in wrappedItems)
				{
					if (dirUp)
						entry.SetParent(this, sibblingIndex);
					else
						entry.SetParent(this, sibbling.GetIndex() + 1);
				}
			}
			else
			{
				// place them at the end
				foreach (HmiTextMenuEntry entry in wrappedItems)
					entry.SetParent(this);
			}

			// Expands this entry's view so that moved children are visible. The root has no view
			// to expand.
			if (!(this is HmiTextRootMenuEntry))
			{
				HmiTextMenuEntryView itemView = HmiTextMenuEntryView.GetView(this, null);
				if (itemView != null && !itemView.IsExpanded)
					itemView.ForceExpand();
			}			
		}
		/// <summary>
		/// Each source is copied into a helper and pasted. With an index, every paste targets the
		/// same position, so each paste goes ahead of the previous one. Without an index,
		/// Children.Count is read per item, so items are appended in order. Results can contain
		/// unplaced or null entries.
		/// </summary>
		public List<HmiTextMenuEntry> ReceiveCopiedEntries(HmiTextMenuEntry[] entries, int? index = null, bool selectOnInit = false)
		{
			List<HmiTextMenuEntry> outList = new List<HmiTextMenuEntry>();
			
			// place the entries into my children, place them at the index they supply (when we do not want to put them at the end :))
			if(index != null)
				outList.AddRange(entries.Select(item => PasteEntryAt(item.Copy() as HmiTextMenuEntryCopyPasteHelper, index.Value, selectOnInit)));
			else
				outList.AddRange(entries.Select(item => PasteEntryAt(item.Copy() as HmiTextMenuEntryCopyPasteHelper, Children.Count, selectOnInit)));

			if (!(this is HmiTextRootMenuEntry))
			{
				HmiTextMenuEntryView itemView = HmiTextMenuEntryView.GetView(this, null);
				if (itemView != null && !itemView.IsExpanded)
					itemView.ForceExpand();
			}
			return outList;
		}
		/// <summary>
		/// A gadget is created through the parameterless constructor of its definition's type;
		/// types that are not IHmiTextGadget are skipped. A shared insertionIndex puts each new
		/// entry ahead of the previous one.
		/// </summary>
		public IEnumerable<HmiTextMenuEntry> PasteGadgets(IHmiTextGadgetDefinition[] gadgets, bool selectOnInit = false, int? insertionIndex = null)
		{
			var res = new List<HmiTextMenuEntry>(gadgets.Length);
			foreach (IHmiTextGadgetDefinition gadget in gadgets)
			{
				var newGadget = Activator.CreateInstance(gadget.Type) as IHmiTextGadget;
				if (newGadget != null)
				{
					HmiTextGadgetManager.Current.InitHmiTextGadget(newGadget);
					res.Add(new HmiTextMenuEntry(this, newGadget, insertionIndex, selectOnInit));
				}
			}

			// expand all parents if needed
			if (!(this is HmiTextRootMenuEntry))
			{
				// Unlike the move and copy paths, ForceExpand is called whenever a view exists,
				// whatever its expanded state.
				var itemView = HmiTextMenuEntryView.GetView(this, null);
				if (itemView != null)
					itemView.ForceExpand();
			}

			return res;
		}

		// this method calculates how many entries are found before this item in the template
		//  do this by getting the parents and determining where this item is in it		
		// if we find it, we add the number of that child + children of previous siblings
		public int GetIndexInTemplate()
		{
			int lineCounter = 1;

			var curChild = this;
			foreach (var parent in GetParents())
			{
				// get the child index in the entry
				var childIndex = parent.GetChildIndex(curChild);

				List<HmiTextMenuEntry> sortedChildren = parent.ChildrenEx.ToList();
				for (int i = 0; i < childIndex; i++)
				{
					// add the amount of lines that this entry has
					lineCounter += sortedChildren[i].FlatChildren.Count();
					lineCounter ++;
				}

				// when we are not at the root, we have to add one line due to the menu.ItemName
				if (!(parent is HmiTextRootMenuEntry))
					lineCounter++;

				// store the next child
				curChild = parent;
			}

			return lineCounter;
		}

		// get the index of child in the children array
		private int GetChildIndex(HmiTextMenuEntry child)
		{
			return Children.IndexOf(child);
		}

		// walk through all parents of this item
		private IEnumerable<HmiTextMenuEntry> GetParents()
		{
			// Yields the nearest parent first, up to and including the root.
			var curParent = m_ParentEntry;
			while (curParent != null)
			{
				yield return curParent;

				curParent = curParent.ParentEntry;
			}
		}

		public string DefaultName
		{
			get { return GetType().Name; }
		}

		public Guid TypeId
		{
			// Reads the serialization GUID of the runtime type, so subclasses report their own id.
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			// The gadget must be read before the children, because the choice to read children
			// depends on the gadget type. A custom-children gadget supplies its own children
			// instead.
			ReadPropertyAsAbstractObject(reader, HmiTextProperties.TextGadget);

			// don't overwrite the template gadget's children array
			if (!(this.Gadget is ICustomChildrenTextGadget))
				ReadChildrenFrom(reader);
		}
		public void WriteTo(IWriter writer)
		{
			WritePropertyAsAbstractObject(writer, HmiTextProperties.TextGadget);
			// don't write the template gadgets children
			if (!(this.Gadget is ICustomChildrenTextGadget))
				WriteChildrenTo(writer);
		}

		protected void ReadPropertyAsElement<T>(IReader reader, PropertyDefinitionBase<T> prop)
		{
			// With a value type, default(T) is never null, so the property is always set, even to
			// its default.
			T value = reader.ReadValueAsElement<T>("http://dev.vendor.example/shark-ide-2", prop.ShortName, default(T));
			if (value != null)
				prop.Set(this, value);
		}
		protected void ReadPropertyAsAbstractObject<T>(IReader reader, PropertyDefinitionBase<T> prop)
		{
			// A null object leaves the property unchanged, and the cast throws if the object is
			// not a T.
			T value = (T)reader.ReadAbstractObject("http://dev.vendor.example/shark-ide-2", prop.ShortName);
			if (value != null)
				prop.Set(this, value);
		}

		protected virtual void ReadChildrenFrom(IReader reader)
		{
			// Virtual so that the root can read its extra data after the children.
			reader.ReadListOfAbstractObjects("http://dev.vendor.example/shark-ide-2", "Children", this);
		}
		protected virtual void WriteChildrenTo(IWriter writer)
		{
			// Only HmiTextMenuEntry children are written; any other object in Children is omitted.
			var children = ChildrenEx.ToArray();
			writer.WriteListOfAbstractObjects("http://dev.vendor.example/shark-ide-2", "Children", children);
		}

		protected void WritePropertyAsElement<T>(IWriter writer, PropertyDefinitionBase<T> prop)
		{
			object value = prop.Get(this);
			if (value != null)
				writer.WriteValueAsElement("http://dev.vendor.example/shark-ide-2", prop.ShortName, value);
		}
		protected void WritePropertyAsAbstractObject<T>(IWriter writer, PropertyDefinitionBase<T> prop)
		{
			// A null value is omitted; a non-null value that is not IRalrovoSerializable throws.
			object value = prop.Get(this);
			if (value != null)
			{
				if (!(value is IRalrovoSerializable))
					throw new Exception(GT._("Invalid value"));
				writer.WriteAbstractObject("http://dev.vendor.example/shark-ide-2", prop.ShortName, value as IRalrovoSerializable);
			}
		}

		public virtual void RaisePropertyChanged(string propertyName)
		{
			base.RaisePropertyChanged(propertyName);
		}

		public IRalrovoSerializable Copy()
		{
			// The copy is a serializable helper wrapping this entry, and the paste methods read it
			// back.
			return new HmiTextMenuEntryCopyPasteHelper(this, false);
		}

		/// <summary>
		/// Nothing is attached when deserialization yields null or the entry has no template; the
		/// unattached result is still returned. Unlike PasteEntryAt, this path also applies the
		/// copied template informations.
		/// </summary>
		public HmiTextMenuEntry PasteEntry(HmiTextMenuEntryCopyPasteHelper copy, bool selectOnInit = false)
		{
			int? index;
			HmiTextTemplate currentTemplate = ParentTemplate;

			var output = copy.DeserializeWrappedObject(currentTemplate, out index, new object[] { null });

			// sort it into our tree
			if(output != null && currentTemplate != null)
			{
				// get and apply all template infos, update RALROVO Ids and so on
				HmiTemplateProcessorsText.ApplyTemplateInformations(currentTemplate.ParentItem, copy.TemplateInformations, new[] { output });
				currentTemplate.AdaptPastedEntry(output, copy.AssociatedSourceReference);
				HmiTextMenuEntry nextSibbling = null;

				// only if an index is given
				var commandContext = CommandContext.Current;
				if(commandContext != null && index != null)
				{
					// Scans from the end for the earliest run of entries pasted in this command
					// whose clipboard index is at least this one, and inserts before that run.
					// Example: clipboard items 2, 0, 1 pasted in that order end up as 0, 1, 2.
					foreach (HmiTextMenuEntry child in ChildrenEx.Reverse().ToList())
					{
						if (child.m_CopyPasteHelpIndex == null)
							break;

						if (child.m_CopyPasteHelpIndex < index)
							break;

						nextSibbling = child;
					}

					// pastes elements sorted like they are in the clipboard
					output.m_CopyPasteHelpIndex = index;
					commandContext.Disposing += _cc => output.m_CopyPasteHelpIndex = null;
				}
				
				// we want to mark them as new, select them, we usually want this, just not when copy and pasting via template selected in solution explorer
				if (selectOnInit)
					output.SelectOnInit = true;

				// re-position entry
				if (nextSibbling == null)
					output.SetParent(this);
				else
					output.SetParent(this, nextSibbling.GetIndex());
			}

			return output;
		}
		/// <summary>
		/// Inserts the entry at the given index without template informations or clipboard
		/// ordering. SetParent throws if the index is greater than Count.
		/// </summary>
		public HmiTextMenuEntry PasteEntryAt(HmiTextMenuEntryCopyPasteHelper copy, int index, bool selectOnInit = false)
		{
			int? copyPasteHelperIndex;
			HmiTextTemplate currentTemplate = ParentTemplate;

			var outEntry = copy.DeserializeWrappedObject(currentTemplate, out copyPasteHelperIndex, new object[] { null });
			
			// sort it into our tree
			if(outEntry != null && currentTemplate != null)
			{
				currentTemplate.AdaptPastedEntry(outEntry, copy.AssociatedSourceReference);
				
				// we want to mark them as new, select them, we usually want this, just not when copy and pasting via template selected in solution explorer
				if (selectOnInit)
					outEntry.SelectOnInit = true;

				// re-position entry
				outEntry.SetParent(this, index);
			}

			return outEntry;
		}

		internal void StartWatchingLinks()
		{
			// Only an idle entry (state 0) starts. While the state is 2, the gadget callback
			// ignores changes, and it becomes active when the state is set to 1 at the end.
			if (Interlocked.CompareExchange(ref m_LinkWatchingState, 2, 0) != 0)
				return;

			lock (m_LinkLock)
			{
				InitLinkSubscription();
			}

			if (m_OnChildrenCollectionChanged != null)
				m_OnChildrenCollectionChanged.Dispose();

			// subscribe to children change event
			foreach (HmiTextMenuEntry child in ChildrenEx)
				child.StartWatchingLinks();

			// The handler is installed after the current children have started, so that children
			// added later start through OnChildrenCollectionChanged.
			m_OnChildrenCollectionChanged = Children.AddCollectionChangedHandler(OnChildrenCollectionChanged);

			Volatile.Write(ref m_LinkWatchingState, 1);
		}

		private void OnChildrenCollectionChanged(INotifyCollectionChanged col, NotifyCollectionChangedEventArgs args)
		{
			// Added entries start watching, and removed entries stop watching along with their
			// subtrees.
			if (args.NewItems != null)
			{
				for (int i = 0; i < args.NewItems.Count; i++)
					if (args.NewItems[i] is HmiTextMenuEntry)
						((HmiTextMenuEntry)args.NewItems[i]).StartWatchingLinks();
			}
			if (args.OldItems != null)
			{
				for (int i = 0; i < args.OldItems.Count; i++)
					if (args.OldItems[i] is HmiTextMenuEntry)
						((HmiTextMenuEntry)args.OldItems[i]).StopWatchingLinks(true);	// we have to unsubscribe links anyway, if not we end up with a memory leak since we cannot dispose the subscription objects
			}
		}

		/// <summary>
		/// Runs when the child source is swapped: the subscription to the old list is dropped, and
		/// the children of the new list start watching.
		/// </summary>
		private void OnChildrenChanged()
		{
			// forget about old subscriptions
			if (m_OnChildrenCollectionChanged != null)
				m_OnChildrenCollectionChanged.Dispose();

			// subscribe to children change event
			foreach (HmiTextMenuEntry child in ChildrenEx)
				child.StartWatchingLinks();

			m_OnChildrenCollectionChanged = Children.AddCollectionChangedHandler(OnChildrenCollectionChanged);
		}

		/// <summary>
		/// The previous subscription is always released first. Each link property value is then
		/// snapshotted into m_GadgetLinks and registered. The handler listens only to those
		/// property names and maps a name to its array slot to swap the registration.
		/// </summary>
		private void InitLinkSubscription()
		{
			StopLinkSubscription();

			IHmiTextGadget gadget;
			if ((gadget = Gadget) != null)
			{
				PropertyDefinitionBase[] linkProperties = gadget.GetLinkProperties();
				if (linkProperties != null && linkProperties.Length != 0)
				{
					// get initial links
					m_GadgetLinks = new IHmiLinkBase[linkProperties.Length];
					var linkPropsNames = new string[linkProperties.Length];
					for (int i = 0; i < linkProperties.Length; i++)
					{
						linkPropsNames[i] = linkProperties[i].Name;
						m_GadgetLinks[i] = (IHmiLinkBase)linkProperties[i].Get(gadget);

						HmiTemplateManager.Current.RegisterHmiUsedLink(m_GadgetLinks[i], false);
					}

					// watch for property changes
					m_OnGadgetLinkPropertyChanged = gadget.AddPropertyChangedHandler((src, propName) =>
					{
						var index = Array.IndexOf(linkPropsNames, propName);
						// do nothing if we are not watching at the moment
						if (Volatile.Read(ref m_LinkWatchingState) != 1)
							return;

						lock (m_LinkLock)
						{
							HmiTemplateManager.Current.UnregisterHmiUsedLink(m_GadgetLinks[index]);

							m_GadgetLinks[index] = (IHmiLinkBase)linkProperties[index].Get(src);

							HmiTemplateManager.Current.RegisterHmiUsedLink(m_GadgetLinks[index], false);
						}
					}, linkPropsNames);
				}
			}
		}

		internal void StopWatchingLinks(bool recursively)
		{
			// Only a watching entry (state 1) stops. The state returns to 0 at the end, so the
			// entry can start watching again later.
			if (Interlocked.CompareExchange(ref m_LinkWatchingState, -1, 1) != 1)
				return;

			lock (m_LinkLock)
			{
				StopLinkSubscription();
			}

			if (m_OnChildrenCollectionChanged != null)
			{
				m_OnChildrenCollectionChanged.Dispose();
				m_OnChildrenCollectionChanged = null;
			}

			// With recursively=false, the children keep watching their links.
			if (recursively)
			{
				foreach (HmiTextMenuEntry child in ChildrenEx)
					child.StopWatchingLinks(recursively);
			}

			Volatile.Write(ref m_LinkWatchingState, 0);
		}

		/// <summary>
		/// Disposes the property handler and unregisters every link still held.
		/// </summary>
		private void StopLinkSubscription()
		{
			lock (m_LinkLock)
			{
				if (m_OnGadgetLinkPropertyChanged != null)
				{
					m_OnGadgetLinkPropertyChanged.Dispose();
					m_OnGadgetLinkPropertyChanged = null;
				}

				if (m_GadgetLinks != null)
				{
					for (int i = 0; i < m_GadgetLinks.Length; i++)
						HmiTemplateManager.Current.UnregisterHmiUsedLink(m_GadgetLinks[i]);
					m_GadgetLinks = null;
				}
			}
		}
	}

	/// <summary>
	/// Top of an entry tree; it has no parent entry and supplies ParentTemplate to its descendants.
	/// </summary>
	[SerializationGuid("C82BFA15-9E69-442C-AD59-2AA1EC19AD83")]
	public class HmiTextRootMenuEntry : HmiTextMenuEntry
	{
		/// <summary>
		/// Weak, so the root does not keep its template alive.
		/// </summary>
		private WeakReference<HmiTextTemplate> m_Template;

		/// <summary>
		/// Carried through serialization; the template applies it after loading and then sets it to
		/// null.
		/// </summary>
		public IEnumerable<HmiTemplateInfo> TemplateInformations;

		public override bool CanAddChildren
		{
			// IsLocked is false here unless a subclass overrides it.
			get { return !IsLocked; }
		}
		public override HmiTextTemplate ParentTemplate
		{
			get
			{
				HmiTextTemplate res;
				// Null when no template was set or when the template has been collected.
				if (m_Template != null && m_Template.TryGetTarget(out res))
					return res;
				return null;
			}
		}

		public HmiTextRootMenuEntry(HmiTextTemplate template) : base(null, null)
		{
			m_Template = new WeakReference<HmiTextTemplate>(template);
		}

		public HmiTextRootMenuEntry() : base(null, null)
		{
		}

		internal void SetParentTemplate(HmiTextTemplate template)
		{
			// Throws only while a live template is already set; after the template has been
			// collected, a new one can be assigned.
			if (ParentTemplate != null)
				throw new ApplicationException();

			m_Template = new WeakReference<HmiTextTemplate>(template);
		}

		protected override void WriteChildrenTo(IWriter writer)
		{
			base.WriteChildrenTo(writer);
			// Written after the children and only when non-empty. ReadChildrenFrom reads in the
			// same order.
			if (TemplateInformations != null && TemplateInformations.Any())
			{
				writer.WriteListOfObjects("http://dev.vendor.example/shark-ide-2", "TempalteInformations", TemplateInformations);
			}
		}

		protected override void ReadChildrenFrom(IReader reader)
		{
			base.ReadChildrenFrom(reader);
			TemplateInformations = reader.ReadListOfObjects<HmiTemplateInfo>("http://dev.vendor.example/shark-ide-2", "TempalteInformations");
		}
	}
}
