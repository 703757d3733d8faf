USE Meltalix_jobcenter;

-- Health checker schema: what to check (HealthCheckDefinition) and each check's result
-- (HealthCheckLog), with the procedures of Dal/Consts.cs.
-- ServiceType: 0 SocketServer, 1 MQ, 2 Job.  HealthCheckLog.Status: 0 Success, 1 Error,
-- 2 DelayCheck (an MQ probe sent and waiting for its round trip; Checked is set when it returns).
-- Parameters named like columns (id, Status, ...) are what the C# code sends; inside the
-- procedures columns are therefore always qualified with a table alias.

CREATE TABLE IF NOT EXISTS HealthCheckDefinition (
    id               INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Name             VARCHAR(100) NOT NULL DEFAULT '',
    ServerAddress    VARCHAR(200) NULL,
    ServerPort       INT NOT NULL DEFAULT 0,
    ServiceType      INT NOT NULL DEFAULT 0,
    MQUrl            VARCHAR(500) NULL,
    MQName           VARCHAR(200) NULL,
    Frequency        INT NOT NULL DEFAULT 60000,   -- milliseconds between checks
    MQDelayCheck     INT NOT NULL DEFAULT 300,     -- seconds an MQ probe may take
    NotifyFreezeSend INT NOT NULL DEFAULT 0,       -- seconds (alert suppression; not used here)
    Enabled          BIT(1) NOT NULL DEFAULT b'1',
    CreatedBy        VARCHAR(100) NULL,
    Created          DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    ModifiedBy       VARCHAR(100) NULL,
    Modified         DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS HealthCheckLog (
    id            BIGINT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
    HealthCheckId INT NOT NULL,
    Status        INT NOT NULL DEFAULT 0,
    Source        VARCHAR(100) NULL,
    Message       TEXT NULL,
    Notified      INT NOT NULL DEFAULT 0,
    Checked       DATETIME NULL,
    CreatedBy     VARCHAR(100) NULL,
    Created       DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    ModifiedBy    VARCHAR(100) NULL,
    Modified      DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    KEY IX_HealthCheckLog_Status (Status, Checked, Notified),
    KEY IX_HealthCheckLog_Created (Created)
);

DELIMITER //

DROP PROCEDURE IF EXISTS Select_HealthCheckDefinition //
CREATE PROCEDURE Select_HealthCheckDefinition()
BEGIN
    SELECT d.id, d.Name, d.ServerAddress, d.ServerPort, d.ServiceType, d.MQUrl, d.MQName, d.Frequency,
           d.MQDelayCheck, d.NotifyFreezeSend, d.Enabled, d.CreatedBy, d.Created, d.ModifiedBy, d.Modified
      FROM HealthCheckDefinition d ORDER BY d.id;
END //

-- Writes one check result and returns its id as a scalar.
DROP PROCEDURE IF EXISTS Add_HealthCheckLog //
CREATE PROCEDURE Add_HealthCheckLog(IN HealthCheckId INT, IN Status INT, IN Source VARCHAR(100), IN Message TEXT)
BEGIN
    INSERT INTO HealthCheckLog (HealthCheckId, Status, Source, Message, Notified, Created, Modified)
    VALUES (HealthCheckId, Status, Source, Message, 0, NOW(), NOW());
    SELECT LAST_INSERT_ID();
END //

-- The MQ probe of log row id came back: marks that DelayCheck row checked (once).
DROP PROCEDURE IF EXISTS Update_HealthCheckDelayCheck //
CREATE PROCEDURE Update_HealthCheckDelayCheck(IN id BIGINT UNSIGNED)
BEGIN
    UPDATE HealthCheckLog l SET l.Checked = NOW(), l.Modified = NOW()
     WHERE l.id = id AND l.Status = 2 AND l.Checked IS NULL;
END //

-- DelayCheck rows of enabled definitions still not checked and not notified after the
-- definition's MQDelayCheck seconds, with the definition's Name. Changes nothing: the alert is
-- claimed per row by Update_HealthCheckNotified.
DROP PROCEDURE IF EXISTS UpdateSelect_HealthCheckNotification //
CREATE PROCEDURE UpdateSelect_HealthCheckNotification()
BEGIN
    SELECT l.id, l.HealthCheckId, d.Name, l.Status, l.Source, l.Message, l.Notified, l.Checked,
           l.CreatedBy, l.Created, l.ModifiedBy, l.Modified
      FROM HealthCheckLog l JOIN HealthCheckDefinition d ON d.id = l.HealthCheckId
     WHERE l.Status = 2 AND l.Checked IS NULL AND l.Notified = 0 AND d.Enabled = 1
       AND l.Created < NOW() - INTERVAL d.MQDelayCheck SECOND
     ORDER BY l.id;
END //

-- Claims the alert of log row id: 1 row only the first time.
DROP PROCEDURE IF EXISTS Update_HealthCheckNotified //
CREATE PROCEDURE Update_HealthCheckNotified(IN id BIGINT UNSIGNED)
BEGIN
    UPDATE HealthCheckLog l SET l.Notified = 1, l.Modified = NOW()
     WHERE l.id = id AND l.Notified = 0;
END //

-- Deletes log rows older than 1 day; the affected-row count is the number deleted.
DROP PROCEDURE IF EXISTS Delete_HealthCheckCleanning //
CREATE PROCEDURE Delete_HealthCheckCleanning()
BEGIN
    DELETE FROM HealthCheckLog WHERE Created < NOW() - INTERVAL 1 DAY;
END //

DELIMITER ;
