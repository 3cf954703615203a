/*
 * Loads and saves the server's users, permissions and variables as files under one base directory.
 * Each set has a primary file and a ".bak" copy, both named from a base name. Each Get method
 * follows the same path: if either file of the pair is on disk, it loads the primary. If that
 * fails, it logs the error, loads the backup, writes the backup over the primary through the
 * matching Save method and returns it. If the backup load or that rewrite fails too, the error is
 * logged and rethrown. If neither file exists, a newly constructed collection is saved and
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using RALROVO.Db.Server.Infrastructure.Variables;
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.Infrastructure.FileBackend
{
    /// <summary>
    /// Holds no state besides the base directory, so every call reads or writes the files again and
    /// nothing is cached between calls.
    /// </summary>
    public class FileInfrastructureDataPersistence : IInfrastructureDataPersistence
    {
        /// <summary>
        /// Base file names; each backup is the same name with ".bak" appended, and both are
        /// resolved against m_BasePath.
        /// </summary>
        internal const string UsersBaseFileName = "users";
        internal const string PermissionsBaseFileName = "permissions";
        internal const string VariablesBaseFileName = "variables";

        /// <summary>
        /// Directory passed with each base name to the persistence helpers; it is not validated
        /// here.
        /// </summary>
        private readonly string m_BasePath;
        public FileInfrastructureDataPersistence(string basePath)
        {
            m_BasePath = basePath;
        }

        #region IInfrastructureDataAcess Members

        public UserCollection GetAllUsers()
        {
            // True when either the primary or the ".bak" file is present; only when both are
            // absent does the method fall through to the default collection below.
            if (PreallocatedFileSet.AtLeastOneExistOnDisk(new[] {
                Tuple.Create(m_BasePath, UsersBaseFileName),
                Tuple.Create(m_BasePath, UsersBaseFileName + ".bak") }))
            {
                try
                {
                    // The inner try handles a bad primary file. The outer catch sees failures of
                    // the backup load or of the rewrite, logs them and rethrows, so no default
                    // collection is created in that case.
                    try
                    {
                        return UserPersistence.LoadUsers(m_BasePath, UsersBaseFileName);
                    }
                    catch (Exception ex)
                    {
                        RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error,
                            0, "Problem with loading users - trying to use the backup: {0}", ex.ToString());
                        UserCollection uc = UserPersistence.LoadUsers(m_BasePath, UsersBaseFileName + ".bak");
                        // Replaces the primary file's contents with the backup's; this goes
                        // through SaveAllUsers, so a write failure here also reaches the outer
                        // catch.
                        SaveAllUsers(uc.AllUsers); //overwrite the users with backup
                        RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, 
                            "Using users from backup copy");
                        return uc;
                    }
                }
                catch (Exception ex)
                {
                    RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Problem with loading users - creating default: {0}", ex.ToString());
                    throw;
                }
            }

            // Reached only when neither file exists; saving the new collection at once writes the
            // primary, so a later call takes the loading path above.
            RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "No files with users - creating the default collection");
            var uc2 = new UserCollection();
            SaveAllUsers(uc2.AllUsers);
            return uc2;

        }

        public void SaveAllUsers(IEnumerable<User> users)
        {
            UserPersistence.SaveUsers(users, m_BasePath, UsersBaseFileName);
        }

        /// <summary>
        /// Same primary, backup and default sequence as GetAllUsers, applied to the permissions
        /// files.
        /// </summary>
        public PermissionCollection GetAllPermissions()
        {
            if (PreallocatedFileSet.AtLeastOneExistOnDisk(new[] {
                Tuple.Create(m_BasePath, PermissionsBaseFileName),
                Tuple.Create(m_BasePath, PermissionsBaseFileName + ".bak") }))
            {
                try
                {
                    try
                    {
                        return PermissionPersistence.LoadPermissions(m_BasePath, PermissionsBaseFileName);
                    }
                    catch (Exception ex)
                    {
                        RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, 
                            "Problem with loading permissions - trying to use the backup: {0}", ex.ToString());
                        var P = PermissionPersistence.LoadPermissions(m_BasePath, PermissionsBaseFileName + ".bak");
                        SaveAllPermissions(P.AllPermissions); //overwrite the permissions with backup
                        RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, "Using permissions from backup copy");
                        return P;
                    }
                }
                catch (Exception ex)
                {
                    RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, 
                        "Problem with loading permissions - creating default: {0}", ex.ToString());
                    throw;
                }
            }

            RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "No files with permissions - creating the default collection");
            var PC2 = new PermissionCollection();
            SaveAllPermissions(PC2.AllPermissions);
            return PC2;
        }

        public void SaveAllPermissions(IEnumerable<Permission> permissions)
        {
            PermissionPersistence.SavePermissions(permissions, m_BasePath, PermissionsBaseFileName);
        }

        /// <summary>
        /// Same sequence as GetAllUsers, except that a successful primary load can ask for a
        /// rewrite through its shouldSave out value.
        /// </summary>
        public VariableCollection GetAllVariables()
        {
            if (PreallocatedFileSet.AtLeastOneExistOnDisk(new[] {
                Tuple.Create(m_BasePath, VariablesBaseFileName),
                Tuple.Create(m_BasePath, VariablesBaseFileName + ".bak") }))
            {
                try
                {
                    try
                    {
                        bool shouldSave;
                        var vc = VariablePersistence.LoadVariables(m_BasePath, VariablesBaseFileName, out shouldSave);
                        // The loader decides whether the data it read should be written back; when
                        // false, the primary file is left as it is.
                        if (shouldSave)
                        {
                            SaveAllVariables(vc);
                        }
                        return vc;
                    }
                    catch (Exception ex)
                    {
                        RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, 
                            "Problem with loading variables - trying to use the "
                            + "backup: {0}", ex.ToString());
                        bool tmpShouldSave;
                        var vc = VariablePersistence.LoadVariables(m_BasePath, 
                            VariablesBaseFileName + ".bak", out tmpShouldSave);
                        // Unlike the primary path, the backup path ignores tmpShouldSave and
                        // always rewrites the primary.
                        SaveAllVariables(vc); //overwrite the variables with backup
                        RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, 
                            "Using variables from backup copy");
                        return vc;
                    }
                }
                catch (Exception ex)
                {
                    RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, 
                        "Problem with loading variables - creating default: {0}", ex.ToString());
                    throw;
                }
            }

            RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "No files with variables - creating the default collection");
            var vc2 = new VariableCollection();
            // The collection is passed directly rather than through a property, because it is
            // itself accepted as an IEnumerable<Variable>.
            SaveAllVariables(vc2);
            return vc2;
        }

        public void SaveAllVariables(IEnumerable<Variable> variables)
        {
            VariablePersistence.SaveVariables(variables, m_BasePath, VariablesBaseFileName);
        }

        #endregion
    }
}
