-- Domain2 MariaDB schema, the plainest form the MariaDB stores' queries read and write:
-- 366's DbTableCache/Table_*.cs give each table's and view's columns (GUIDs are BINARY(16), written as Guid.ToByteArray()),
-- the insert/update statements of 366's StoreData*.cs (and the properties its dynamic inserts name) the rest.
-- Each <X>Id column mirrors the Id of the row the GUID column <X> names: the statements write only the GUID,
-- so BEFORE INSERT/UPDATE triggers fill the Id. Load: mariadb -h 127.0.0.1 -P <port> -u root < schema.sql
DROP DATABASE IF EXISTS domain2;
CREATE DATABASE domain2 CHARACTER SET utf8mb4;
USE domain2;

CREATE TABLE c_address_type (
  `Id` INT NOT NULL PRIMARY KEY,
  `Name` VARCHAR(255) NOT NULL
) ENGINE=InnoDB;
CREATE TABLE c_application (
  `Id` INT UNSIGNED NOT NULL PRIMARY KEY,
  `Name` VARCHAR(255) NOT NULL
) ENGINE=InnoDB;
CREATE TABLE c_auth_type (
  `Id` INT UNSIGNED NOT NULL PRIMARY KEY,
  `Name` VARCHAR(255) NOT NULL
) ENGINE=InnoDB;
CREATE TABLE c_contact_type (
  `Id` INT NOT NULL PRIMARY KEY,
  `Name` VARCHAR(255) NOT NULL
) ENGINE=InnoDB;
CREATE TABLE c_domain_state (
  `Id` INT NOT NULL PRIMARY KEY,
  `State` VARCHAR(255) NOT NULL
) ENGINE=InnoDB;
CREATE TABLE c_group_state (
  `Id` INT NOT NULL PRIMARY KEY,
  `Name` VARCHAR(255) NOT NULL
) ENGINE=InnoDB;
CREATE TABLE c_permission_state (
  `Id` INT NOT NULL PRIMARY KEY,
  `Name` VARCHAR(255) NOT NULL
) ENGINE=InnoDB;
CREATE TABLE c_role (
  `Id` INT NOT NULL PRIMARY KEY,
  `Role` VARCHAR(255) NOT NULL
) ENGINE=InnoDB;
CREATE TABLE c_user_state (
  `Id` INT NOT NULL PRIMARY KEY,
  `Name` VARCHAR(255) NOT NULL
) ENGINE=InnoDB;
CREATE TABLE c_auth_type_policy_default (
  `AuthType` INT NOT NULL,
  `Key` VARCHAR(255) NOT NULL,
  `Value` INT NOT NULL,
  `Description` VARCHAR(255)
) ENGINE=InnoDB;
CREATE TABLE c_limitation_default (
  `Key` VARCHAR(255) NOT NULL,
  `Value` VARCHAR(255) NOT NULL,
  `Description` VARCHAR(255),
  `Type` VARCHAR(255) NOT NULL
) ENGINE=InnoDB;
CREATE TABLE c_permission_group (
  `Id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `Guid` BINARY(16) NOT NULL UNIQUE,
  `Name` VARCHAR(255) NOT NULL
) ENGINE=InnoDB;
CREATE TABLE c_permission (
  `Id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `Guid` BINARY(16) NOT NULL UNIQUE,
  `GroupId` INT UNSIGNED,
  `Group` BINARY(16) NOT NULL,
  `Name` VARCHAR(255) NOT NULL,
  `Description` VARCHAR(255),
  `AppName` VARCHAR(255)
) ENGINE=InnoDB;
CREATE TABLE t_domain (
  `Id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `Guid` BINARY(16) NOT NULL UNIQUE,
  `State` INT NOT NULL DEFAULT 0,
  `DomainName` VARCHAR(255) NOT NULL,
  `Name` VARCHAR(255),
  `ValidFrom` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `ValidTo` DATETIME,
  `DeleteAfter` DATETIME
) ENGINE=InnoDB;
CREATE TABLE t_user (
  `Id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `Guid` BINARY(16) UNIQUE,
  `DomainId` INT UNSIGNED,
  `Domain` BINARY(16) NOT NULL,
  `Login` VARCHAR(255) NOT NULL,
  `FullyQualifiedName` VARCHAR(255),
  `Name` VARCHAR(255),
  `Surname` VARCHAR(255),
  `ValidTo` DATETIME,
  `CreatorId` INT UNSIGNED,
  `Creator` BINARY(16),
  `Alias` VARCHAR(255),
  `State` INT NOT NULL DEFAULT 0,
  `IsTemporary` TINYINT(1) NOT NULL DEFAULT 0,
  `MaxTmpUsers` INT UNSIGNED,
  `CreatedTmpUsers` INT UNSIGNED,
  `Mail` VARCHAR(255),
  `Phone` VARCHAR(255),
  `ValidFrom` DATETIME,
  `Description` VARCHAR(255),
  `Created` DATETIME DEFAULT CURRENT_TIMESTAMP,
  `LastUpdater` BINARY(16),
  `LastUpdaterId` INT UNSIGNED,
  `LastUpdate` DATETIME,
  `DeleteAfter` DATETIME,
  `IsLoginUnique` TINYINT(1)
) ENGINE=InnoDB;
CREATE TABLE t_group (
  `Id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `Guid` BINARY(16) NOT NULL UNIQUE,
  `DomainId` INT UNSIGNED,
  `Domain` BINARY(16) NOT NULL,
  `Name` VARCHAR(255) NOT NULL,
  `Description` VARCHAR(255),
  `State` INT NOT NULL DEFAULT 0,
  `ValidTo` DATETIME,
  `Creator` BINARY(16),
  `CreatorId` INT UNSIGNED,
  `Created` DATETIME DEFAULT CURRENT_TIMESTAMP,
  `LastUpdater` BINARY(16),
  `LastUpdaterId` INT UNSIGNED,
  `LastUpdate` DATETIME,
  `DeleteAfter` DATETIME,
  -- the other GroupDetail keys 366's group insert writes (GetInsertBaseString names every set key)
  `FullyQualifiedName` VARCHAR(255),
  `IsGeneric` TINYINT(1),
  `IsNameUnique` TINYINT(1)
) ENGINE=InnoDB;
CREATE TABLE t_domain_address (
  `Id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `Guid` BINARY(16) NOT NULL UNIQUE,
  `DomainId` INT UNSIGNED,
  `Domain` BINARY(16) NOT NULL,
  `Type` INT NOT NULL,
  `Postal` VARCHAR(255),
  `Number` VARCHAR(255),
  `Street` VARCHAR(255),
  `City` VARCHAR(255),
  `Country` VARCHAR(255)
) ENGINE=InnoDB;
CREATE TABLE t_domain_contact (
  `Id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `Guid` BINARY(16) NOT NULL UNIQUE,
  `DomainId` INT UNSIGNED,
  `Domain` BINARY(16) NOT NULL,
  `Name` VARCHAR(255)
) ENGINE=InnoDB;
CREATE TABLE t_domain_contact_data (
  `Id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `Guid` BINARY(16) NOT NULL UNIQUE,
  `ContactId` INT UNSIGNED,
  `Contact` BINARY(16) NOT NULL,
  `Type` INT NOT NULL,
  `Value` VARCHAR(255)
) ENGINE=InnoDB;
CREATE TABLE t_domain_auth_type_policy (
  `DomainId` INT UNSIGNED,
  `Domain` BINARY(16) NOT NULL,
  `AuthType` INT NOT NULL,
  `Key` VARCHAR(255) NOT NULL,
  `Value` INT NOT NULL
) ENGINE=InnoDB;
CREATE TABLE t_domain_limitation (
  `Key` VARCHAR(255) NOT NULL,
  `DomainId` INT UNSIGNED,
  `Domain` BINARY(16) NOT NULL,
  `Value` VARCHAR(255) NOT NULL
) ENGINE=InnoDB;
CREATE TABLE t_domain_group_role (
  `DomainId` INT UNSIGNED,
  `Domain` BINARY(16) NOT NULL,
  `GroupId` INT UNSIGNED,
  `Group` BINARY(16) NOT NULL,
  `Role` INT NOT NULL
) ENGINE=InnoDB;
CREATE TABLE t_domain_user_role (
  `DomainId` INT UNSIGNED,
  `Domain` BINARY(16) NOT NULL,
  `UserId` INT UNSIGNED,
  `User` BINARY(16) NOT NULL,
  `Role` INT NOT NULL
) ENGINE=InnoDB;
CREATE TABLE t_domain_role_permissions_default (
  `DomainId` INT UNSIGNED,
  `Domain` BINARY(16) NOT NULL,
  `Role` INT UNSIGNED NOT NULL,
  `PermissionId` INT UNSIGNED,
  `Permission` BINARY(16) NOT NULL,
  `State` INT UNSIGNED NOT NULL DEFAULT 0
) ENGINE=InnoDB;
CREATE TABLE t_domain_role_permissions_limit (
  `DomainId` INT UNSIGNED,
  `Domain` BINARY(16) NOT NULL,
  `Role` INT UNSIGNED NOT NULL,
  `PermissionId` INT UNSIGNED,
  `Permission` BINARY(16) NOT NULL
) ENGINE=InnoDB;
CREATE TABLE t_role_permissions_default (
  `Role` INT UNSIGNED NOT NULL,
  `PermissionId` INT UNSIGNED,
  `Permission` BINARY(16) NOT NULL,
  `State` INT UNSIGNED NOT NULL DEFAULT 0
) ENGINE=InnoDB;
CREATE TABLE t_role_permissions_limit (
  `Role` INT UNSIGNED NOT NULL,
  `PermissionId` INT UNSIGNED,
  `Permission` BINARY(16) NOT NULL
) ENGINE=InnoDB;
CREATE TABLE t_group_group (
  `GroupChildId` INT UNSIGNED,
  `GroupChild` BINARY(16) NOT NULL,
  `GroupParentId` INT UNSIGNED,
  `GroupParent` BINARY(16) NOT NULL,
  `RelationCreated` DATETIME
) ENGINE=InnoDB;
CREATE TABLE t_group_permissions_diff (
  `GroupId` INT UNSIGNED,
  `Group` BINARY(16) NOT NULL,
  `PermissionId` INT UNSIGNED,
  `Permission` BINARY(16) NOT NULL,
  `DomainId` INT UNSIGNED,
  `Domain` BINARY(16) NOT NULL,
  `State` INT UNSIGNED NOT NULL DEFAULT 0
) ENGINE=InnoDB;
CREATE TABLE t_user_permissions_diff (
  `UserId` INT UNSIGNED,
  `User` BINARY(16) NOT NULL,
  `PermissionId` INT UNSIGNED,
  `Permission` BINARY(16) NOT NULL,
  `DomainId` INT UNSIGNED,
  `Domain` BINARY(16) NOT NULL,
  `State` INT UNSIGNED NOT NULL DEFAULT 0
) ENGINE=InnoDB;
CREATE TABLE t_user_group (
  `UserId` INT UNSIGNED,
  `User` BINARY(16) NOT NULL,
  `GroupId` INT UNSIGNED,
  `Group` BINARY(16) NOT NULL,
  `RelationCreated` DATETIME
) ENGINE=InnoDB;
CREATE TABLE t_user_auth (
  `Id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `Guid` BINARY(16) NOT NULL UNIQUE,
  `UserId` INT UNSIGNED,
  `User` BINARY(16) NOT NULL,
  `Type` INT NOT NULL,
  `ValidTo` DATETIME,
  `ValidFrom` DATETIME,
  `AuthData` BLOB,
  `AuthData1` BLOB,
  `AuthData2` BLOB,
  `AuthData3` BLOB,
  `AuthData4` BLOB,
  `LastLogin` DATETIME,
  `ChangeAfter1stLogin` TINYINT(1),
  `ChangeDataDisabled` TINYINT(1)
) ENGINE=InnoDB;
CREATE TABLE t_user_auth_history (
  `Id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `Guid` BINARY(16) NOT NULL,
  `UserId` INT UNSIGNED,
  `User` BINARY(16) NOT NULL,
  `Type` INT NOT NULL,
  `ValidTo` DATETIME,
  `ValidFrom` DATETIME,
  `AuthData1` BLOB,
  `AuthData2` BLOB,
  `AuthData3` BLOB,
  `AuthData4` BLOB
) ENGINE=InnoDB;
CREATE TABLE t_device (
  `Id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `Guid` BINARY(16) NOT NULL UNIQUE,
  `DeviceIdentifier` VARCHAR(255) NOT NULL
) ENGINE=InnoDB;
CREATE TABLE t_user_device (
  `Id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `Guid` BINARY(16),
  `DeviceIdentifier` VARCHAR(255),
  `UserId` INT UNSIGNED,
  `User` BINARY(16) NOT NULL,
  `Enable` TINYINT(1) NOT NULL DEFAULT 1,
  `Description` VARCHAR(255),
  `Registered` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `LastActivity` DATETIME,
  `Application` VARCHAR(255),
  `Platform` VARCHAR(255),
  `ValidTill` DATETIME,
  `DeviceId` INT UNSIGNED,
  `Device` BINARY(16)
) ENGINE=InnoDB;
CREATE TABLE t_user_metadata (
  `Id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `Guid` BINARY(16) NOT NULL UNIQUE,
  `UserId` INT UNSIGNED,
  `User` BINARY(16) NOT NULL,
  `Application` INT UNSIGNED NOT NULL,
  `Key` VARCHAR(255) NOT NULL,
  `Value` TEXT
) ENGINE=InnoDB;
CREATE TABLE t_token (
  `Token` VARCHAR(255) NOT NULL PRIMARY KEY,
  `UserId` INT UNSIGNED,
  `User` BINARY(16) NOT NULL,
  `AuthType` INT UNSIGNED NOT NULL,
  `CreatedUtc` DATETIME NOT NULL,
  `ValidToUtc` DATETIME NOT NULL,
  `CustomData` TEXT
) ENGINE=InnoDB;
CREATE TABLE t_registration_link (
  `Code` VARCHAR(255) NOT NULL PRIMARY KEY,
  `DomainId` INT UNSIGNED,
  `Domain` BINARY(16) NOT NULL,
  `UserId` INT UNSIGNED,
  `User` BINARY(16) NOT NULL,
  `ValidTo` DATETIME NOT NULL,
  `Type` VARCHAR(255) NOT NULL
) ENGINE=InnoDB;
CREATE TABLE t_reset_link (
  `Code` VARCHAR(255) NOT NULL PRIMARY KEY,
  `UserId` INT UNSIGNED,
  `User` BINARY(16) NOT NULL,
  `UserAuthId` INT UNSIGNED,
  `UserAuth` BINARY(16) NOT NULL,
  `ValidTo` DATETIME NOT NULL
) ENGINE=InnoDB;
CREATE TABLE t_log (
  `Id` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `Guid` BINARY(16),
  `IdTimestamp` VARCHAR(255),
  `User` BINARY(16),
  `OperationType` INT,
  `OperationScope` INT,
  `OperationScopeDetail` TEXT,
  `OperationResult` TEXT, -- 261's LogInfo.OperationResult is the exception's text ("OK(0)")
  `Application` VARCHAR(255),
  `LogData` TEXT,
  `LogTime` DATETIME
) ENGINE=InnoDB;

DELIMITER //
CREATE TRIGGER c_permission_ins_ids BEFORE INSERT ON c_permission FOR EACH ROW
BEGIN
  SET NEW.`GroupId` = (SELECT Id FROM c_permission_group WHERE Guid = NEW.`Group`);
END //
CREATE TRIGGER c_permission_upd_ids BEFORE UPDATE ON c_permission FOR EACH ROW
BEGIN
  SET NEW.`GroupId` = (SELECT Id FROM c_permission_group WHERE Guid = NEW.`Group`);
END //
CREATE TRIGGER t_user_ins_ids BEFORE INSERT ON t_user FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
  SET NEW.`CreatorId` = (SELECT Id FROM t_user WHERE Guid = NEW.`Creator`);
  SET NEW.`LastUpdaterId` = (SELECT Id FROM t_user WHERE Guid = NEW.`LastUpdater`);
END //
CREATE TRIGGER t_user_upd_ids BEFORE UPDATE ON t_user FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
  SET NEW.`CreatorId` = (SELECT Id FROM t_user WHERE Guid = NEW.`Creator`);
  SET NEW.`LastUpdaterId` = (SELECT Id FROM t_user WHERE Guid = NEW.`LastUpdater`);
END //
CREATE TRIGGER t_group_ins_ids BEFORE INSERT ON t_group FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
  SET NEW.`CreatorId` = (SELECT Id FROM t_user WHERE Guid = NEW.`Creator`);
  SET NEW.`LastUpdaterId` = (SELECT Id FROM t_user WHERE Guid = NEW.`LastUpdater`);
END //
CREATE TRIGGER t_group_upd_ids BEFORE UPDATE ON t_group FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
  SET NEW.`CreatorId` = (SELECT Id FROM t_user WHERE Guid = NEW.`Creator`);
  SET NEW.`LastUpdaterId` = (SELECT Id FROM t_user WHERE Guid = NEW.`LastUpdater`);
END //
CREATE TRIGGER t_domain_address_ins_ids BEFORE INSERT ON t_domain_address FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
END //
CREATE TRIGGER t_domain_address_upd_ids BEFORE UPDATE ON t_domain_address FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
END //
CREATE TRIGGER t_domain_contact_ins_ids BEFORE INSERT ON t_domain_contact FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
END //
CREATE TRIGGER t_domain_contact_upd_ids BEFORE UPDATE ON t_domain_contact FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
END //
CREATE TRIGGER t_domain_contact_data_ins_ids BEFORE INSERT ON t_domain_contact_data FOR EACH ROW
BEGIN
  SET NEW.`ContactId` = (SELECT Id FROM t_domain_contact WHERE Guid = NEW.`Contact`);
END //
CREATE TRIGGER t_domain_contact_data_upd_ids BEFORE UPDATE ON t_domain_contact_data FOR EACH ROW
BEGIN
  SET NEW.`ContactId` = (SELECT Id FROM t_domain_contact WHERE Guid = NEW.`Contact`);
END //
CREATE TRIGGER t_domain_auth_type_policy_ins_ids BEFORE INSERT ON t_domain_auth_type_policy FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
END //
CREATE TRIGGER t_domain_auth_type_policy_upd_ids BEFORE UPDATE ON t_domain_auth_type_policy FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
END //
CREATE TRIGGER t_domain_limitation_ins_ids BEFORE INSERT ON t_domain_limitation FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
END //
CREATE TRIGGER t_domain_limitation_upd_ids BEFORE UPDATE ON t_domain_limitation FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
END //
CREATE TRIGGER t_domain_group_role_ins_ids BEFORE INSERT ON t_domain_group_role FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
  SET NEW.`GroupId` = (SELECT Id FROM t_group WHERE Guid = NEW.`Group`);
END //
CREATE TRIGGER t_domain_group_role_upd_ids BEFORE UPDATE ON t_domain_group_role FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
  SET NEW.`GroupId` = (SELECT Id FROM t_group WHERE Guid = NEW.`Group`);
END //
CREATE TRIGGER t_domain_user_role_ins_ids BEFORE INSERT ON t_domain_user_role FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
  SET NEW.`UserId` = (SELECT Id FROM t_user WHERE Guid = NEW.`User`);
END //
CREATE TRIGGER t_domain_user_role_upd_ids BEFORE UPDATE ON t_domain_user_role FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
  SET NEW.`UserId` = (SELECT Id FROM t_user WHERE Guid = NEW.`User`);
END //
CREATE TRIGGER t_domain_role_permissions_default_ins_ids BEFORE INSERT ON t_domain_role_permissions_default FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
  SET NEW.`PermissionId` = (SELECT Id FROM c_permission WHERE Guid = NEW.`Permission`);
END //
CREATE TRIGGER t_domain_role_permissions_default_upd_ids BEFORE UPDATE ON t_domain_role_permissions_default FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
  SET NEW.`PermissionId` = (SELECT Id FROM c_permission WHERE Guid = NEW.`Permission`);
END //
CREATE TRIGGER t_domain_role_permissions_limit_ins_ids BEFORE INSERT ON t_domain_role_permissions_limit FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
  SET NEW.`PermissionId` = (SELECT Id FROM c_permission WHERE Guid = NEW.`Permission`);
END //
CREATE TRIGGER t_domain_role_permissions_limit_upd_ids BEFORE UPDATE ON t_domain_role_permissions_limit FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
  SET NEW.`PermissionId` = (SELECT Id FROM c_permission WHERE Guid = NEW.`Permission`);
END //
CREATE TRIGGER t_role_permissions_default_ins_ids BEFORE INSERT ON t_role_permissions_default FOR EACH ROW
BEGIN
  SET NEW.`PermissionId` = (SELECT Id FROM c_permission WHERE Guid = NEW.`Permission`);
END //
CREATE TRIGGER t_role_permissions_default_upd_ids BEFORE UPDATE ON t_role_permissions_default FOR EACH ROW
BEGIN
  SET NEW.`PermissionId` = (SELECT Id FROM c_permission WHERE Guid = NEW.`Permission`);
END //
CREATE TRIGGER t_role_permissions_limit_ins_ids BEFORE INSERT ON t_role_permissions_limit FOR EACH ROW
BEGIN
  SET NEW.`PermissionId` = (SELECT Id FROM c_permission WHERE Guid = NEW.`Permission`);
END //
CREATE TRIGGER t_role_permissions_limit_upd_ids BEFORE UPDATE ON t_role_permissions_limit FOR EACH ROW
BEGIN
  SET NEW.`PermissionId` = (SELECT Id FROM c_permission WHERE Guid = NEW.`Permission`);
END //
CREATE TRIGGER t_group_group_ins_ids BEFORE INSERT ON t_group_group FOR EACH ROW
BEGIN
  SET NEW.`GroupChildId` = (SELECT Id FROM t_group WHERE Guid = NEW.`GroupChild`);
  SET NEW.`GroupParentId` = (SELECT Id FROM t_group WHERE Guid = NEW.`GroupParent`);
END //
CREATE TRIGGER t_group_group_upd_ids BEFORE UPDATE ON t_group_group FOR EACH ROW
BEGIN
  SET NEW.`GroupChildId` = (SELECT Id FROM t_group WHERE Guid = NEW.`GroupChild`);
  SET NEW.`GroupParentId` = (SELECT Id FROM t_group WHERE Guid = NEW.`GroupParent`);
END //
CREATE TRIGGER t_group_permissions_diff_ins_ids BEFORE INSERT ON t_group_permissions_diff FOR EACH ROW
BEGIN
  SET NEW.`GroupId` = (SELECT Id FROM t_group WHERE Guid = NEW.`Group`);
  SET NEW.`PermissionId` = (SELECT Id FROM c_permission WHERE Guid = NEW.`Permission`);
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
END //
CREATE TRIGGER t_group_permissions_diff_upd_ids BEFORE UPDATE ON t_group_permissions_diff FOR EACH ROW
BEGIN
  SET NEW.`GroupId` = (SELECT Id FROM t_group WHERE Guid = NEW.`Group`);
  SET NEW.`PermissionId` = (SELECT Id FROM c_permission WHERE Guid = NEW.`Permission`);
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
END //
CREATE TRIGGER t_user_permissions_diff_ins_ids BEFORE INSERT ON t_user_permissions_diff FOR EACH ROW
BEGIN
  SET NEW.`UserId` = (SELECT Id FROM t_user WHERE Guid = NEW.`User`);
  SET NEW.`PermissionId` = (SELECT Id FROM c_permission WHERE Guid = NEW.`Permission`);
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
END //
CREATE TRIGGER t_user_permissions_diff_upd_ids BEFORE UPDATE ON t_user_permissions_diff FOR EACH ROW
BEGIN
  SET NEW.`UserId` = (SELECT Id FROM t_user WHERE Guid = NEW.`User`);
  SET NEW.`PermissionId` = (SELECT Id FROM c_permission WHERE Guid = NEW.`Permission`);
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
END //
CREATE TRIGGER t_user_group_ins_ids BEFORE INSERT ON t_user_group FOR EACH ROW
BEGIN
  SET NEW.`UserId` = (SELECT Id FROM t_user WHERE Guid = NEW.`User`);
  SET NEW.`GroupId` = (SELECT Id FROM t_group WHERE Guid = NEW.`Group`);
END //
CREATE TRIGGER t_user_group_upd_ids BEFORE UPDATE ON t_user_group FOR EACH ROW
BEGIN
  SET NEW.`UserId` = (SELECT Id FROM t_user WHERE Guid = NEW.`User`);
  SET NEW.`GroupId` = (SELECT Id FROM t_group WHERE Guid = NEW.`Group`);
END //
-- 366's Table_TUserAuth reads ValidTo and ValidFrom as non-null dates; a record written without them
-- (the seed, an auth module that leaves them unset) holds "from now, for ever"
CREATE TRIGGER t_user_auth_ins_ids BEFORE INSERT ON t_user_auth FOR EACH ROW
BEGIN
  SET NEW.`UserId` = (SELECT Id FROM t_user WHERE Guid = NEW.`User`);
  SET NEW.`ValidFrom` = COALESCE(NEW.`ValidFrom`, UTC_TIMESTAMP());
  SET NEW.`ValidTo` = COALESCE(NEW.`ValidTo`, '9999-12-31 23:59:59');
END //
CREATE TRIGGER t_user_auth_upd_ids BEFORE UPDATE ON t_user_auth FOR EACH ROW
BEGIN
  SET NEW.`UserId` = (SELECT Id FROM t_user WHERE Guid = NEW.`User`);
  SET NEW.`ValidFrom` = COALESCE(NEW.`ValidFrom`, OLD.`ValidFrom`);
  SET NEW.`ValidTo` = COALESCE(NEW.`ValidTo`, '9999-12-31 23:59:59');
END //
CREATE TRIGGER t_user_auth_history_ins_ids BEFORE INSERT ON t_user_auth_history FOR EACH ROW
BEGIN
  SET NEW.`UserId` = (SELECT Id FROM t_user WHERE Guid = NEW.`User`);
END //
CREATE TRIGGER t_user_auth_history_upd_ids BEFORE UPDATE ON t_user_auth_history FOR EACH ROW
BEGIN
  SET NEW.`UserId` = (SELECT Id FROM t_user WHERE Guid = NEW.`User`);
END //
CREATE TRIGGER t_user_device_ins_ids BEFORE INSERT ON t_user_device FOR EACH ROW
BEGIN
  SET NEW.`UserId` = (SELECT Id FROM t_user WHERE Guid = NEW.`User`);
  SET NEW.`DeviceId` = (SELECT Id FROM t_device WHERE Guid = NEW.`Device`);
END //
CREATE TRIGGER t_user_device_upd_ids BEFORE UPDATE ON t_user_device FOR EACH ROW
BEGIN
  SET NEW.`UserId` = (SELECT Id FROM t_user WHERE Guid = NEW.`User`);
  SET NEW.`DeviceId` = (SELECT Id FROM t_device WHERE Guid = NEW.`Device`);
END //
CREATE TRIGGER t_user_metadata_ins_ids BEFORE INSERT ON t_user_metadata FOR EACH ROW
BEGIN
  SET NEW.`UserId` = (SELECT Id FROM t_user WHERE Guid = NEW.`User`);
END //
CREATE TRIGGER t_user_metadata_upd_ids BEFORE UPDATE ON t_user_metadata FOR EACH ROW
BEGIN
  SET NEW.`UserId` = (SELECT Id FROM t_user WHERE Guid = NEW.`User`);
END //
CREATE TRIGGER t_token_ins_ids BEFORE INSERT ON t_token FOR EACH ROW
BEGIN
  SET NEW.`UserId` = (SELECT Id FROM t_user WHERE Guid = NEW.`User`);
END //
CREATE TRIGGER t_token_upd_ids BEFORE UPDATE ON t_token FOR EACH ROW
BEGIN
  SET NEW.`UserId` = (SELECT Id FROM t_user WHERE Guid = NEW.`User`);
END //
CREATE TRIGGER t_registration_link_ins_ids BEFORE INSERT ON t_registration_link FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
  SET NEW.`UserId` = (SELECT Id FROM t_user WHERE Guid = NEW.`User`);
END //
CREATE TRIGGER t_registration_link_upd_ids BEFORE UPDATE ON t_registration_link FOR EACH ROW
BEGIN
  SET NEW.`DomainId` = (SELECT Id FROM t_domain WHERE Guid = NEW.`Domain`);
  SET NEW.`UserId` = (SELECT Id FROM t_user WHERE Guid = NEW.`User`);
END //
CREATE TRIGGER t_reset_link_ins_ids BEFORE INSERT ON t_reset_link FOR EACH ROW
BEGIN
  SET NEW.`UserId` = (SELECT Id FROM t_user WHERE Guid = NEW.`User`);
  SET NEW.`UserAuthId` = (SELECT Id FROM t_user_auth WHERE Guid = NEW.`UserAuth`);
END //
CREATE TRIGGER t_reset_link_upd_ids BEFORE UPDATE ON t_reset_link FOR EACH ROW
BEGIN
  SET NEW.`UserId` = (SELECT Id FROM t_user WHERE Guid = NEW.`User`);
  SET NEW.`UserAuthId` = (SELECT Id FROM t_user_auth WHERE Guid = NEW.`UserAuth`);
END //
DELIMITER ;

-- Views (columns as 366's Table_V*.cs read them)
CREATE VIEW v_user AS
SELECT u.Guid, u.Domain, u.Login,
       COALESCE(u.FullyQualifiedName, CONCAT(u.Login, '@', d.DomainName)) AS FullyQualifiedName,
       u.Name, u.Surname, u.ValidTo, u.Creator, u.Alias, u.State, u.MaxTmpUsers,
       (SELECT COUNT(*) FROM t_user c WHERE c.Creator = u.Guid AND c.IsTemporary = 1) AS CreatedTmpUsers,
       u.Mail, u.Phone, u.ValidFrom,
       COALESCE((SELECT r.Role FROM t_domain_user_role r WHERE r.User = u.Guid AND r.Domain = u.Domain LIMIT 1), 0) AS Role,
       u.IsTemporary, u.Description, u.Created, u.LastUpdater, u.LastUpdate, u.DeleteAfter,
       (SELECT COUNT(*) FROM t_user x WHERE x.Login = u.Login) = 1 AS IsLoginUnique
FROM t_user u JOIN t_domain d ON d.Guid = u.Domain;

CREATE VIEW v_group AS
SELECT g.Guid, g.Domain, g.Name, g.Description, CONCAT(g.Name, '@', d.DomainName) AS FullyQualifiedName,
       COALESCE((SELECT r.Role FROM t_domain_group_role r WHERE r.`Group` = g.Guid AND r.Domain = g.Domain LIMIT 1), 0) AS Role,
       0 AS IsGeneric, g.State, g.ValidTo, g.Creator, g.Created, g.LastUpdater, g.LastUpdate,
       (SELECT COUNT(*) FROM t_user_group ug WHERE ug.`Group` = g.Guid) AS childUsersCount,
       (SELECT COUNT(*) FROM t_group_group gg WHERE gg.GroupParent = g.Guid) AS childGroupsCount,
       g.DeleteAfter,
       (SELECT COUNT(*) FROM t_group x WHERE x.Name = g.Name) = 1 AS IsNameUnique
FROM t_group g JOIN t_domain d ON d.Guid = g.Domain;

CREATE VIEW v_device AS
SELECT dv.Guid, ud.User, dv.DeviceIdentifier, ud.Enable, ud.Description, ud.Registered, ud.LastActivity,
       u.Domain, ud.Application, ud.Platform, ud.ValidTill
FROM t_user_device ud JOIN t_device dv ON dv.Guid = ud.Device JOIN t_user u ON u.Guid = ud.User;

CREATE VIEW v_metadata AS
SELECT m.Guid, m.User, m.`Key`, m.Value, a.Id, a.Name, u.Domain
FROM t_user_metadata m JOIN c_application a ON a.Id = m.Application JOIN t_user u ON u.Guid = m.User;

-- the system limits' use (366's GetSystemLimitation_UsedAsync selects Guid, Key, Value)
CREATE VIEW v_system_limit_used AS
SELECT CAST(NULL AS BINARY(16)) AS Guid, 'Domains' AS `Key`, CAST((SELECT COUNT(*) FROM t_domain) AS CHAR) AS Value;
CREATE VIEW v_domain_limit_used AS
SELECT 'Users' AS `Key`, d.Guid AS Domain, CAST((SELECT COUNT(*) FROM t_user u WHERE u.Domain = d.Guid) AS CHAR) AS Value FROM t_domain d
UNION ALL
SELECT 'Groups', d.Guid, CAST((SELECT COUNT(*) FROM t_group g WHERE g.Domain = d.Guid) AS CHAR) FROM t_domain d;

-- Lookup tables: the enum members of 261's data model, Id = the member's value
INSERT INTO c_role (Id, Role) VALUES (0,'STANDARD'),(1,'DOMAIN_ADMIN'),(2,'SYSTEM_ADMIN');
INSERT INTO c_user_state (Id, Name) VALUES (0,'OK'),(1,'BLOCKED'),(2,'DELETED'),(3,'INVALID'),(4,'PWD_CHANGE'),(5,'REGISTRATION'),(6,'PreparedToDelete');
INSERT INTO c_domain_state (Id, State) VALUES (0,'OPENED'),(1,'BLOCKED'),(2,'DELETED'),(3,'REGISTRATION'),(4,'PreparedToDelete');
INSERT INTO c_group_state (Id, Name) VALUES (0,'OK'),(1,'BLOCKED'),(2,'DELETED'),(3,'PreparedToDelete');
INSERT INTO c_permission_state (Id, Name) VALUES (0,'ENABLE'),(1,'DISABLE');
INSERT INTO c_contact_type (Id, Name) VALUES (0,'PHONE'),(1,'MAIL'),(2,'WEB');
INSERT INTO c_address_type (Id, Name) VALUES (0,'POSTAL'),(1,'INVOICE');
INSERT INTO c_auth_type (Id, Name) VALUES (0,'USR_PWD'),(1,'USR_PWD_DS1'),(2,'RFID_SIMPLE'),(1000000,'USR_PWD_SERVICE_ACCOUNT');

-- The permission groups and permissions of 261's InternalDs2PermissionDataBase (the store's start check compares c_permission
-- with it): Name = the key's name, AppName = DS2 (the AppName a built-in Permission reports). GUIDs as Guid.ToByteArray() gives them.
INSERT INTO c_permission_group (Guid, Name) VALUES (0x9964E01310F8124CBF7CCFAC8B8DA138, 'SystemAdmin');
INSERT INTO c_permission_group (Guid, Name) VALUES (0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain');
INSERT INTO c_permission_group (Guid, Name) VALUES (0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xD8D4D4C9D3646C4481B8AE0978645850, 0x9964E01310F8124CBF7CCFAC8B8DA138, 'SystemAdmin_ReadDomainDefault', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xB264AF4D5D701F42A339FEE0942B60BE, 0x9964E01310F8124CBF7CCFAC8B8DA138, 'SystemAdmin_UpdateDomainDefault', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x62B1D92CFAAB894D99B82749455ECEFE, 0x9964E01310F8124CBF7CCFAC8B8DA138, 'SystemAdmin_ReadRoleDefault', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x8B4CFFB51B5BA14D8F3E686D60A97135, 0x9964E01310F8124CBF7CCFAC8B8DA138, 'SystemAdmin_UpdateRoleDefault', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x48F646C62686F34FA669A57558AF3296, 0x9964E01310F8124CBF7CCFAC8B8DA138, 'SystemAdmin_ManageAnyDomain', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x5BE951F6219F704F89C573F082754C9B, 0x9964E01310F8124CBF7CCFAC8B8DA138, 'SystemAdmin_ReadAnyDomain', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x9D8D3FA8CDEEB44FA9E787C5390ADEC6, 0x9964E01310F8124CBF7CCFAC8B8DA138, 'SystemAdmin_AuthenticateImperson', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x1ED15E3A0A2C094085E0EF5E5D2CC8A4, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_AuthenticateImperson', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xD1DB64089647DC46A46D3B915E00C2A9, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_ReadRoleDefault', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x6723DE6C936D58428912A4ADADCAB1F7, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_UpdateRoleDefault', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xE5B5DD5A52584F449BC7F71910BAA020, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_CreateDomain', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x0400794EE1BAEA459A66182E331942F4, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_ReadDomain', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x41E075CBAB752340A77CD17B3AB68AE9, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_UpdateDomain', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xD1DB7D51C20C024087EEC327647D045F, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_DeleteDomain', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xBEEEC2E84F64C344B89E594C8F6CD7EB, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_ReadAddress', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xEF1AEC8E600A3B458CBC0F7DC5DA5923, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_ManageAddress', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xA296670CF25D8646AE3DB8211719A3DF, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_ReadContact', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x5331A9313A0D854DA04F73BE8E4C769A, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_ManageContact', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xEDAC7AE67A6E7C49822EF01A6E025F97, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_ReadDomainAdmins', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xC62191C399C2DE45816971BB283D4067, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_ManageDomainAdmins', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x9C9BC531A52A954B857C3779A6E7C8AF, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_ReadAuthTypePolicy', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xE285578E4F4C5B4494DC9D99F39D54C8, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_ManageAuthTypePolicy', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x95381A4248CCF74BA2284F8F4DF116E3, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_ReadLimitations', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x9EC05F3C73BF844DB2DF3C6C4E9896FD, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_ManageLimitations', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x44FAE28C97789A42BB9518259097A0B3, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_ChangeValidTo', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x1EE04ADBEB79B94FB45F47F0C43C3428, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_ChangeState', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xA55BA71513EB7849A92FAFC4CCE52D3E, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_CreateGroup', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x6298B1F3E4B45847A59237B72536B5FB, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_UpdateGroup', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xAF0B9AD51D6BB4469DE74B5BF93C587B, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_DeleteGroup', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xC32D185B51E1EC448FB8088C2964C8B1, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_CanChangeGroupPermissionStd', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xE2021C9A1405F545957C05E78273533A, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_CanChangeGroupPermissionAdm', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x423B810CD4512F41A18BBFCB06246876, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_CreateUser', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x551309013BBC154D856AE0D7CC60547D, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_DeleteUser', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x925F373127C0C14F83E3EF21A31C3304, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_DeleteStdUser', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xCB3E8297081AE541A6C01F51ADEC892C, 0x68B1CBE6EE44DB40A15AAA50984D6DAB, 'Domain_DeleteTmpUser', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xFB7C80CA788363478C6CF8D86F79E249, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_PLACEHOLDER_NoRights', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xA4B1D9EBF972874AAF01DD1928270E12, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_ReadBaseInfoNotSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xE100198EC2FAC1439593B11A828E8EEC, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_UpdateBaseInfoSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xBF465E9ECF560E4AA82A6AE937EBE34F, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_UpdateBaseInfoNotSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x6F52C473DF4FF74185F634E9C3A1833B, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_ReadDetailInfoNotSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x9AC4510084C3C045BA1082CDDB2C89B4, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_UpdateDetailInfoSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x9A61111A2BC39A43B65BD845FDFAE229, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_UpdateDetailInfoNotSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xE6C395B7CEB42E42B98A6194DA41C4A0, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_ReadFullInfoNotSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xE2779142556F6D4A87E9060E0F3389EC, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_CreateMetadataInfoSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x189ABBEFF8556D4FB3E907CA673D6942, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_CreateMetadataInfoNotSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x4530CE972966F940AAB65494250BA10E, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_ReadMetadataInfoSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x5C2D24F3BBFE044CB3CA176C9AA0DB48, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_ReadMetadataInfoNotSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xA1A7E1147F495A4FBE1C9680A09E1723, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_UpdateMetadataInfoSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x9AD7D124B17CA84A92C22AFE2F891132, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_UpdateMetadataInfoNotSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xF8EF56F25EFFD7479D75AF4EB80230D8, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_DeleteMetadataInfoSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xDBC5D653FFE1CC4CB133C74CDEC06166, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_DeleteMetadataInfoNotSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x1B947823DC520F469F60270950DF40D1, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_ChangeValidTo', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x683079C7150313468B528470F910FF91, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_CanBlock', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x0FD4A4232334CE4FA48E9F7DB7112CDC, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_CanUnblock', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x9EA8263D3727EE4E9344402E8D1E817E, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_CanChangeMaxTmpUsers', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x7F9A04B38E669C4AAF1CD06F0328D0CD, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_ReadAuthInfoNotSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x2794AB293BE32549BBDCEE81BF4C2869, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_CanChangeAuthInfoSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x708CAB0227B3C04C8372B8FC94BA7581, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_CanChangeAuthInfoNotSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x83D4CA0FC254FE458E6C58A4589C7867, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_ReadGroupInfoNotSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x06CD578E107A43409A6D36716BE56801, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_CanChangeGroupInfoSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x489CD7E5BE7A974092033013242BB55A, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_CanChangeGroupInfoNotSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xF3DAA85AF505994DA5FDD560A31C285D, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_ReadPermissionNotSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xEBA73906AAD89743A05EAD0864C22131, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_CanChangePermissionSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x2AE1CACF63CAD84EB778F5D1A57EC1DD, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_CanChangePermissionNotSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0x463A4CD38F445840810A320196C6AB68, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_CanManageDevicesSelf', 'DS2');
INSERT INTO c_permission (Guid, `Group`, Name, AppName) VALUES (0xE7201F3F92FA14408E345B6C5884FFC3, 0x2057B265BCE3CC4F87801C9AF18FEAA9, 'User_CanManageDevicesNotSelf', 'DS2');

-- The first domain and its administrator: login admin, password admin (USR_PWD; 338's SHA256_DS1 form:
-- AuthData1 = salt, AuthData2 = SHA-256 of salt + password, AuthData4 = the algorithm's name; no pepper)
SET @dom  = 0x0C9FE6D1B0B84F4F9E4E2B1E5C6A7D01;
SET @adm  = 0x4A1C2B3D4E5F46708192A3B4C5D6E7F8;
SET @auth = 0x7E6D5C4B3A2949188776655443322110;
INSERT INTO t_domain (Guid, State, DomainName, Name, ValidFrom) VALUES (@dom, 0, 'system', 'System domain', UTC_TIMESTAMP());
INSERT INTO t_user (Guid, Domain, Login, Name, State, IsTemporary, ValidFrom, Created) VALUES (@adm, @dom, 'admin', 'Administrator', 0, 0, UTC_TIMESTAMP(), UTC_TIMESTAMP());
INSERT INTO t_domain_user_role (Domain, User, Role) VALUES (@dom, @adm, 2);
INSERT INTO t_user_auth (Guid, User, Type, ValidFrom, AuthData1, AuthData2, AuthData4, ChangeAfter1stLogin, ChangeDataDisabled)
  VALUES (@auth, @adm, 0, UTC_TIMESTAMP(), 'seed-salt', UNHEX(SHA2(CONCAT('seed-salt', 'admin'), 256)), 'SHA256_DS1', 0, 0);

-- what the server reads at its first requests, seeded.
-- The applications a request's AppId names (the store refuses an unknown AppId): 1 = the DS1 bridge (299/365), 2 = DS2 clients.
INSERT INTO c_application (Id, Name) VALUES (1, 'DS1_BRIDGE'), (2, 'DS2');
-- The default domain limits (Type 'domain': 366 parses every row as a DomainLimitation key), copied for the system domain.
-- TokenMaxLifetime in minutes (338's token validity); AuthTypesEnable empty = every auth type allowed.
INSERT INTO c_limitation_default (`Key`, Value, Description, `Type`) VALUES
  ('Users', '1000', 'users in a domain', 'domain'), ('Groups', '1000', 'groups in a domain', 'domain'),
  ('TmpUsersPerUser', '10', 'temporary users one user may create', 'domain'), ('TmpUsers', '100', 'temporary users in a domain', 'domain'),
  ('ExtUsers', '100', 'external users', 'domain'), ('Contacts', '100', 'contacts', 'domain'), ('Addresses', '100', 'addresses', 'domain'),
  ('Metadata', '10000', 'metadata items', 'domain'), ('MetadataPerUser', '100', 'metadata items per user', 'domain'),
  ('TokenMaxLifetime', '60', 'token lifetime, minutes', 'domain'), ('TmpUserMaxLifetime', '1440', 'temporary user lifetime, minutes', 'domain'),
  ('AuthTypesEnable', '', 'allowed auth types (comma list; empty = all)', 'domain'), ('ExtGroups', '100', 'external groups', 'domain');
INSERT INTO t_domain_limitation (`Key`, Domain, Value) SELECT `Key`, @dom, Value FROM c_limitation_default;
-- The password policy of the login/password modules (338's CheckPwdPolicy reads each key; 0 = off, Length in characters,
-- Repetition = earlier passwords refused), for USR_PWD and USR_PWD_DS1, copied for the system domain.
INSERT INTO c_auth_type_policy_default (AuthType, `Key`, Value, Description) VALUES
  (0, 'Period', 0, 'password validity, days (0 = the module''s maximum)'), (0, 'Complexity', 0, 'ComplexityFlags (0 = none)'),
  (0, 'Length', 6, 'minimum length'), (0, 'Repetition', 3, 'earlier passwords refused'), (0, 'ExpirationDependency', 0, ''),
  (1, 'Period', 0, ''), (1, 'Complexity', 0, ''), (1, 'Length', 1, ''), (1, 'Repetition', 0, ''), (1, 'ExpirationDependency', 0, '');
INSERT INTO t_domain_auth_type_policy (Domain, AuthType, `Key`, Value) SELECT @dom, AuthType, `Key`, Value FROM c_auth_type_policy_default;
-- The system limit (Type 'system', 366's GetSystemLimitationsAsync): how many domains the server holds.
INSERT INTO c_limitation_default (`Key`, Value, Description, `Type`) VALUES ('Domains', '1000', 'domains on the server', 'system');
-- Role defaults (roles: 0 STANDARD, 1 DOMAIN_ADMIN, 2 SYSTEM_ADMIN): the system admin holds every permission, a domain
-- admin the Domain and User groups', a standard user the User group's *Self ones and reading others' base info.
INSERT INTO t_role_permissions_default (Role, Permission, State) SELECT 2, Guid, 0 FROM c_permission;
INSERT INTO t_role_permissions_default (Role, Permission, State) SELECT 1, Guid, 0 FROM c_permission
  WHERE `Group` IN (0x68B1CBE6EE44DB40A15AAA50984D6DAB, 0x2057B265BCE3CC4F87801C9AF18FEAA9);
INSERT INTO t_role_permissions_default (Role, Permission, State) SELECT 0, Guid, 0 FROM c_permission
  WHERE `Group` = 0x2057B265BCE3CC4F87801C9AF18FEAA9 AND (Name LIKE '%Self' AND Name NOT LIKE '%NotSelf' OR Name = 'User_ReadBaseInfoNotSelf');
INSERT INTO t_domain_role_permissions_default (Domain, Role, Permission, State) SELECT @dom, Role, Permission, State FROM t_role_permissions_default;
