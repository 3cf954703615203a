/*
 * Edits the list of user groups stored on a document item. The constructor takes the Parent of the
 * passed item as the store and wraps each stored GroupsParameters in a GroupsEditorParametersView
 * child; when nothing is stored yet, it creates default groups and commits them. Adding, pasting
 * and deleting change only the child list, and OnChildrenCollectionChanged derives HasChange and
 * CanCommit from those edits. CommitChanges compares the children with the stored list, publishes
 * a GroupsEditorChangeLog so group references can be updated, and writes a sorted array back.
 * DiscardChanges rebuilds the children from the store.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.Behavior;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Hmi.Base;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views;
using RALROVO.SharkPLC.IDE.Views.ControllerEditor;
using RALROVO.SharkPLC.IDE.Views.TerminalEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// Describes one commit for the UpdateGroupReferences command: stored groups no child wraps any
    /// more, stored groups whose child now shows another numeric ID (mapped to that new ID), and
    /// wrapped groups that were not stored before.
    /// </summary>
    public class GroupsEditorChangeLog
    {
        #region · Fields ·

        public List<GroupsParameters> DeletedGroups;
        public Dictionary<GroupsParameters, int> GroupIdChanges;
        public List<GroupsParameters> NewGroups;

        #endregion
    }

    public class GroupsEditor : ListViewModelBase<GroupsEditorParametersView>, IEditable, IDisposable, IChild<object>, ICopyPaste, IDeletable, IControllerSubEditor, IViewModel, ITerminalSubEditor
    {
        #region · Fields ·

        private const int MaxChildrenCount = 256;
        /// <summary>
        /// Set just before an Add that loads stored data, so the Add handler clears HasChange
        /// instead of setting it, then resets the flag; it covers one Add at a time.
        /// </summary>
        private bool m_CollectionAdded;

        private IDisposable m_GroupsSubscription;

        private IParentInfo<object> m_ParentInfo; // Definice skupin není na úrovní zařízení, takže interface není IChildInternal

        private bool m_HasChange;
        private bool m_CanCommit;
        /// <summary>
        /// Read into a local in OnFocused and Dispose; after Dispose sets it to null, OnFocused no
        /// longer registers the lookup.
        /// </summary>
        private volatile LookupBase m_Lookup;
        /// <summary>
        /// Store of the group list; null when the constructor got null, and then nothing is loaded
        /// or subscribed.
        /// </summary>
        private ApplicationModel.Infrastructure.Document.Item m_Deploy;

        #endregion

        #region · Properties ·

        public bool HasChange
        {
            get
            {
                return m_HasChange;
            }
            set
            {
                DoPropertyChange(ref m_HasChange, nameof(HasChange), value);
            }
        }

        public bool CanCommit
        {
            get
            {
                return m_CanCommit;
            }
            set
            {
                DoPropertyChange(ref m_CanCommit, nameof(CanCommit), value);
            }
        }

        public bool GroupCountIsValid
        {
            get
            {
                // Strictly below the limit: 255 children give true, and a 256th child makes it
                // false.
                return Children.Count < MaxChildrenCount;
            }
        }

        #endregion

        #region · Class implementation - IChild ·

        public IParentInfo<object> ParentInfo
        {
            get
            {
                return m_ParentInfo;
            }
            set
            {
                m_ParentInfo = value;
            }
        }

        #endregion

        #region · Class implementation - IViewModel ·

        public string Name
        {
            get
            {
                return GT._("Group definition");
            }
        }

        public System.Windows.Media.Imaging.BitmapSource Icon
        {
            get
            {
                return BitmapCache.GetCreate(@"pack://application:,,,/RALROVO.SharkPLC.IDE.Hmi.Base;component/Resources/Images/groupDefinition_16_enabled.png");
            }
        }

        #endregion

        #region · Class implementation - Groups ·

        /// <summary>
        /// The getter can return null when nothing is stored yet; the constructor and CommitChanges
        /// handle that case.
        /// </summary>
        public IEnumerable<GroupsParameters> Groups
        {
            get
            {
                return GroupsProperties.Groups.Get(m_Deploy);
            }
            set
            {
                GroupsProperties.Groups.Set(m_Deploy, value);
            }
        }

        #endregion

        #region · Constructors ·

        public GroupsEditor(object obj)
            : base(true)
        {
            ParentInfo = new ParentInfo();
            Children = new ObservableCollectionImpl<GroupsEditorParametersView>();

            if (obj != null)
            {
                // The group list lives on the parent of the passed item, not on the item itself.
                m_Deploy = (obj as ApplicationModel.Infrastructure.Document.Item).Parent as ApplicationModel.Infrastructure.Document.Item;
            }

            m_Lookup = GlobalContext.LookupManager.GetLookup(this, x => new CompositeLookup(),
                true);
            m_Lookup.SetValue("ISelectable", new object[] { this });

            ContextsList.Add(this);

            if (m_Deploy != null)
            {
                if (Groups != null)
                {
                    foreach (GroupsParameters group in Groups.ToArray())
                    {
                        m_CollectionAdded = true;
                        Children.Add(new GroupsEditorParametersView(group));
                    }
                }
                else
                {
                    foreach (GroupsParameters group in GroupsParametersManager.Current.CreateDefaultGroups())
                    {
                        m_CollectionAdded = true;
                        Children.Add(new GroupsEditorParametersView(group));
                    }

                    // The loading Adds above left HasChange false, so it is set here.
                    // CommitChanges writes only when HasChange and CanCommit are both true, and
                    // those Adds set CanCommit if no child had errors.
                    HasChange = true;
                    CommitChanges();
                }

                // Later writes of the group property, including the one at the end of
                // CommitChanges, rebuild the children through RefreshGroups.
                m_GroupsSubscription = m_Deploy.AddPropertyChangedHandler(x => RefreshGroups(), GroupsProperties.Groups.Name);
            }

            CommandList.AddRange(
                new RoutedCommandModel<string>(UserRightsEditorCommands.AddGroup, x =>
                {
                    // Example: children with IDs 1, 2 and 5 give 6, so the new group is named
                    // Group_6. The Add is not flagged as loading, so it counts as a change.
                    int groupId = GetNextPossibleGroupId();
                    var newGroup = new GroupsEditorParametersView(new GroupsParameters(groupId, "Group_" + groupId, false));
                    Children.Add(newGroup);
                    newGroup.CheckCanCommit(null, null);
                }, SolutionRules.GlobalCommandCanExecutePredicate),
                new RoutedCommandModel<string>(UserRightsEditorCommands.GroupEditorCommitChanges, x => CommitChanges(), SolutionRules.GlobalCommandCanExecutePredicate),
                new RoutedCommandModel<string>(BaseCommands.Cancel, x => DiscardChanges(), x => true)
            );
        }

        private void RefreshGroups()
        {
            // Rebuilds only while a parent is attached. Each Add is flagged as loading, so a
            // refresh leaves HasChange false.
            if (ParentInfo.Parent != null)
            {
                Children.Clear();
                foreach (GroupsParameters group in Groups)
                {
                    m_CollectionAdded = true;
                    Children.Add(new GroupsEditorParametersView(group));
                }
            }
        }

        private int GetNextPossibleGroupId()
        {
            if (Children.Count == 0)
            {
                return 1;
            }

            // Non-numeric IDs count as 0, and the result is at least 1. Example: IDs "1", "3" and
            // "x" give 4; a single ID "-5" gives 1.
            return Math.Max(Children.Select(a =>
            {
                int id;
                return int.TryParse(a.ID, out id) ? id : 0;
            }).Max() + 1, 1);
        }

        #endregion

        #region · Class implementation - ListViewModelBase ·

        protected override void OnChildrenCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Loading Adds clear HasChange; user Adds set it.
                    if (m_CollectionAdded)
                    {
                        HasChange = false;
                        m_CollectionAdded = false;
                    }
                    else
                    {
                        HasChange = true;
                    }

                    // CanCommit is recomputed only while no child reports errors; otherwise it
                    // keeps its last value.
                    if (!Children.Any(a => a.HasErrors))
                    {
                        RaisePropertyChanged(nameof(GroupCountIsValid));

                        if (GroupCountIsValid)
                        {
                            CanCommit = true;
                        }
                        else
                        {
                            CanCommit = false;
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    HasChange = true;

                    if (!Children.Any(a => a.HasErrors))
                    {
                        RaisePropertyChanged(nameof(GroupCountIsValid));

                        if (GroupCountIsValid)
                        {
                            CanCommit = true;
                        }
                        else
                        {
                            CanCommit = false;
                        }
                    }
                    break;
            }
        }

        #endregion

        #region · Class implementation - ViewModelBase ·

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnFocused()
        {
            // Local copy, because Dispose may set the field to null between the check and the use.
            var lookup = m_Lookup;
            if (lookup != null)
            {
                ParentInfo.Lookup().AddChild(lookup);
            }
        }

        #endregion

        #region · Class Implementation - ICopyPaste ·

        public bool CanCopy()
        {
            return false;
        }
        public IRalrovoSerializable Copy()
        {
            throw new NotSupportedException();
        }
        public bool CanPaste(IRalrovoSerializable o)
        {
            return o is GroupsParameters;
        }
        public void Paste(IRalrovoSerializable o)
        {
            var group = o as GroupsParameters;
            // The pasted group supplies only its name. The copy gets the next free ID and a name
            // that does not clash with any current child.
            Children.Add(new GroupsEditorParametersView(new GroupsParameters(GetNextPossibleGroupId(),
                SolutionRules.DetermineNonCollidingNewName(group.Name, Children.Select(a => a.Name).ToArray()), false))
            );

        }

        #endregion

        #region · Class Implementation - IGroupsEditor ·

        public void CommitChanges()
        {
            if (HasChange && CanCommit)
            {
                // A missing stored list is treated as empty, so every child then counts as a new
                // group.
                var definitions = (Groups ?? Enumerable.Empty<GroupsParameters>()).ToList();
                var children = Children.ToList();
                var wrappedItems = children.Select(ch => ch.WrappedItem).ToList();

                // Stored groups that are still wrapped by some child; every other stored group
                // counts as deleted.
                var commonGroups = definitions.Where(group => wrappedItems.Contains(group)).ToList();
                var deletedGroups = definitions.Except(commonGroups).ToList();
                // Each common group is paired with the child that wraps that very instance, and
                // the child's ID text is parsed. Example: stored ID 3 and child ID "5" give the
                // entry group -> 5; unchanged IDs are dropped.
                var idChangedGroups = commonGroups
                    .Select(group => Tuple.Create(group, group.ID, Convert.ToInt32(children.First(ch => ReferenceEquals(ch.WrappedItem, group)).ID))).Where(tuple => tuple.Item2 != tuple.Item3)
                    .ToDictionary(tuple => tuple.Item1, tuple => tuple.Item3);

                var newGroups = wrappedItems.Except(definitions).ToList();

                // New groups are used as they are, so their views write their edits into the
                // wrapped instance before it is stored.
                foreach (GroupsEditorParametersView view in children.OfType<GroupsEditorParametersView>().Where(ch => newGroups.Contains(ch.WrappedItem)))
                {
                    view.CommitChanges();
                }

                GroupsEditorChangeLog logInfo = new GroupsEditorChangeLog()
                {
                    DeletedGroups = deletedGroups,
                    GroupIdChanges = idChangedGroups,
                    NewGroups = newGroups
                }; //informace o provedených změnách

                // Invoked before the new list is written, so handlers still find the old list in
                // the store.
                UserRightsEditorCommands.GroupEditorCommitChanges_UpdateGroupReferences.InvokeIfCan(logInfo); //aktualizace odkazů na skupiny v reálném čase

                // Existing groups are replaced by fresh committed copies from their views, while
                // new groups keep their own instances.
                wrappedItems.RemoveRange(commonGroups);

                wrappedItems.AddRange(children.OfType<GroupsEditorParametersView>().Where(ch => commonGroups.Contains(ch.WrappedItem)).Select(ch => ch.CreateCommitedVersion()));

                // Sorting by ID fixes the stored order regardless of the child order.
                Groups = wrappedItems.OrderBy(item => item.ID).ToArray();

                HasChange = false;
            }
        }

        public void DiscardChanges()
        {
            Children.Clear();
            foreach (GroupsParameters group in GroupsProperties.Groups.Get(m_Deploy).ToList())
            {
                // These Adds are not flagged as loading, so each one sets HasChange to true.
                Children.Add(new GroupsEditorParametersView(group));
            }

            foreach (GroupsEditorParametersView view in Children.OfType<GroupsEditorParametersView>())
            {
                view.DiscardChanges();
            }
            // Must stay after the loop, or the Adds above would leave the editor marked as
            // changed.
            HasChange = false;
        }

        #endregion

        #region · Class implementation - IDisposable ·

        public void Dispose()
        {
            var lookup = m_Lookup;
            if (lookup != null)
            {
                ParentInfo.Lookup().RemoveChild(lookup);
            }

            m_Lookup = null;

            if (m_GroupsSubscription != null)
            {
                m_GroupsSubscription.Dispose();
                m_GroupsSubscription = null;
            }
        }

        #endregion

        #region · Class implementation - IDeletable ·

        public bool CanDelete()
        {
            // Only selected groups that are not default and whose EditableProperty is true can be
            // deleted.
            return Children.Where(a => a.IsSelected && !a.IsDefault && GroupsParameters.EditableProperty.Get(a.WrappedItem)).Any();
        }

        public void Delete()
        {
            foreach (GroupsEditorParametersView item in Children.Where(a => a.IsSelected && !a.IsDefault && GroupsParameters.EditableProperty.Get(a.WrappedItem)).ToList())
            {
                Children.Remove(item);
            }

            // Set even when nothing was removed; each Remove has also set it through the Remove
            // handler.
            HasChange = true;
        }
        #endregion
    }
}
