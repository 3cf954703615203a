/*
 * Removes deleted groups from the user rights of every controller and terminal when the groups
 * editor commits. The command runs UpdateUserGroups and accepts only a GroupsEditorChangeLog
 * argument. For each terminal every user is cloned, and deleted group ids are dropped from its
 * read and read-write lists unless that list is locked. The full cloned list is written back only
 * if some user changed.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;


namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
    public class UserRightsCommandImpl
    {

        /// <summary>
        /// The can-execute check accepts only a GroupsEditorChangeLog, the type the execute lambda
        /// casts to.
        /// </summary>
        [CommandImplementation]
        static ICommand m_GroupEditorCommitChanges = new RoutedCommandModel<object>(UserRightsEditorCommands.GroupEditorCommitChanges_UpdateGroupReferences, (obj) => UpdateUserGroups(obj as GroupsEditorChangeLog), (obj) => obj is GroupsEditorChangeLog);

        /// <summary>
        /// Updates the user groups if a group has been deleted from the groups editor
        /// </summary>
        public static void UpdateUserGroups(GroupsEditorChangeLog changeLog)
        {
            // Covers all solution items of kind controller or terminal, not only the device whose
            // groups were edited.
            var terminals = GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsAnyItemOf("controller", "terminal");
            // Nothing is done unless at least one group was deleted.
            if (changeLog.DeletedGroups.Count > 0 && terminals != null)
            {
                foreach (var terminal in terminals)
                {
                    bool modified = false;
                    var userRights = UserRightsProperties.UserRightProperty.Get(terminal);
                    List<UserRightsParameters> list = new List<UserRightsParameters>();

                    // The write-back happens inside a SuppressUndoRedoContext for this terminal's
                    // user-rights property key.
                    using (new SuppressUndoRedoContext(UserRightsProperties.UserRightProperty.GetPropertyKey(terminal)))
                    {
                        foreach (var user in userRights)
                        {
                            // Users are cloned so the stored objects stay unchanged until the new
                            // list is set.
                            UserRightsParameters cloneduserRight = user.CloneTyped();
                            if (!user.IsReadGroupsLocked)
                            {
                                // Example: read groups with ids 1, 3 and 5, with group 3 deleted,
                                // become "1;5"; Except also drops duplicate ids.
                                var readGroupsIds = GroupsEditorHelpers.GetGroupIdList(user.ReadGroups);
                                if (changeLog.DeletedGroups.Select(g => g.ID).Intersect(readGroupsIds).Any())
                                {
                                    var nseReadgroups = readGroupsIds.Except(changeLog.DeletedGroups.Select(g => g.ID));
                                    cloneduserRight.ReadGroups = string.Join(";", nseReadgroups);
                                    modified = true;
                                }
                            }
                            // The read-write list follows the same rule, guarded by its own lock
                            // flag.
                            if (!user.IsWriteGroupsLocked)
                            {
                                var readWriteGroupsIds = GroupsEditorHelpers.GetGroupIdList(user.ReadWriteGroups);
                                if (changeLog.DeletedGroups.Select(g => g.ID).Intersect(readWriteGroupsIds).Any())
                                {
                                    var nseReadWriteGroups = readWriteGroupsIds.Except(changeLog.DeletedGroups.Select(g => g.ID));
                                    cloneduserRight.ReadWriteGroups = string.Join(";", nseReadWriteGroups);
                                    modified = true;
                                }
                            }
                            // Unchanged users are added too, because Set replaces the whole list.
                            list.Add(cloneduserRight);
                        }

                        // modified is tracked per terminal, so terminals without affected users
                        // are not written.
                        if (modified)
                        {
                            UserRightsProperties.UserRightProperty.Set(terminal, list);
                        }
                    }
                }
            }
        }
    }
}
