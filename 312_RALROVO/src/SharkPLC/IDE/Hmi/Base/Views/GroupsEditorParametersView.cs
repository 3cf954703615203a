using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Hmi.Base.Resources;
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
    /// <summary>
    /// View wrapper for Group list items.
    /// </summary>
    public class GroupsEditorParametersView : ModelViewModel<GroupsParameters>, INotifyDataErrorInfo, ISelectable, ICopyPaste, IChild<GroupsEditor>, IEditable, IHiddeable
    {
        /// <summary>
        /// Inclusive upper bound for a group ID; DataValidation rejects values above it but accepts
        /// exactly 1000000, which still fits in an int for the later Convert.ToInt32 calls.
        /// </summary>
        private const int MaxIDValue = 1000000;

        #region ------- Field -------

        private IParentInfo<GroupsEditor> m_ParentInfo;

        private bool m_HasChange;
        private string m_Name;
        private string m_ID;
        private bool m_IsDefault;

        private readonly Dictionary<string, List<string>> m_ModelErrors;
        /// <summary>
        /// A boolean used when a validation needs to be done on another field from within the current field
        /// </summary>
        public bool m_Validation;

        private LookupBase m_Lookup;

        #endregion ------- Field -------

        #region ------- Controller -------

        /// <param name="parameters">The model of the view model.</param>
        public GroupsEditorParametersView(GroupsParameters parameters) : base("default", parameters)
        {
            // Groups whose model ID is negative are hidden; the same rule is reapplied whenever ID
            // changes, but it reads the model ID, which only changes on commit.
            IsVisible = this.WrappedItem.ID >= 0;

            this.ParentInfo = new ParentInfo<GroupsEditor>();
            m_ModelErrors = new Dictionary<string, List<string>>();

            m_Lookup = GlobalContext.LookupManager.GetLookup(
                this,
                x => new CompositeLookup(), true);
            m_Lookup.SetValue("ISelectable", new Object[] { this, this.WrappedItem });

            if (!string.IsNullOrEmpty(this.WrappedItem.Name))
            {
                Name = this.WrappedItem.Name;
            }

            // An ID of 0 is treated as unset, so ID stays null and validation reports it as
            // non-numeric rather than required, because only an empty string gives the required
            // message.
            if (this.WrappedItem.ID != 0)
            {
                ID = this.WrappedItem.ID.ToString();
            }

            // IsDefault is only copied for groups with a non-zero ID; for a new group it stays
            // false.
            if (this.WrappedItem.ID != 0)
            {
                IsDefault = this.WrappedItem.IsDefault;
            }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Every edit of Name, ID or IsDefault revalidates both fields, since a change in one
            // group can make or break the uniqueness of others.
            if (propertyName.Equals("Name"))
            {
                PerformValidation();
            }
            if (propertyName.Equals("ID"))
            {
                PerformValidation();
                IsVisible = this.WrappedItem.ID >= 0;
            }
            if (propertyName.Equals("IsDefault"))
            {
                PerformValidation();
            }
        }
        #endregion ------- Controller -------

        #region ------- Properties -------

        /// <summary>
        /// Gets or sets the parent wrapper.
        /// </summary>
        public IParentInfo<GroupsEditor> ParentInfo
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
        /// <summary>
        /// Gets/sets the flag that indicates if the property has to be saved
        /// </summary>
        public bool HasChange
        {
            get
            {
                return m_HasChange;
            }
            set
            {
                DoPropertyChange(ref m_HasChange, "HasChange", value);
            }
        }
        /// <summary>
        /// Gets or sets the Name.
        /// </summary>
        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                DoPropertyChange(ref m_Name, "Name", value);
            }
        }
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        public string ID
        {
            get
            {
                return m_ID;
            }
            set
            {
                DoPropertyChange(ref m_ID, "ID", value);
            }
        }
        /// <summary>
        /// Gets or sets the boolean value for the Default state.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                return m_IsDefault;
            }
            set
            {
                DoPropertyChange(ref m_IsDefault, "IsDefault", value);
            }
        }

        public bool HasErrors
        {
            get
            {
                // True if any property has at least one message; properties that were validated
                // clean keep an empty list and do not count.
                return m_ModelErrors.Values.Any(rec => rec.Count > 0);
            }
        }

        #endregion ------- Properties -------

        #region ------- Events -------

        /// <summary>
        /// Defines the method that is applied for sending the error change notification.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        #endregion ------- Events -------

        #region ------- Methods -------

        /// <summary>
        /// Performs the validation of all the fields
        /// </summary>
        public void PerformValidation()
        {
            DataValidation();
        }

        /// <summary>
        /// Gets the error list for a given property name.
        /// </summary>
        /// <param name="propertyName">The property name for which we are requesting the error message.</param>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null)
            {
                // Returning null for a null property name means no entity-level errors are
                // reported.
                return default;
            }
            // Unvalidated properties yield null, which WPF treats as no errors.
            m_ModelErrors.TryGetValue(propertyName, out List<string> dlt);
            return dlt;
        }

        /// <summary>
        /// Performs the validation of the properties
        /// </summary>
        private void DataValidation()
        {
            // Without a parent there are no siblings to compare against, so all validation is
            // skipped and no error lists are created.
            if (ParentInfo.Parent != null)
            {
                //NAME VALIDATION
                if (!m_ModelErrors.TryGetValue(nameof(this.Name), out List<string> nameErrors))
                {
                    nameErrors = new List<string>();
                }
                else
                {
                    // The existing list is reused and cleared so stale messages from the previous
                    // pass do not remain.
                    nameErrors.Clear();
                }
                if (!String.IsNullOrWhiteSpace(this.Name))
                {
                    Regex ItemRegex = new Regex("^[A-Za-z\\d_-]+$");
                    if (!(ItemRegex.IsMatch(Name)))
                    {
                        nameErrors.Add(Strings.GroupName_NotAllowedChars);
                    }
                    else
                    {
                        // Only groups currently without errors take part in the check; a duplicate
                        // name in a group that already has errors does not make this one
                        // non-unique. Names are compared case-insensitively, so "Admin" and
                        // "admin" collide.
                        var names = ParentInfo.Parent.Children
                            .Where(a => a != this && !a.HasErrors)
                            .Select(a => a.Name.ToLowerInvariant())
                            .ToList();
                        // This group is flagged when any other group already uses its name.
                        if (names.Any(x => x == Name.ToLowerInvariant()))
                        {
                            nameErrors.Add(Strings.GroupName_IsNotUnique);
                        }
                    }
                }
                else
                {
                    nameErrors.Add(Strings.GroupName_CannotBeEmpty);
                }
                m_ModelErrors[nameof(this.Name)] = nameErrors;
                PropertyErrorsChanged(nameof(this.Name));

                //ID VALIDATION
                if (!m_ModelErrors.TryGetValue(nameof(this.ID), out List<string> idErrors))
                {
                    idErrors = new List<string>();
                }
                else
                {
                    idErrors.Clear();
                }
                if (!String.IsNullOrWhiteSpace(this.ID))
                {
                    // The digit check runs before parsing so signs, spaces and separators give the
                    // numeric-only message instead of a parse failure.
                    if (this.ID.All(char.IsDigit))
                    {
                        // A digit string too long for a long fails here, e.g. twenty nines.
                        if (long.TryParse(this.ID, out long result))
                        {
                            if (result <= MaxIDValue)
                            {
                                // Sibling IDs are compared as ints, so "007" and "7" count as the
                                // same ID; this group is flagged when any other group uses its ID.
                                if (ParentInfo.Parent.Children.Where(a => a != this && !a.HasErrors).Any(x => Convert.ToInt32(x.ID) == result))
                                {
                                    idErrors.Add(Strings.GroupID_IsNotUnique);
                                }
                            }
                            else
                            {
                                idErrors.Add(Strings.GroupID_MaxValue);
                            }
                        }
                        else
                        {
                            idErrors.Add(Strings.GroupID_NotRecognizedInteger);
                        }
                    }
                    else
                    {
                        idErrors.Add(Strings.GroupID_OnlyNumericAllowed);
                    }
                }
                else
                {
                    // An empty string means required; a whitespace-only string counts as
                    // non-numeric.
                    if (ID == string.Empty)
                    {
                        idErrors.Add(Strings.GroupID_IsRequired);
                    }
                    else
                    {
                        idErrors.Add(Strings.GroupID_OnlyNumericAllowed);
                    }
                }
                m_ModelErrors[nameof(this.ID)] = idErrors;
                PropertyErrorsChanged(nameof(this.ID));

                #region RefreshParents

                //Refresh all the other fields, by going through all the items if one item is in HasErrors

                foreach (var child in ParentInfo.Parent.Children.Where(a => a.HasErrors == true && a != this && !m_Validation))
                {
                    child.m_Validation = true;
                    child.PerformValidation();
                }
                // Reset here so the next user edit again refreshes the siblings.
                m_Validation = false;
                #endregion RefreshParents

                #region CommitDataChange

                // Check if the validation is complete and if the commit buttontcan be made active or not
                CheckCanCommit(idErrors, nameErrors);
                #endregion CommitDataChange
            }
            // Called again outside the parent check; with no parent CheckCanCommit does nothing.
            CheckCanCommit();
        }

        /// <summary>
        /// Method used to check if the commit step can be performed
        /// </summary>
        /// <param name="idErrors">A field added that can have errors if there's any</param>
        /// <param name="nameErrors">A field added that can have errors if there's any</param>
        public void CheckCanCommit(List<string> idErrors = null, List<string> nameErrors = null)
        {
            // Both branches mark this group and the parent as changed; only CanCommit depends on
            // whether any group has errors. The two list arguments are not read.
            if (ParentInfo.Parent != null)
            {
                if (!ParentInfo.Parent.Children.Where(a => a.HasErrors).Any())  // If no group has an error
                {
                    HasChange = true;
                    ParentInfo.Parent.HasChange = true;
                    ParentInfo.Parent.CanCommit = true;
                }
                else
                {
                    HasChange = true;
                    ParentInfo.Parent.HasChange = true;
                    ParentInfo.Parent.CanCommit = false;
                }
            }
        }

        /// <summary>
        /// Method used to raise the error changed on property passed in parameter
        /// </summary>
        /// <param name="propertyName">The property on which the validation should be made/raised</param>
        public void PropertyErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        protected override void OnSelected()
        {
            // The lookup is attached to the enclosing editor's lookup while selected and detached
            // on deselection, so the editor exposes the selected group and its model.
            LookupBase parentLookup = GlobalContext.LookupManager.GetLookup(this.GetPredecessor<GroupsEditor>(), true);
            LookupBase newParamLookup = m_Lookup;
            if ((newParamLookup != null) && (parentLookup != null))
            {
                parentLookup.AddChild(newParamLookup);
            }
        }

        protected override void OnDeselected()
        {
            LookupBase parentLookup = GlobalContext.LookupManager.GetLookup(this.GetPredecessor<GroupsEditor>(), true);
            LookupBase newParamLookup = m_Lookup;
            if ((newParamLookup != null) && (parentLookup != null))
            {
                parentLookup.RemoveChild(newParamLookup);
            }
        }
        #region Copy & Paste
        /// <summary>
        /// The group can always be copied.
        /// </summary>
        public bool CanCopy()
        {
            return true;
        }

        public IRalrovoSerializable Copy()
        {
            // A copy is a new detached model carrying the pending, uncommitted values.
            return CreateCommitedVersion();
        }

        /// <summary>
        /// No paste capability for the group.
        /// </summary>
        public bool CanPaste(IRalrovoSerializable o)
        {
            return false;
        }

        /// <summary>
        /// No paste capability for the group.
        /// </summary>
        public void Paste(IRalrovoSerializable o)
        {
            throw new NotSupportedException();
        }
        #endregion Copy & Paste

        #endregion ------- Methods -------

        #region CommittingData

        /// <summary>
        /// Method that is applied to make the change.
        /// </summary>
        public void CommitChanges()
        {
            this.WrappedItem.Name = Name;
            // Assumes ID passed validation; a null ID converts to 0 and a non-numeric one throws.
            this.WrappedItem.ID = Convert.ToInt32(ID);
            this.WrappedItem.IsDefault = IsDefault;
            HasChange = false;
        }

        /// <summary>
        /// Method used to create the model with updated values
        /// </summary>
        public GroupsParameters CreateCommitedVersion()
        {
            GroupsParameters model = new GroupsParameters();
            // The model is deep-copied first so properties not edited here are kept, then the
            // edited fields overwrite it.
            Factory.Current.DeepInto(this.WrappedItem, model);
            if (int.TryParse(ID, out int id))
                model.ID = id;
            model.IsDefault = IsDefault;
            model.Name = Name;
            return model;
        }

        /// <summary>
        /// Method that is applied to make the change.
        /// </summary>
        public void DiscardChanges()
        {
            // Only the flag is reset; the pending Name, ID and IsDefault values stay as edited.
            HasChange = false;
        }

        #endregion CommittingData
    }

    /// <summary>
    /// Selectable group entry in the user rights editor; it tracks whether its selection differs
    /// from the state it was created with.
    /// </summary>
    public class UserRightsEditorGroupsParametersView : PropertyChangedNotifierBase
    {
        private string m_Name;
        private int m_Id;
        private bool m_Selected;

        private bool m_InitialState;

        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                DoPropertyChange(ref m_Name, "Name", value);
            }
        }
        public int ID
        {
            get
            {
                return m_Id;
            }
            set
            {
                DoPropertyChange(ref m_Id, "ID", value);
            }
        }
        public bool Selected
        {
            get
            {
                return m_Selected;
            }
            set
            {
                // IsChanged is captured before the change so its notification is raised only when
                // the comparison with the initial state actually flips.
                var prevState = IsChanged;

                DoPropertyChange(ref m_Selected, "Selected", value);

                if (prevState != IsChanged)
                {
                    RaisePropertyChanged(nameof(IsChanged));
                }
            }
        }

        public bool IsChanged => m_InitialState != m_Selected;

        public bool IsFiltered { get; private set; }

        public UserRightsEditorGroupsParametersView(string name, int id, bool isSelected = false, bool isFiltered = false)
        {
            m_Name = name;
            m_Id = id;
            // The initial state is fixed here; later selections are compared against it, so
            // selecting and then deselecting returns IsChanged to false.
            m_Selected = m_InitialState = isSelected;
            IsFiltered = isFiltered;
        }
    }
}
