/*
 * Edits the list of HMI user rights stored on a device item: each stored UserRightsParameters is
 * wrapped in a UserRightsEditorUserParametersView child, and CommitChanges writes the result back.
 * The constructor loads the children, then subscribes so that the views reload when the stored
 * property changes and the validators are rebuilt when hardware capabilities or solution groups
 * change. Validators taken from the device's deploy platforms supply the special groups shown in
 * the read and read-write lists, and they decide CanCommit. HasChange combines a flag for added or
 * removed views with each view's own HasChange. Dispose releases every subscription and the lookup
 * child.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Extensions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Views.ControllerEditor;
using RALROVO.SharkPLC.IDE.Views.TerminalEditor;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    public class UserRightsEditor : ListViewModelBase<UserRightsEditorUserParametersView>, IEditable, IDisposable, IChild<object>, ICopyPaste, IDeletable, IControllerSubEditor, ITerminalSubEditor
    {
        #region Fields

        private static readonly DefinitionManager m_Definition = DefinitionManager.Current;
        /// <summary>
        /// Set in the constructor and set to null in Dispose. OnFocused and Dispose copy it to a
        /// local before the null check, so they never use a value cleared between the check and the
        /// call.
        /// </summary>
        private volatile LookupBase m_Lookup;
        private bool m_HasChange = false;
        private RALROVO.ApplicationModel.Infrastructure.Document.Item m_Device;
        /// <summary>
        /// Becomes true when a view is added or removed. DiscardChanges sets it back to false, and
        /// UpdateHasChange combines it with the per-view flags.
        /// </summary>
        private bool m_HasCollectionChange = false;
        private bool m_CanCommit;
        private IDisposable m_UserRightsSubscription;
        private string m_ErrorMessage;
        /// <summary>
        /// Rebuilt by UpdateDeployPlatforms. Null only before the first rebuild, which
        /// GetInternalGroups and UpdateCanCommit both allow for.
        /// </summary>
        private IUserRightsValidator[] m_Validators;
        private IDisposable m_DeployPlatformsSubscriptions;

        /// <summary>
        /// Kept in step with the validators' read groups by UpdateGroupRightsData, which edits the
        /// list in place rather than replacing it.
        /// </summary>
        private readonly ObservableCollectionEx<GroupsParameters> m_InternalGroupsRead;

        private readonly ObservableCollectionEx<GroupsParameters> m_InternalGroupsReadWrite;

        /// <summary>
        /// Property-change handlers on the current views. They are disposed and recreated as a
        /// whole on every change to Children.
        /// </summary>
        private IDisposable m_ViewSubscriptions;
        #endregion

        #region Properties

        public BitmapSource Icon => BitmapCache.GetCreate(
            "pack://application:,,,/RALROVO.SharkPLC.IDE.Hmi.Base;component/Resources/Images/userRights_16_enabled.png");

        public string Name => GT._("HMI User Rights");

        public RALROVO.ApplicationModel.Infrastructure.Document.Item Device => m_Device;

        public IParentInfo<object> ParentInfo { get; private set; }

        public bool CanCommit
        {
            get { return m_CanCommit; }
            set { DoPropertyChange(ref m_CanCommit, nameof(CanCommit), value); }
        }

        public bool HasChange
        {
            get { return m_HasChange; }
            set { DoPropertyChange(ref m_HasChange, nameof(HasChange), value); }
        }

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value); }
        }

        public RALROVO.Core.Collections.IObservableList<GroupsParameters> InternalGroupsRead => m_InternalGroupsRead;

        public RALROVO.Core.Collections.IObservableList<GroupsParameters> InternalGroupsReadWrite =>
            m_InternalGroupsReadWrite;

        /// <summary>
        /// Reads and writes the rights property on the device. It can be null when nothing is
        /// stored yet, which the constructor and CommitChanges handle.
        /// </summary>
        public IEnumerable<UserRightsParameters> UserRights
        {
            get { return UserRightsProperties.UserRightProperty.Get(m_Device); }
            set { UserRightsProperties.UserRightProperty.Set(m_Device, value); }
        }

        #endregion

        #region Constructors

        public UserRightsEditor(RALROVO.ApplicationModel.Infrastructure.Document.Item device) : base(true)
        {
            ParentInfo = new ParentInfo();
            m_Device = device;
            Children = new ObservableCollectionImpl<UserRightsEditorUserParametersView>();
            m_InternalGroupsRead = new ObservableCollectionEx<GroupsParameters>();
            m_InternalGroupsReadWrite = new ObservableCollectionEx<GroupsParameters>();

            // Registers a lookup for this editor that lists the editor as the selectable object.
            // OnFocused and Dispose add it to and remove it from the parent lookup.
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, _ => new CompositeLookup());
            m_Lookup.SetValue("ISelectable", new object[] { this });

            ContextsList.Add(this);

            InitializeCommands();

            // Any change to the stored rights, from any source, discards the pending edits and
            // rebuilds the views from the stored value.
            m_UserRightsSubscription = m_Device.AddPropertyChangedHandler(_ => DiscardChanges(),
                UserRightsProperties.UserRightProperty.Name);

            // Runs before the views are created, so validators and group lists already exist when
            // adding children triggers UpdateCanCommit.
            UpdateDeployPlatforms();
            var deviceRef = m_Device.GetRef();
            // The first solution item matched by WhereIsItem("deploy"). Its Groups property is
            // watched below, because the group lists depend on it.
            var groups = ((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["solution_items"])
                .WhereIsItem("deploy")
                .FirstOrDefault() as RALROVO.ApplicationModel.Infrastructure.Document.Item;

            m_DeployPlatformsSubscriptions = CompoundDisposable.Create(
                m_Device.AddPropertyChangedHandler(_ => UpdateDeployPlatforms(),
                    TerminalProperties.HwCapabilities.Name, ControllerProperties.HwCapabilities.Name),
                HwEvents.HWCapabilitiesChanged.Subscribe(_ => UpdateDeployPlatforms(), ThreadOption.UIThread,
                    _ => deviceRef.Element == _),
                groups.AddPropertyChangedHandler(
                    _ => UpdateDeployPlatforms(), GroupsProperties.Groups.Name)
            );

            // Without stored rights, the default data is shown.
            var initialUsers = UserRights ?? UserRightsParameters.GetDefaultData();
            // Adding children goes through OnChildrenCollectionChanged, which sets
            // m_HasCollectionChange. Saving and restoring the flag keeps the initial load from
            // counting as an edit.
            var originalvalue = m_HasCollectionChange;
            foreach (var userright in initialUsers)
                Children.Add(new UserRightsEditorUserParametersView(userright));
            m_HasCollectionChange = originalvalue;
            UpdateHasChange();

            // When the device had no stored rights, the defaults are marked as a collection change
            // and committed at once. CommitChanges still returns early if validation blocked
            // CanCommit.
            if (UserRights == null)
            {
                m_HasCollectionChange = true;
                UpdateHasChange();
                CommitChanges();
            }
        }

        public static UserRightsEditor CreatePlaceholder() => new UserRightsEditor();

        /// <summary>
        /// Uses base(false) and sets none of the fields, so the instance has no device, lookup or
        /// subscriptions.
        /// </summary>
        private UserRightsEditor() : base(false)
        {
        }

        #endregion
        #region Methods

        private void InitializeCommands()
        {
            // The AddUser command runs OnAddUser, and its can-execute uses the global solution
            // predicate.
            CommandList.AddRange(new[]
            {
                new RoutedCommandModel<string>(UserRightsEditorCommands.AddUser, OnAddUser, _ => SolutionRules.GlobalCommandCanExecutePredicate(_))
            });
        }

        /// <summary>
        /// Collects the validator of each resolved platform that implements IUserRightsValidator.
        /// With no platforms the array is empty, so the group lists empty out and validation is
        /// skipped.
        /// </summary>
        private void UpdateDeployPlatforms()
        {
            var platforms = GetPlatforms(m_Device) ?? Enumerable.Empty<DeployPlatformRegistration>();
            var validators = new List<IUserRightsValidator>();

            foreach (var platform in platforms)
            {

                if (platform.Validator is IUserRightsValidator)
                    validators.Add((IUserRightsValidator)platform.Validator);

            }

            m_Validators = validators.ToArray();


            UpdateGroupRightsData();
        }

        /// <summary>
        /// Syncs each list in place. Items still in the new set stay where they are and are struck
        /// from the set. Items no longer in it are removed. What is left in the set is then
        /// appended. For example, list [A,B] and read set {B,C}: A is removed, B stays, and C is
        /// appended, giving [B,C].
        /// </summary>
        private void UpdateGroupRightsData()
        {
            var internalGroups = GetInternalGroups();
            // A group whose AllowRead and AllowWrite both hold appears in both lists.
            var readGroups = internalGroups.Where<GroupsParameters>(new Func<GroupsParameters, bool>(GroupsParametersInternalProperties.AllowRead.Get)).ToHashSet<GroupsParameters>();
            var readWriteGroups = internalGroups.Where<GroupsParameters>(new Func<GroupsParameters, bool>(GroupsParametersInternalProperties.AllowWrite.Get)).ToHashSet<GroupsParameters>();
            var readIndex = 0;
            while (readIndex < this.m_InternalGroupsRead.Count)
            {
                // The index advances only when the item stays, because RemoveAt shifts the next
                // item into the current slot.
                if (!readGroups.Remove(this.m_InternalGroupsRead[readIndex]))
                {
                    this.m_InternalGroupsRead.RemoveAt(readIndex);
                }
                else
                {
                    ++readIndex;
                }
            }

            foreach (GroupsParameters groupsParameters in readGroups)
            {
                this.m_InternalGroupsRead.Add(groupsParameters);
            }

            var readWriteIndex = 0;
            while (readWriteIndex < this.m_InternalGroupsReadWrite.Count)
            {
                if (!readWriteGroups.Remove(this.m_InternalGroupsReadWrite[readWriteIndex]))
                {
                    this.m_InternalGroupsReadWrite.RemoveAt(readWriteIndex);
                }
                else
                {
                    ++readWriteIndex;
                }
            }

            foreach (GroupsParameters groupsParameters in readWriteGroups)
            {
                this.m_InternalGroupsReadWrite.Add(groupsParameters);
            }

            this.UpdateCanCommit();
        }

        /// <summary>
        /// Union of the special groups from all validators. The HashSet drops repeats by
        /// GroupsParameters equality.
        /// </summary>
        private HashSet<GroupsParameters> GetInternalGroups()
        {
            var internalGroups = new HashSet<GroupsParameters>();
            var validators = m_Validators;
            if (validators != null)
            {
                foreach (IUserRightsValidator validator in validators)
                {
                    foreach (var groupsParameters in validator.GetSpecialGroups())
                        internalGroups.Add(groupsParameters);
                }
            }
            return internalGroups;
        }

        /// <summary>
        /// Controller capabilities are tried first. Terminal capabilities are used only when the
        /// controller ones are not a deploy-platforms device, and null is returned when neither is.
        /// </summary>
        private IEnumerable<DeployPlatformRegistration> GetPlatforms(RALROVO.ApplicationModel.Infrastructure.Document.Item device)
        {
            var controllerHwCapabilities = ControllerProperties.HwCapabilities.Get(device);
            if (DeployPlatformsManager.Current.IsDeployPlatformsDevice(controllerHwCapabilities))
                return DeployPlatformsManager.Current.ResolvePlatforms(controllerHwCapabilities);
            var hwCapabilities = TerminalProperties.HwCapabilities.Get((object)device);
            if (DeployPlatformsManager.Current.IsDeployPlatformsDevice(hwCapabilities))
                return DeployPlatformsManager.Current.ResolvePlatforms(hwCapabilities);
            return null;
        }

        /// <summary>
        /// Only Add and Remove mark a collection change. Reset from Clear, Replace and Move leave
        /// the flag as it is.
        /// </summary>
        protected override void OnChildrenCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    m_HasCollectionChange = true;
                    break;
                case NotifyCollectionChangedAction.Remove:
                    m_HasCollectionChange = true;
                    break;
            }

            // The old handlers are dropped and every current view is subscribed again, so views
            // that were removed stop reporting and new ones start.
            if (m_ViewSubscriptions != null)
                m_ViewSubscriptions.Dispose();
            UpdateHasChange();
            UpdateCanCommit();
            m_ViewSubscriptions =
                Children.Select<UserRightsEditorUserParametersView, IDisposable>(ch => ch.AddPropertyChangedHandler(
                        (view, propName) =>
                        {
                            // The handler receives every property name and filters here. HasChange
                            // recomputes the dirty state, and the listed edit properties trigger
                            // validation.
                            if (propName == "HasChange")
                                UpdateHasChange();
                            else if (propName == "HasErrors" || propName == "Password" || propName == "Name" ||
                                     propName == "CheckBoxCheckStateReadWrite" || propName == "CheckBoxCheckStateRead")
                                UpdateCanCommit();
                        }, string.Empty))
                    .ToDisposable();
        }

        /// <summary>
        /// Validates the committed versions of all views with each validator. The first result at
        /// Error level or above sets ErrorMessage, stops both loops and blocks committing. With no
        /// validators, the message is cleared and committing is allowed.
        /// </summary>
        private void UpdateCanCommit()
        {
            var hasBlockingError = false;
            if (m_Validators != null && m_Validators.Length != 0)
            {
                var committedUsers = Children.Select<UserRightsEditorUserParametersView, UserRightsParameters>(ch => ch.CreateCommitedVersion()).ToArray();
                var validators = m_Validators;
                if (validators != null)
                {
                    foreach (var validator in validators)
                    {
                        foreach (var validationResult in validator.ValidateUsers(m_Device, committedUsers))
                        {
                            if (validationResult.Level >= ValidationResult.Levels.Error)
                            {
                                ErrorMessage = validationResult.Message;
                                hasBlockingError = true;
                                // Leaves only the inner loop. The check after it breaks the outer
                                // loop.
                                break;
                            }
                        }
                        if (hasBlockingError)
                            break;
                    }
                }
            }
            if (!hasBlockingError)
                ErrorMessage = null;
            CanCommit = !hasBlockingError;
        }

        private void UpdateHasChange()
        {
            // True if views were added or removed, or if any single view reports unsaved edits.
            HasChange = m_HasCollectionChange || Children.Any<UserRightsEditorUserParametersView>(ch => ch.HasChange);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnFocused()
        {
            var lookup = m_Lookup;
            if (lookup != null)
                ParentInfo.Lookup().AddChild(lookup);
        }

        /// <summary>
        /// Does nothing unless there are edits and validation passed. Wrapped users that are also
        /// stored count as common, and the others count as new. New users' views commit into their
        /// own wrapped items. Common users are replaced by committed copies, and stored users that
        /// no view wraps are dropped. For example, stored [A,B] with views wrapping [B,C] gives new
        /// [C] and common [B], and the stored result is C plus a committed copy of B.
        /// </summary>
        public void CommitChanges()
        {
            if (!HasChange || !CanCommit)
                return;
            // With nothing stored, every wrapped user counts as new.
            var storedUsers = (UserRights ?? Enumerable.Empty<UserRightsParameters>()).ToList();
            var childViews = Children.ToList();
            var editedUsers = childViews.Select(ch => ch.WrappedItem).ToList();
            var commonUsers = storedUsers.Where<UserRightsParameters>(user => editedUsers.Contains(user)).ToList();
            var newUsers = editedUsers.Except(storedUsers).ToList();
            foreach (var child in childViews.OfType<UserRightsEditorUserParametersView>().Where(ch => newUsers.Contains(ch.WrappedItem)))
                child.CommitChanges();
            editedUsers.RemoveRange(commonUsers);
            editedUsers.AddRange(childViews.OfType<UserRightsEditorUserParametersView>().Where(ch => commonUsers.Contains(ch.WrappedItem)).Select(ch => ch.CreateCommitedVersion()));
            // Sorted by name before storing, so the stored order does not follow the view order.
            UserRights = editedUsers.OrderBy(a => a.Name).ToArray();
            HasChange = false;
        }

        /// <summary>
        /// Rebuilds every view from the stored rights, then clears the collection flag that the
        /// re-adding had set.
        /// </summary>
        public void DiscardChanges()
        {
            Children.Clear();
            foreach (var userright in UserRights)
                Children.Add(new UserRightsEditorUserParametersView(userright));
            m_HasCollectionChange = false;
            UpdateHasChange();
        }

        public IRalrovoSerializable Copy()
        {
            throw new NotSupportedException();
        }

        public bool CanCopy()
        {
            return false;
        }

        public void Paste(IRalrovoSerializable o)
        {
            // CanPaste limits pasting to this type, so the cast holds for callers that check
            // CanPaste first.
            var userRightsParameters = (UserRightsParameters)o;
            // Only the name and groups are taken from the pasted user. The name is made unique
            // among current views, the password is a new random one and all four flags start
            // false.
            Children.Add(new UserRightsEditorUserParametersView(new UserRightsParameters(GetUniqueName(userRightsParameters.Name), UserRightsParameters.NewDefaultPassword(), userRightsParameters.ReadWriteGroups, userRightsParameters.ReadGroups, false, false, false, false)));
        }

        public bool CanPaste(IRalrovoSerializable o)
        {
            return o is UserRightsParameters;
        }

        /// <summary>
        /// Removes selected views except admin or default users. The index advances only past kept
        /// views, because RemoveAt shifts the rest down.
        /// </summary>
        public void Delete()
        {
            var index = 0;
            while (index < Children.Count)
            {
                if (Children[index].IsSelected && !Children[index].IsAdmin && !Children[index].IsDefault)
                    Children.RemoveAt(index);
                else
                    ++index;
            }
        }

        /// <summary>
        /// Uses the same condition as Delete, so it is true exactly when Delete would remove at
        /// least one view.
        /// </summary>
        public bool CanDelete()
        {
            for (var index = 0; index < Children.Count; ++index)
            {
                if (Children[index].IsSelected && !Children[index].IsAdmin && !Children[index].IsDefault)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Uniqueness is checked only against the names of the current views, including unsaved
        /// ones.
        /// </summary>
        private string GetUniqueName(string name)
        {
            return SolutionRules.DetermineNonCollidingNewName(name,
                Children.Select<UserRightsEditorUserParametersView, string>(a => a.Name).ToArray());
        }

        /// <summary>
        /// Each field is set to null after it is released, so a second call does nothing more.
        /// </summary>
        public void Dispose()
        {
            var lookup = m_Lookup;
            if (lookup != null)
                ParentInfo.Lookup().RemoveChild(lookup);
            m_Lookup = null;
            if (m_ViewSubscriptions != null)
            {
                m_ViewSubscriptions.Dispose();
                m_ViewSubscriptions = null;
            }
            if (m_DeployPlatformsSubscriptions != null)
            {
                m_DeployPlatformsSubscriptions.Dispose();
                m_DeployPlatformsSubscriptions = null;
            }
            if (m_UserRightsSubscription != null)
            {
                m_UserRightsSubscription.Dispose();
                m_UserRightsSubscription = null;
            }
        }

        private void OnAddUser(string x)
        {
            // First throws if the device's parent has no default group. The group's ID string is
            // used for both the read-write and the read groups.
            var defaultGroup = GroupsProperties.Groups.Get(this.m_Device.Parent).First(a => a.IsDefault);
            var defaultGroupId = defaultGroup.ID.ToString();

            // The name is built from "User" and made unique among the current views, and all four
            // flags start false.
            this.Children.Add(new UserRightsEditorUserParametersView(new UserRightsParameters(this.GetUniqueName("User"),
                UserRightsParameters.NewDefaultPassword(), defaultGroupId, defaultGroupId, false, false, false, false)));
        }
        #endregion

    }
}
