-- The Webhooks.Registration table as the Registration entity (Webhooks/Schema/Registration.cs)
-- maps it for MySql.Data.Entity: Guid as CHAR(36), enums as INT, byte as TINYINT UNSIGNED.
-- Created and LastNotificationSent are filled by the database (UTC). Safe to apply again.
-- Applied as root: MySql.Data 6.9 fails on the NULL collation ids that MariaDB 10.10+ lists, so
-- the server is asked for ids on every collation (old_mode NO_NULL_COLLATION_IDS).
SET GLOBAL old_mode = IF(FIND_IN_SET('NO_NULL_COLLATION_IDS', @@global.old_mode), @@global.old_mode,
                         CONCAT_WS(',', NULLIF(@@global.old_mode, ''), 'NO_NULL_COLLATION_IDS'));

-- The database and the user that Web.config's WebhooksDBConnectionString names.
CREATE DATABASE IF NOT EXISTS Webhooks;
CREATE USER IF NOT EXISTS 'webhooks'@'127.0.0.1' IDENTIFIED BY 'webhooks';
CREATE USER IF NOT EXISTS 'webhooks'@'localhost' IDENTIFIED BY 'webhooks';
GRANT ALL ON Webhooks.* TO 'webhooks'@'127.0.0.1';
GRANT ALL ON Webhooks.* TO 'webhooks'@'localhost';
USE Webhooks;

CREATE TABLE IF NOT EXISTS `Registration` (
  `Id` CHAR(36) NOT NULL,
  `QueryId` BIGINT NOT NULL,
  `Monitor` INT NOT NULL,
  `MonitorName` VARCHAR(255) NOT NULL,
  `TriggerEvent` INT NOT NULL,
  `QueryOption` LONGTEXT NULL,
  `UserId` CHAR(36) NOT NULL,
  `Username` VARCHAR(50) NOT NULL,
  `DatabaseName` VARCHAR(124) NOT NULL,
  `ServerName` VARCHAR(15) NOT NULL,
  `Authority` LONGTEXT NOT NULL,
  `Token` LONGTEXT NOT NULL,
  `GroupId` INT NOT NULL,
  `ResourceUrl` LONGTEXT NOT NULL,
  `CallbackUrl` VARCHAR(256) NOT NULL,
  `CallbackId` VARCHAR(100) NULL,
  `CallbackToken` VARCHAR(255) NOT NULL,
  `Created` DATETIME NOT NULL DEFAULT (UTC_TIMESTAMP()),
  `Edited` DATETIME NULL,
  `LastNotificationSent` DATETIME NOT NULL DEFAULT (UTC_TIMESTAMP()),
  `Suspended` DATETIME NULL,
  `FailedAttempts` TINYINT UNSIGNED NOT NULL DEFAULT 0,
  `FailedRestarts` TINYINT UNSIGNED NOT NULL DEFAULT 0,
  `LastFailedDate` DATETIME NULL,
  `Description` VARCHAR(255) NULL,
  PRIMARY KEY (`Id`),
  UNIQUE KEY `IDX_Registration_MonitorTriggerEvents` (`UserId`, `QueryId`, `Monitor`, `TriggerEvent`, `MonitorName`),
  UNIQUE KEY `IDX_Registration_Grouping` (`UserId`, `ServerName`, `DatabaseName`, `GroupId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Id is a database-generated Guid: MySql.Data.Entity inserts without it and reads the new key
-- back from tmpIdentity_Registration, which this trigger fills.
DROP TRIGGER IF EXISTS `Registration_IdentityTgr`;
DELIMITER $$
CREATE TRIGGER `Registration_IdentityTgr` BEFORE INSERT ON `Registration`
FOR EACH ROW BEGIN
  DROP TEMPORARY TABLE IF EXISTS tmpIdentity_Registration;
  CREATE TEMPORARY TABLE tmpIdentity_Registration (guid CHAR(36)) ENGINE=MEMORY;
  IF NEW.`Id` IS NULL OR NEW.`Id` = '' THEN
    SET NEW.`Id` = UUID();
  END IF;
  INSERT INTO tmpIdentity_Registration VALUES (NEW.`Id`);
END$$
DELIMITER ;
