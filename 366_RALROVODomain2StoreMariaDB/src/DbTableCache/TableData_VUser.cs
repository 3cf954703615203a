/*
 * Holds one user row as public fields on DbTableRowBase. Role and State are typed with enums from
 * the statically imported DomainInfoRole and UserInfoBaseData models, and the nullable fields can
 * be left without a value.
 */
using System;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoRole;
using static RALROVO.Domain2.Shared.DataModel.UserInfoBaseData;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
    // ReSharper disable once InconsistentNaming
    class TableData_VUser : DbTableRowBase
    {
        public Guid Guid;
        public Guid Domain;
        public string Login;
        public string FullyQualifiedName;
        public string Name;
        public string Surname;
        public DateTime? ValidTo;
        public Guid? Creator;
        public string Alias;
        public UserInfoBaseDataKeys_State State;
        /// <summary>
        /// Nullable counters: null means no value, which is different from zero.
        /// </summary>
        public int? MaxTmpUsers;
        public int? CreatedTmpUsers;
        public string Mail;
        public string Phone;
        public DateTime? ValidFrom;
        public DomainInfoRoleKeys_Role Role;
        public bool IsTemporary;
        public string Description;
        public DateTime? Created;
        public Guid? LastUpdater;
        public DateTime? LastUpdate;
        public DateTime? DeleteAfter;
        public bool IsLoginUnique;
    }
}
