/*
 * Backs the editor row for one user account: it copies the wrapped UserRightsParameters into
 * editable fields, validates the name and password against the sibling accounts, and builds two
 * selectable group lists (read and read-write) from the "Groups" property of the solution's deploy
 * item. Edits raise change flags on this view and on its parent UserRightsEditor, and validation
 * decides whether the parent may commit. Group selections travel as semicolon-separated ID
 * strings; a "locked" flag per list means all groups are granted. CommitChanges writes the edits
 * back to the wrapped item, and CreateCommitedVersion builds a new detached copy instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Data;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Hmi.Base.Resources;
using Collections = RALROVO.Core.Extensions.Collections;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
    public class UserRightsEditorUserParametersView : ModelViewModel<UserRightsParameters>, INotifyDataErrorInfo, ISelectable, ICopyPaste, IChild<UserRightsEditor>,IEditable                                                                        
    {
        /// <summary>
        /// Link to the owning editor; most setters and handlers reach the editor through Parent to
        /// raise its HasChange and CanCommit flags.
        /// </summary>
        public IParentInfo<UserRightsEditor> ParentInfo { get; set; }

        /// <summary>
        /// Set by any edit, cleared after a commit, a discard or a reload of the groups from the
        /// deploy item.
        /// </summary>
        public bool HasChange { get; private set; }

        private string m_Name;
        /// <summary>
        /// Every assignment revalidates before notifying, so the binding already sees the new
        /// errors when it rereads the value.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set
            {
                m_Name = value;
                PerformValidation();
                RaisePropertyChanged("Name");
            }
        }

        private string m_Password;

        /// <summary>
        /// Revalidates the name and the password together, so changing either one refreshes the
        /// errors of both.
        /// </summary>
        public string Password
        {
            get { return m_Password; }
            set
            {
                m_Password = value;
                PerformValidation();
                RaisePropertyChanged("Password");
            }
        }


        /// <summary>
        /// Committed read-write group IDs read from the wrapped item, not the current selection in
        /// ReadWriteGroups.
        /// </summary>
        public string ReadWriteGroupsString
        {
            get { return UserRightsParameters.ReadWriteGroupsProperty.Get(WrappedItem); }
        }


        /// <summary>
        /// Committed read group IDs from the wrapped item; GetSelectedGroupIdsRead parses this
        /// string.
        /// </summary>
        public string ReadGroupsString
        {
            get { return UserRightsParameters.ReadGroupsProperty.Get(WrappedItem); }
        }

        private bool m_IsDefault;

        /// <summary>
        /// Marks this row and the parent editor as changed even when the value is unchanged; a null
        /// Parent skips only the parent flag.
        /// </summary>
        public bool IsDefault
        {
            get { return m_IsDefault; }
            set
            {
                HasChange = true;
                if (ParentInfo.Parent != null)
                {
                    ParentInfo.Parent.HasChange = true;
                }
                m_IsDefault = value;
                RaisePropertyChanged("IsDefault");
            }
        }


        private bool m_IsAdmin;
        /// <summary>
        /// Same change marking as IsDefault; the flag is written to the wrapped item only in
        /// CommitChanges.
        /// </summary>
        public bool IsAdmin
        {
            get { return m_IsAdmin; }
            set
            {
                HasChange = true;
                if (ParentInfo.Parent != null)
                {
                    ParentInfo.Parent.HasChange = true;
                }
                
                m_IsAdmin = value;
                RaisePropertyChanged("IsAdmin");
            }
        }

        private ItemsChangeObservableCollection<UserRigthsEditorGroupsParametersView> m_ReadWriteGroups;

        /// <summary>
        /// The constructor subscribes to CollectionChanged on the instance it creates, so replacing
        /// the collection through this setter leaves the new one without the change handler.
        /// </summary>
        public ItemsChangeObservableCollection<UserRigthsEditorGroupsParametersView> ReadWriteGroups
        {
            get { return m_ReadWriteGroups; }
            set
            {
                m_ReadWriteGroups = value;
                OnPropertyChanged("ReadWriteGroups");
            }
        }

        private ItemsChangeObservableCollection<UserRigthsEditorGroupsParametersView> m_ReadGroups;

        public ItemsChangeObservableCollection<UserRigthsEditorGroupsParametersView> ReadGroups
        {
            get { return m_ReadGroups; }
            set
            {
                m_ReadGroups = value;
                OnPropertyChanged("ReadGroups");
            }
        }

        

        /// <summary>
        /// Builds a fresh filtered list on each read, so adding items to the returned list does not
        /// alter ReadWriteGroups.
        /// </summary>
        public List<UserRigthsEditorGroupsParametersView> SelectedModelsReadWrite
        {
            get { return ReadWriteGroups.Where(a => a.Selected).ToList(); }
           
        }

        public List<UserRigthsEditorGroupsParametersView> SelectedModelsRead
        {
            get { return ReadGroups.Where(a => a.Selected).ToList(); }

        }


        /// <summary>
        /// Text for the collapsed group selector: "All" when the list is locked, otherwise the
        /// selected names joined, e.g. "Admins, Operators", or an empty string when none are
        /// selected.
        /// </summary>
        public string SelectedItemsTextReadWrite
        {
            get
            {
                List<string> names = ReadWriteGroups.Where(a => a.Selected).Select(a => a.Name).ToList();
                if (IsGroupsLockedReadWrite)
                {
                    return "All";
                }
                return String.Join(", ", names);
            }
        }

        public string SelectedItemsTextRead
        {
            get
            {
                List<string> names = ReadGroups.Where(a => a.Selected).Select(a => a.Name).ToList();
                if (IsGroupsLockedRead)
                {
                    return "All";
                }
                return String.Join(", ", names);
            }
        }


        /// <summary>
        /// Tri-state for the "select all" check box: with 3 groups, 3 selected gives true, 1 or 2
        /// gives null (indeterminate) and 0 gives false; an empty list gives true because 0 equals
        /// 0.
        /// </summary>
        public bool? CheckBoxCheckStateReadWrite
        {
            get
            {
                int readWriteGroupsSize = ReadWriteGroups.Count();
                int readWriteGroupsSelectedSize = SelectedModelsReadWrite.Count();
                if (readWriteGroupsSelectedSize == readWriteGroupsSize)
                    return true;
                if (readWriteGroupsSelectedSize > 0)
                    return null;

                return false;
            }
        }

        /// <summary>
        /// Same tri-state rule as CheckBoxCheckStateReadWrite, applied to ReadGroups.
        /// </summary>
        public bool? CheckBoxCheckStateRead
        {
            get
            {
                int readGroupsSize = ReadGroups.Count();
                int readGroupsSelectedSize = SelectedModelsRead.Count();
                if (readGroupsSelectedSize == readGroupsSize)
                    return true;
                if (readGroupsSelectedSize > 0)
                    return null;

                return false;
            }
        }



        private ListCollectionView m_ViewReadWrite;
        /// <summary>
        /// Wraps the same collection instance as m_ReadWriteGroups, so the Clear and AddRange calls
        /// in RefreshGroups show up in this view without rebuilding it.
        /// </summary>
        public ICollectionView ViewReadWrite
        {
            get { return m_ViewReadWrite; }
        }

        private ListCollectionView m_ViewRead;
        public ICollectionView ViewRead
        {
            get { return m_ViewRead; }
        }

        private string m_TextSearchReadWrite;

        /// <summary>
        /// Filters the visible read-write groups by a case-insensitive substring of the name, e.g.
        /// "adm" keeps "Admins"; null or empty clears the filter. The lambda captures the value, so
        /// each assignment installs a new filter.
        /// </summary>
        public string TextSearchReadWrite
        {
            get { return m_TextSearchReadWrite; }
            set
            {
                m_TextSearchReadWrite=value;
                OnPropertyChanged("TextSearchReadWrite");
                if (String.IsNullOrEmpty(value))
                {
                    // Dereferences ViewReadWrite, which exists only once the constructor has built
                    // the views at its end.
                    ViewReadWrite.Filter = null;
                    return;
                }
                ViewReadWrite.Filter =
                    o => ((UserRigthsEditorGroupsParametersView) o).Name.ToLowerInvariant()
                        .Contains(value.ToLowerInvariant());
            }
        }

        private string m_TextSearchRead;

        /// <summary>
        /// Same substring filter as TextSearchReadWrite, applied to ViewRead.
        /// </summary>
        public string TextSearchRead
        {
            get { return m_TextSearchRead; }
            set
            {
                m_TextSearchRead = value;
                OnPropertyChanged("TextSearchRead");
                if (String.IsNullOrEmpty(value))
                {
                    ViewRead.Filter = null;
                    return;
                }
                ViewRead.Filter =
                    o => ((UserRigthsEditorGroupsParametersView) o).Name.ToLowerInvariant()
                        .Contains(value.ToLowerInvariant());
            }
        }

        private bool m_IsGroupsLockedReadWrite;
        /// <summary>
        /// When true the read-write list means "all groups": GetModelsReadWrite preselects every
        /// group, and CreateCommitedVersion writes "All" instead of IDs.
        /// </summary>
        public bool IsGroupsLockedReadWrite
        {
            get
            {
                return m_IsGroupsLockedReadWrite;
            }
            set
            {
                m_IsGroupsLockedReadWrite = value;
               
                RaisePropertyChanged("IsGroupsLockedReadWrite");
                
            }
        }

        private bool m_IsGroupsLockedRead;
        /// <summary>
        /// Read-side counterpart of IsGroupsLockedReadWrite, set by the select-all and deselect-all
        /// read commands.
        /// </summary>
        public bool IsGroupsLockedRead
        {
            get
            {
                return m_IsGroupsLockedRead;
            }
            set
            {
                m_IsGroupsLockedRead = value;
                
                RaisePropertyChanged("IsGroupsLockedRead");
                
            }
        }
       
       

        /// <summary>
        /// Error lists keyed "Name" and "Password", which back GetErrors and HasErrors; the lists
        /// are reused and cleared on each validation.
        /// </summary>
        private Dictionary<string, List<string>> modelErrors = new Dictionary<string, List<string>>();
        /// <summary>
        /// Set on a sibling by DataValidation just before that sibling revalidates, and cleared
        /// when the sibling finishes.
        /// </summary>
        private bool m_Validation;

        private IDisposable m_GroupsSubscription;

        /// <summary>
        /// Order matters: the lock flags are copied before the group lists are built, so a locked
        /// list starts fully selected, and the CollectionChanged handlers are attached only after
        /// the initial fill.
        /// </summary>
        public UserRightsEditorUserParametersView(UserRightsParameters parameters)
            : base("default", parameters)
        {


            ParentInfo = new ParentInfo<UserRightsEditor>();
            
            // Per-view lookup holding this view and its wrapped item under "ISelectable";
            // OnSelected attaches it to the parent's lookup.
            m_Lookup = GlobalContext.LookupManager.GetLookup<UserRightsEditorUserParametersView, CompositeLookup>(this,
                x => new CompositeLookup(), true);
            m_Lookup.SetValue("ISelectable", new object[] { this, WrappedItem });

            // The deploy item owns the group definitions; both group lists, and the subscription
            // below, are read from it.
            m_Deploy =
                GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("deploy").FirstOrDefault() as Item;


            // Setting Name and Password here runs validation, which does any work only when a
            // Parent is already set.
            if (WrappedItem != null)
            {
                Name = WrappedItem.Name;
                Password = WrappedItem.Password;
                IsDefault = WrappedItem.IsDefault;
                IsAdmin = WrappedItem.IsAdmin;
                IsGroupsLockedRead = WrappedItem.IsReadGroupsLocked;
                IsGroupsLockedReadWrite = WrappedItem.IsWriteGroupsLocked;
               
            }
            ReadWriteGroups = new ItemsChangeObservableCollection<UserRigthsEditorGroupsParametersView>();
            
            ReadWriteGroups.AddRange(GetModelsReadWrite());
            
            ReadGroups = new ItemsChangeObservableCollection<UserRigthsEditorGroupsParametersView>();
            
            ReadGroups.AddRange(GetModelsRead());

            ReadWriteGroups.CollectionChanged += ReadWriteGroups_CollectionChanged;
            ReadGroups.CollectionChanged += ReadGroups_CollectionChanged;

            // Four commands select or deselect all groups of one list; each can run only when its
            // list has groups.
            CommandList.AddRange(
                        new RoutedCommandModel<object>(UserRightsEditorCommands.SelectAllReadGroups,
                            x =>
                            {

                                // All is used only to visit every item; the lambda returns true so
                                // the walk never stops early.
                                ReadGroups.All(a => { a.Selected = true; return true; });
                                // Counts as a change only if the list was not already locked or
                                // some group reports a change; selecting all while already locked
                                // leaves the flags alone.
                                if (!IsGroupsLockedRead || ReadGroups.Any(r => r.IsChanged))
                                {
                                    HasChange = true;
                                    ParentInfo.Parent.HasChange = true;
                                }
                                    
                                IsGroupsLockedRead = true;
                            },
                            x => ReadGroups.Count > 0),

                        new RoutedCommandModel<object>(UserRightsEditorCommands.DeselectAllReadGroups,
                            x =>
                            {

                                ReadGroups.All(a => { a.Selected = false; return true; });
                                // Mirror of select-all: a change is recorded when the list was
                                // locked or a group changed, and the list is then unlocked.
                                if (IsGroupsLockedRead || ReadGroups.Any(r => r.IsChanged))
                                {
                                    HasChange = true;
                                    ParentInfo.Parent.HasChange = true;
                                }
                                IsGroupsLockedRead = false;
                            },
                            x => ReadGroups.Count > 0),


                        new RoutedCommandModel<object>(UserRightsEditorCommands.SelectAllWriteGroups,
                            x =>
                            {

                                // Same select-all rule as the read list, applied to
                                // ReadWriteGroups and its lock flag.
                                ReadWriteGroups.All(a => { a.Selected = true; return true; });
                                if (!IsGroupsLockedReadWrite || ReadWriteGroups.Any(gr => gr.IsChanged))
                                {
                                    HasChange = true;
                                    ParentInfo.Parent.HasChange = true;
                                }
                                IsGroupsLockedReadWrite = true;
                            },
                            x => ReadWriteGroups.Count > 0),
                        new RoutedCommandModel<object>(UserRightsEditorCommands.DeselectAllWriteGroups,
                            x =>
                            {

                                // Same deselect-all rule as the read list, applied to
                                // ReadWriteGroups and its lock flag.
                                ReadWriteGroups.All(a => { a.Selected = false; return true; });
                                if (IsGroupsLockedReadWrite || ReadWriteGroups.Any(gr => gr.IsChanged))
                                {
                                    HasChange = true;
                                    ParentInfo.Parent.HasChange = true;
                                }
                                IsGroupsLockedReadWrite = false;
                            },
                            x => ReadWriteGroups.Count > 0)
                        );


            // When the deploy item's Groups property changes, both lists are rebuilt. The change
            // flags are cleared after the rebuild because Clear and AddRange fire the
            // CollectionChanged handlers, which set them to true.
            m_GroupsSubscription =
               m_Deploy.AddPropertyChangedHandler(x =>
               {

                   RefreshGroups();
                   HasChange = false;
                   if (ParentInfo.Parent != null)
                   {
                       ParentInfo.Parent.HasChange = false;
                   }

               }, GroupsProperties.Groups.Name);
            // Views are created last, after the collections exist; the search setters rely on
            // them.
            m_ViewReadWrite = new ListCollectionView(m_ReadWriteGroups);
            m_ViewRead = new ListCollectionView(m_ReadGroups);


        }



        /// <summary>
        /// Rebuilds both lists from the deploy item and the committed ID strings, so unsaved
        /// checkbox edits are lost; the handlers set HasChange, which the deploy subscription then
        /// clears.
        /// </summary>
        public void RefreshGroups()
        {
            ReadWriteGroups.Clear();


            ReadWriteGroups.AddRange(GetModelsReadWrite());
            ReadGroups.Clear();

            ReadGroups.AddRange(GetModelsRead());

            RaisePropertyChanged("SelectedItemsTextRead");
            RaisePropertyChanged("SelectedItemsTextReadWrite");


            
        }

        


        
        /// <summary>
        /// Restores one list's checkboxes from the committed IDs: "WriteGroups" uses the read-write
        /// string and "ReadGroups" the read string, and any other name does nothing. With "3;7",
        /// groups 3 and 7 are checked and every other group is unchecked.
        /// </summary>
        public void Reset(string columnName)
        {
            string models = string.Empty;
            List<int> ids = new List<int>();
            switch (columnName)
            {
                case "WriteGroups":
                    models = WrappedItem.ReadWriteGroups;
                    ids = GetGroupIDsFromString(models);

                    foreach (var model in ReadWriteGroups)
                    {
                        if (ids.Contains(model.ID))
                        {
                            model.Selected = true;
                        }
                        else
                        {
                            model.Selected = false;
                        }
                    }
                    break;
                case "ReadGroups":
                    models = WrappedItem.ReadGroups;
                    ids = GetGroupIDsFromString(models);
                    foreach (var model in ReadGroups)
                    {
                        if (ids.Contains(model.ID))
                        {
                            model.Selected = true;
                        }
                        else
                        {
                            model.Selected = false;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Parses a semicolon-separated ID string and skips parts that are not integers: "1;x;4"
        /// gives [1, 4], "All" gives an empty list, and null or empty gives an empty list.
        /// </summary>
        private List<int> GetGroupIDsFromString(string models)
        {
            List<int> ids = new List<int>();
            if (!string.IsNullOrEmpty(models))
            {
                string[] idsmodels = models.Split(';');
                foreach (var group in idsmodels)
                {
                    int id;
                    if (Int32.TryParse(group, out id))
                    {
                        ids.Add(id);
                    }
                }
            }
            return ids;
        }





        /// <summary>
        /// Any add, remove or reset of the read list marks the row and the editor as changed and
        /// refreshes the tri-state check box; Parent is used without a null check here.
        /// </summary>
        void ReadGroups_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            HasChange = true;
            ParentInfo.Parent.HasChange = true;
            RaisePropertyChanged("CheckBoxCheckStateRead");

        }

        void ReadWriteGroups_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            HasChange = true;
            ParentInfo.Parent.HasChange = true;
            RaisePropertyChanged("CheckBoxCheckStateReadWrite");
        }

        /// <summary>
        /// Entry point used by the Name and Password setters and by sibling revalidation.
        /// </summary>
        public void PerformValidation()
        {
            DataValidation();
        }

        /// <summary>
        /// Without a Parent nothing is validated; only CheckCanCommit runs, and it also returns
        /// early without a Parent.
        /// </summary>
        private void DataValidation()
        {

            if (ParentInfo.Parent != null)
            {
                HasChange = true;
                ParentInfo.Parent.HasChange = true;
                List<string> nameErrors;
                // The "Name" list is reused and cleared instead of replaced.
                if (!modelErrors.TryGetValue("Name", out nameErrors))
                {
                    nameErrors = new List<string>();
                }
                else
                {
                    nameErrors.Clear();
                }

                // Null, empty or whitespace-only names are rejected; other names must match the
                // character rule and be unique.
                if (!String.IsNullOrWhiteSpace(Name))
                {
                    // Allows letters, digits, underscore, dot, at sign and hyphen; "op.1@plant"
                    // passes and "op 1" fails. Lowercasing first does not change the result, since
                    // both cases are allowed.
                    var regex = new Regex("^[A-Za-z\\d_.@-]+$");
                    if (!regex.IsMatch(Name.ToLowerInvariant()))
                    {
                        nameErrors.Add(Strings.Username_NotAllowedChar);

                    }
                    else
                    {
                        // Uniqueness is checked case-insensitively against the other accounts
                        // that currently have no errors. For example, "Op" and "op" collide.
                        if (ParentInfo.Parent.Children.Where(a => a != this && !a.HasErrors)
                                .Any(a => a.Name.ToLowerInvariant() == Name.ToLowerInvariant()))
                        {
                            nameErrors.Add(Strings.Username_IsNotUnique);
                        }
                    }
                }
                else
                {
                    nameErrors.Add(Strings.Username_CannotBeEmpty);
                }

                // PropertyErrorsChanged raises ErrorsChanged so the bound control calls
                // GetErrors("Name") and shows the new list.
                modelErrors["Name"] = nameErrors;
                PropertyErrorsChanged("Name");

                List<string> numberErrors;

                // Despite its name, numberErrors holds the password errors.
                if (!modelErrors.TryGetValue("Password", out numberErrors))
                {
                    numberErrors = new List<string>();
                }
                else
                {
                    numberErrors.Clear();
                }


                // An empty password is accepted; a non-empty one may use only letters, digits,
                // underscore and hyphen, so "pass-1" passes and "pass.1" fails.
                if (Password != String.Empty && !new Regex("^[A-Za-z\\d_-]+$").IsMatch(Password.ToLowerInvariant()))
                {
                    numberErrors.Add(Strings.Password_NotAllowedChars);
                }

                modelErrors["Password"] = numberErrors;
                PropertyErrorsChanged("Password");

                // Siblings that are still in error are revalidated, so that a duplicate-name error
                // can clear once this name changes. The sibling's m_Validation keeps its
                // revalidation from recursing back, and it resets it afterwards.
                foreach (var sibling in ParentInfo.Parent.Children.Where(a => a.HasErrors && a != this && !m_Validation))
                {
                    sibling.m_Validation = true;
                    sibling.PerformValidation();
                }

                // Clears the flag that a sibling's revalidation may have set on this instance, so
                // the next validation can again revalidate its siblings.
                m_Validation = false;

                CheckCanCommit(numberErrors, nameErrors);
            }
            CheckCanCommit();


        }

        /// <summary>
        /// Parent.CanCommit becomes true only when no child of the editor has errors. Both outcomes
        /// also mark the row and the editor as changed.
        /// </summary>
        private void CheckCanCommit(List<string> idErrors = null, List<string> nameErrors = null)
        {
            if (ParentInfo.Parent != null)
            {
                if (!ParentInfo.Parent.Children.Where(a => a.HasErrors).Any())
                {
                    HasChange = true;
                    ParentInfo.Parent.HasChange = true;
                    ParentInfo.Parent.CanCommit = true;
                    return;
                }
                
                    HasChange = true;
                    ParentInfo.Parent.HasChange = true;
                ParentInfo.Parent.CanCommit = false;
            }


        }



        /// <summary>
        /// Raises ErrorsChanged for one property; nothing happens when no handler is attached.
        /// </summary>
        public void PropertyErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
            {
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Returns the stored list for a known key, null for a key with no entry (TryGetValue sets
        /// ret to null), and null when propertyName is null.
        /// </summary>
        public System.Collections.IEnumerable GetErrors(string propertyName)
        {

            List<string> ret = new List<string>();

            if (propertyName != null)
            {
                modelErrors.TryGetValue(propertyName, out ret);
                return ret;
            }
            return null;
        }

        /// <summary>
        /// True as soon as any property's error list is non-empty; properties never validated count
        /// as error-free.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                if (modelErrors.Values.FirstOrDefault(rec => rec.Count > 0) != null)
                {
                    return true;
                }

                return false;
            }
        }

        public bool CanCopy()
        {
            return true;
        }

        /// <summary>
        /// Pasting onto a user row is never allowed, so Paste is never expected to be called.
        /// </summary>
        public bool CanPaste(RALROVO.Core.Persistence.Serialization.IRalrovoSerializable o)
        {
            return false;
        }

        public void Paste(RALROVO.Core.Persistence.Serialization.IRalrovoSerializable o)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Copies the committed values of the wrapped item, not the unsaved edits, and passes the
        /// two trailing flags as false.
        /// </summary>
        public RALROVO.Core.Persistence.Serialization.IRalrovoSerializable Copy()
        {
            return new UserRightsParameters(WrappedItem.Name, WrappedItem.Password, WrappedItem.ReadWriteGroups, WrappedItem.ReadGroups, WrappedItem.IsDefault, WrappedItem.IsAdmin, false, false);
        }

        /// <summary>
        /// Does nothing while errors exist. Group selections are stored as IDs joined with ";",
        /// e.g. "2;5", together with the lock flags, and HasChange is cleared only on this path.
        /// </summary>
        public void CommitChanges()
        {
            if (!HasErrors)
            {
                var readWriteGroup = ReadWriteGroups.Where(a => a.Selected).ToList();
                var readGroup = ReadGroups.Where(a => a.Selected).ToList();

                WrappedItem.IsReadGroupsLocked = IsGroupsLockedRead;
                WrappedItem.IsWriteGroupsLocked = IsGroupsLockedReadWrite;

                WrappedItem.ReadWriteGroups = String.Join(";", readWriteGroup.Select(a => a.ID));
                WrappedItem.ReadGroups = String.Join(";", readGroup.Select(a => a.ID));

              
                WrappedItem.Name = Name;
                WrappedItem.Password = Password;
                WrappedItem.IsAdmin = IsAdmin;
                WrappedItem.IsDefault = IsDefault;
                HasChange = false;
            }
        }

        /// <summary>
        /// Only clears the flag; the edited fields keep their values until they are reloaded or
        /// reset.
        /// </summary>
        public void DiscardChanges()
        {
            HasChange = false;
           
        }





        /// <summary>
        /// Makes this row's lookup, with its ISelectable entry, visible through the parent's lookup
        /// while the row is selected.
        /// </summary>
        protected override void OnSelected()
        {
            ParentInfo.Lookup().AddChild(m_Lookup);
        }
        protected override void OnDeselected()
        {
            ParentInfo.Lookup().RemoveChild(m_Lookup);
        }


        private readonly Item m_Deploy;
        private readonly LookupBase m_Lookup;





        /// <summary>
        /// Builds one row view per group defined on the deploy item, checked when the list is
        /// locked or its ID is among the committed read-write IDs. With no groups defined, the
        /// result is empty.
        /// </summary>
        public List<UserRigthsEditorGroupsParametersView> GetModelsReadWrite()
        {

           
            List<UserRigthsEditorGroupsParametersView> viewModel = new List<UserRigthsEditorGroupsParametersView>();

            List<int> selectedModels = GetSelectedGroupIdsReadWrite();
            if (GroupsProperties.Groups.Get(m_Deploy) != null)
                foreach (var group in GroupsProperties.Groups.Get(m_Deploy))
                {
                    bool isSelected = IsGroupsLockedReadWrite || selectedModels.Contains(group.ID);
                    var userView = new UserRigthsEditorGroupsParametersView(group.Name, group.ID, isSelected);
                    if (isSelected)
                    {
                        SelectedModelsReadWrite.Add(userView);
                    }

                    viewModel.Add(userView);
                }
            return viewModel;
        }

        /// <summary>
        /// Read-list counterpart of GetModelsReadWrite, driven by IsGroupsLockedRead and the
        /// committed read IDs.
        /// </summary>
        public List<UserRigthsEditorGroupsParametersView> GetModelsRead()
        {
            List<UserRigthsEditorGroupsParametersView> viewModel = new List<UserRigthsEditorGroupsParametersView>();

            List<int> selectedModels = GetSelectedGroupIdsRead();
            if (GroupsProperties.Groups.Get(m_Deploy) != null)
                foreach (var group in GroupsProperties.Groups.Get(m_Deploy))
                {
                    bool isSelected = IsGroupsLockedRead || selectedModels.Contains(group.ID);
                    var userView = new UserRigthsEditorGroupsParametersView(group.Name, group.ID, isSelected);
                    if (isSelected)
                    {
                        SelectedModelsRead.Add(userView);
                    }
                    viewModel.Add(userView);
                }
            return viewModel;
        }

        /// <summary>
        /// Same parsing as GetGroupIDsFromString, applied to the committed read string; a stored
        /// "All" yields no IDs, and the lock flag then selects every group.
        /// </summary>
        List<int> GetSelectedGroupIdsRead()
        {
            List<int> ids = new List<int>();
            if (!string.IsNullOrEmpty(ReadGroupsString))
            {
                string[] idsmodels = ReadGroupsString.Split(';');
                foreach (var group in idsmodels)
                {
                    int id;
                    if (Int32.TryParse(group, out id))
                    {
                        ids.Add(id);
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// Same parsing applied to the committed read-write string.
        /// </summary>
        List<int> GetSelectedGroupIdsReadWrite()
        {
            List<int> ids = new List<int>();
            if (!string.IsNullOrEmpty(ReadWriteGroupsString))
            {
                string[] idsmodels = ReadWriteGroupsString.Split(';');
                foreach (var group in idsmodels)
                {
                    int id;
                    if (Int32.TryParse(group, out id))
                    {
                        ids.Add(id);
                    }
                }
            }
            return ids;
        }


        /// <summary>
        /// Builds a detached parameters object from the current edits without touching WrappedItem.
        /// A locked list is written as "All" rather than IDs, while an unlocked one becomes the
        /// selected IDs, e.g. "2;5".
        /// </summary>
        public UserRightsParameters CreateCommitedVersion()
        {
            UserRightsParameters userInst =  new UserRightsParameters();
            userInst.Name = Name;
            userInst.Password = Password;
            userInst.IsAdmin = IsAdmin;
            userInst.IsDefault = IsDefault;

            // SelectedModelsReadWrite already contains only selected groups, so the extra Where
            // filter keeps the same items.
            var readWriteGroup = SelectedModelsReadWrite.Where(a => a.Selected).ToList();
            var readGroup = SelectedModelsRead.Where(a => a.Selected).ToList();


            userInst.IsReadGroupsLocked = IsGroupsLockedRead;
            userInst.IsWriteGroupsLocked = IsGroupsLockedReadWrite;


            if (IsGroupsLockedRead)
            {
                userInst.ReadGroups ="All";
            }
            else
            {
                userInst.ReadGroups = string.Join(";", readGroup.Select(a => a.ID));
            }

            if (IsGroupsLockedReadWrite)
            {
                userInst.ReadWriteGroups = "All";
            }
            else
            {
                userInst.ReadWriteGroups = string.Join(";", readWriteGroup.Select(a => a.ID));
            }
            return userInst;
        }
    }
}
