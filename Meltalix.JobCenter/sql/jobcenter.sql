USE Meltalix_jobcenter;

-- Job center schema: definitions, runs (JobLog) and worker servers, with the procedures
-- Dal/JobCenterManager.cs calls.
-- Status numbers (JobLog.Status and JobDefinition.Status, Meltalix.Core.Job.JobStatusEnum):
--   0 Initialized (queued), 1 Requested (claimed by a server), 2 Working, 3 Completing,
--   4 Completed, 5 Failed, 6 Suspend, 7 Retried (a failed run whose retry has been queued).
-- Trigger numbers (JobTriggerEnum): 0 Daily, 1 Hourly, 2 Fixed, 3 Custom.
-- JobServer.Status: 1 active, 0 inactive.
-- A C# DateTime.MinValue arrives as '0001-01-01 00:00:00'; it is stored as NULL, and NULL reads
-- back as DateTime.MinValue.

CREATE TABLE IF NOT EXISTS JobDefinition (
    id               INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Name             VARCHAR(100) NOT NULL DEFAULT '',
    JobClass         VARCHAR(500) NOT NULL DEFAULT '',
    Server           VARCHAR(100) NULL,              -- NULL or '' means any server
    `Trigger`        INT NOT NULL DEFAULT 0,
    TriggerDetail    DATETIME NULL,
    RunningInService BIT(1) NOT NULL DEFAULT b'0',   -- may run inside the maintenance window
    Status           INT NOT NULL DEFAULT 0,
    RetryTimes       INT NOT NULL DEFAULT 0,
    NextRun          DATETIME NULL,
    DelayCheck       INT NOT NULL DEFAULT 0,          -- seconds a due run may wait to be queued
    Overdue          INT NOT NULL DEFAULT 0,          -- seconds a run may work; 0 means no limit
    Enabled          BIT(1) NOT NULL DEFAULT b'1',
    Start            DATETIME NULL,
    `End`            DATETIME NULL,
    Created          DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    CreatedBy        VARCHAR(100) NULL,
    Modified         DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    ModifiedBy       VARCHAR(100) NULL,
    Param            TEXT NULL
);

CREATE TABLE IF NOT EXISTS JobLog (
    id         BIGINT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
    JobID      INT NOT NULL,
    Server     VARCHAR(100) NULL,      -- claiming server; set on a queued run it pins the run
    Status     INT NOT NULL DEFAULT 0,
    Start      DATETIME NULL,
    `End`      DATETIME NULL,
    Steps      INT NOT NULL DEFAULT 0,
    Progress   INT NOT NULL DEFAULT 0,
    RetrySeq   INT NOT NULL DEFAULT 0,                -- 0 for the first run, n for the n-th retry
    RetryRef   BIGINT UNSIGNED NOT NULL DEFAULT 0,    -- id of the first run of a retry chain
    RetryTimes INT NOT NULL DEFAULT 0,
    Notified   BIT(1) NOT NULL DEFAULT b'0',
    Message    TEXT NULL,
    Created    DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    Modified   DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    Param      TEXT NULL,
    KEY IX_JobLog_Status (Status),
    KEY IX_JobLog_JobID (JobID)
);

CREATE TABLE IF NOT EXISTS JobServer (
    JobServer      VARCHAR(100) NOT NULL PRIMARY KEY,
    CheckFrequency INT NOT NULL DEFAULT 0,      -- milliseconds between the server's polls
    Status         INT NOT NULL DEFAULT 1,
    LastSeen       DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    Created        DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    Modified       DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- Run rows as GetJobModel reads them: the definition's Name and JobClass joined in.
CREATE OR REPLACE VIEW V_JobLog AS
SELECT l.id, l.JobID, d.Name, d.JobClass, l.Server, l.Status, l.Start, l.`End`, l.Steps,
       l.Progress, l.RetrySeq, l.RetryRef, l.RetryTimes, l.Notified, l.Message, l.Created,
       l.Modified, l.Param
FROM JobLog l LEFT JOIN JobDefinition d ON d.id = l.JobID;

-- Server rows as GetJobServerModel reads them; RunningJobs counts the server's claimed and
-- working runs.
CREATE OR REPLACE VIEW V_JobServer AS
SELECT s.JobServer, s.CheckFrequency,
       (SELECT COUNT(*) FROM JobLog l WHERE l.Server = s.JobServer AND l.Status IN (1, 2)) AS RunningJobs,
       s.Status, s.LastSeen, s.Created, s.Modified
FROM JobServer s;

DELIMITER //

-- ---------------------------------------------------------------- scheduling (JobDispatcher)

-- Enabled definitions without a NextRun; the dispatcher computes it.
DROP PROCEDURE IF EXISTS JobDefinition_SelectForSchedule //
CREATE PROCEDURE JobDefinition_SelectForSchedule()
BEGIN
    SELECT * FROM JobDefinition WHERE Enabled = 1 AND NextRun IS NULL ORDER BY id;
END //

-- Sets status and NextRun of a definition read by JobDefinition_SelectForSchedule. Refused
-- (0 rows) when NextRun was set meanwhile or the definition was edited since it was read
-- (_modified is the Modified value read).
DROP PROCEDURE IF EXISTS JobDefinition_UpdateNextRun //
CREATE PROCEDURE JobDefinition_UpdateNextRun(IN _id INT, IN _status INT, IN _nextRun DATETIME, IN _modified DATETIME)
BEGIN
    UPDATE JobDefinition
       SET Status = _status,
           NextRun = IF(_nextRun <= '0001-01-01 00:00:00', NULL, _nextRun)
     WHERE id = _id AND NextRun IS NULL AND Modified = _modified;
END //

-- Queues every enabled definition that is due (NextRun <= now) as a run, then clears its NextRun
-- and sets it Working (the dispatcher resets it and computes the next NextRun). A Fixed trigger
-- runs once: it is set Completed instead, which the dispatcher leaves alone. Inside the
-- maintenance window only definitions with RunningInService = 1 are queued. Ends with SELECT 0.
DROP PROCEDURE IF EXISTS JobDefinition_UpdateForAddJobLog //
CREATE PROCEDURE JobDefinition_UpdateForAddJobLog(IN IsInService BOOLEAN)
BEGIN
    DECLARE v_now DATETIME DEFAULT NOW();
    DECLARE v_due INT DEFAULT 0;

    START TRANSACTION;
    -- Lock the due definitions so two dispatchers cannot queue the same one twice.
    SELECT COUNT(*) INTO v_due FROM JobDefinition
     WHERE Enabled = 1 AND NextRun <= v_now AND (IFNULL(IsInService, 0) = 0 OR RunningInService = 1)
       FOR UPDATE;

    INSERT INTO JobLog (JobID, Status, RetryTimes, Param, Created, Modified)
    SELECT id, 0, RetryTimes, Param, v_now, v_now FROM JobDefinition
     WHERE Enabled = 1 AND NextRun <= v_now AND (IFNULL(IsInService, 0) = 0 OR RunningInService = 1);

    UPDATE JobDefinition
       SET NextRun = NULL, Status = IF(`Trigger` = 2, 4, 2)
     WHERE Enabled = 1 AND NextRun <= v_now AND (IFNULL(IsInService, 0) = 0 OR RunningInService = 1);
    COMMIT;

    SELECT 0;
END //

-- Enabled definitions whose NextRun passed more than DelayCheck seconds ago without being queued.
DROP PROCEDURE IF EXISTS JobDefinition_SelectNotProcessed //
CREATE PROCEDURE JobDefinition_SelectNotProcessed()
BEGIN
    SELECT * FROM JobDefinition
     WHERE Enabled = 1 AND NextRun < NOW() - INTERVAL DelayCheck SECOND
     ORDER BY id;
END //

-- ---------------------------------------------------------------- runs (workers)

-- Claims the oldest queued run this server may take: the definition's Server is empty or equal,
-- and the run itself is not pinned to another server. Returns that one row, or no row when
-- nothing is queued or another caller claimed it first. A poll also counts as the server's
-- heartbeat for JobServer_AutoInactive.
DROP PROCEDURE IF EXISTS JobLog_Request //
CREATE PROCEDURE JobLog_Request(IN _server VARCHAR(100))
BEGIN
    DECLARE v_id BIGINT UNSIGNED DEFAULT NULL;
    DECLARE v_claimed INT DEFAULT 0;

    UPDATE JobServer SET LastSeen = NOW(), Status = 1 WHERE JobServer = _server;

    SET v_id = (SELECT l.id FROM JobLog l JOIN JobDefinition d ON d.id = l.JobID
                 WHERE l.Status = 0
                   AND (IFNULL(d.Server, '') = '' OR d.Server = _server)
                   AND (IFNULL(l.Server, '') = '' OR l.Server = _server)
                 ORDER BY l.id LIMIT 1);
    IF v_id IS NOT NULL THEN
        UPDATE JobLog SET Status = 1, Server = _server, Modified = NOW()
         WHERE id = v_id AND Status = 0;
        SET v_claimed = ROW_COUNT();
    END IF;

    SELECT * FROM V_JobLog WHERE id = v_id AND v_claimed = 1;
END //

-- Requested -> Working. 0 rows when the run is not in Requested (already started or unknown).
DROP PROCEDURE IF EXISTS JobLog_Start //
CREATE PROCEDURE JobLog_Start(IN _id BIGINT UNSIGNED)
BEGIN
    UPDATE JobLog SET Status = 2, Start = NOW(), Modified = NOW()
     WHERE id = _id AND Status = 1;
END //

-- Progress of a Working run; 0 rows when the run is not Working.
DROP PROCEDURE IF EXISTS JobLog_UpdateProgress //
CREATE PROCEDURE JobLog_UpdateProgress(IN _id BIGINT UNSIGNED, IN _steps INT, IN _progress INT, IN _message TEXT)
BEGIN
    UPDATE JobLog SET Steps = _steps, Progress = _progress, Message = _message, Modified = NOW()
     WHERE id = _id AND Status = 2;
END //

-- Only a Working run takes the reported status; 0 rows otherwise (e.g. already completed, or
-- failed as overdue).
DROP PROCEDURE IF EXISTS JobLog_Complete //
CREATE PROCEDURE JobLog_Complete(IN _id BIGINT UNSIGNED, IN _status INT, IN _steps INT, IN _message TEXT)
BEGIN
    UPDATE JobLog SET Status = _status, Steps = _steps, Message = _message, `End` = NOW(), Modified = NOW()
     WHERE id = _id AND Status = 2;
END //

-- ---------------------------------------------------------------- errors and retries

-- First fails Working runs older than their definition's Overdue seconds (Overdue > 0). Then
-- returns the Failed runs the dispatcher must handle: those with retries left (RetrySeq <
-- RetryTimes; JobLog_AddJobRetry moves them to Retried, so they come back only once) and those
-- with none left that are not notified yet (returned until JobLog_Notified claims the alert;
-- JobLog_AddJobRetry refuses them). So every failed run is alerted once and a chain is retried
-- at most RetryTimes times.
DROP PROCEDURE IF EXISTS JobLog_ProcessErrors //
CREATE PROCEDURE JobLog_ProcessErrors()
BEGIN
    UPDATE JobLog l JOIN JobDefinition d ON d.id = l.JobID
       SET l.Status = 5, l.`End` = NOW(), l.Modified = NOW(),
           l.Message = CONCAT('Overdue', IFNULL(CONCAT(': ', NULLIF(l.Message, '')), ''))
     WHERE l.Status = 2 AND d.Overdue > 0 AND l.Start < NOW() - INTERVAL d.Overdue SECOND;

    SELECT * FROM V_JobLog
     WHERE Status = 5 AND (RetrySeq < RetryTimes OR Notified = 0)
     ORDER BY id;
END //

-- Marks failed run _id Retried and queues its retry (RetrySeq + 1, RetryRef = first run of the
-- chain, Steps and Param carried over). The retry is not pinned to _server, so another server
-- can take it. SELECT 0 when queued, SELECT 1 when refused (no retries left, or not Failed,
-- e.g. already retried by another dispatcher).
DROP PROCEDURE IF EXISTS JobLog_AddJobRetry //
CREATE PROCEDURE JobLog_AddJobRetry(IN _id BIGINT UNSIGNED, IN _jobID INT, IN _server VARCHAR(100), IN _steps INT,
                                    IN _retrySeq INT, IN _retryRef BIGINT UNSIGNED, IN _retryTimes INT, IN _param TEXT)
BEGIN
    DECLARE v_marked INT DEFAULT 0;

    UPDATE JobLog SET Status = 7, Modified = NOW()
     WHERE id = _id AND Status = 5 AND RetrySeq < RetryTimes;
    SET v_marked = ROW_COUNT();

    IF v_marked = 1 THEN
        INSERT INTO JobLog (JobID, Status, Steps, RetrySeq, RetryRef, RetryTimes, Param, Created, Modified)
        VALUES (_jobID, 0, IFNULL(_steps, 0), _retrySeq + 1, _retryRef, _retryTimes, _param, NOW(), NOW());
        SELECT 0;
    ELSE
        SELECT 1;
    END IF;
END //

-- Claims the alert of a run: 1 row only the first time.
DROP PROCEDURE IF EXISTS JobLog_Notified //
CREATE PROCEDURE JobLog_Notified(IN _id BIGINT UNSIGNED)
BEGIN
    UPDATE JobLog SET Notified = 1, Modified = NOW() WHERE id = _id AND Notified = 0;
END //

-- ---------------------------------------------------------------- servers

-- Inserts the server, or refreshes it: active, seen now.
DROP PROCEDURE IF EXISTS JobServer_Register //
CREATE PROCEDURE JobServer_Register(IN _server VARCHAR(100), IN _frequency INT)
BEGIN
    INSERT INTO JobServer (JobServer, CheckFrequency, Status, LastSeen, Created, Modified)
    VALUES (_server, _frequency, 1, NOW(), NOW(), NOW())
    ON DUPLICATE KEY UPDATE CheckFrequency = VALUES(CheckFrequency), Status = 1,
                            LastSeen = VALUES(LastSeen), Modified = VALUES(Modified);
END //

-- Sets frequency and status (_s: 1 active, 0 inactive) of a known server; 0 rows when unknown.
DROP PROCEDURE IF EXISTS JobServer_Update //
CREATE PROCEDURE JobServer_Update(IN _server VARCHAR(200), IN _frequency INT, IN _s INT)
BEGIN
    UPDATE JobServer SET CheckFrequency = _frequency, Status = _s, LastSeen = NOW(), Modified = NOW()
     WHERE JobServer = _server;
END //

-- Active servers not seen (registered or polled) for more than 3 x CheckFrequency ms become
-- inactive.
DROP PROCEDURE IF EXISTS JobServer_AutoInactive //
CREATE PROCEDURE JobServer_AutoInactive()
BEGIN
    UPDATE JobServer SET Status = 0, Modified = NOW()
     WHERE Status = 1 AND LastSeen < NOW() - INTERVAL (3 * CheckFrequency / 1000) SECOND;
END //

DROP PROCEDURE IF EXISTS Select_GetAvailableServers //
CREATE PROCEDURE Select_GetAvailableServers()
BEGIN
    SELECT * FROM V_JobServer WHERE Status = 1 ORDER BY JobServer;
END //

-- ---------------------------------------------------------------- admin
-- Paging: result set 1 is the page (_pageCurrent starts at 1), result set 2 the total count.
-- A filter at its default (0, '', NULL, false, or a '0001-01-01' date) does not filter.

DROP PROCEDURE IF EXISTS P_Select_AllJobServer_Page //
CREATE PROCEDURE P_Select_AllJobServer_Page(IN _status INT, IN _jobserver VARCHAR(200), IN _pageCurrent INT, IN _pageSize INT)
BEGIN
    DECLARE v_size INT DEFAULT GREATEST(IFNULL(_pageSize, 0), 0);
    DECLARE v_skip INT DEFAULT (GREATEST(IFNULL(_pageCurrent, 1), 1) - 1) * v_size;

    SELECT * FROM V_JobServer
     WHERE (IFNULL(_status, 0) = 0 OR Status = _status)
       AND (IFNULL(_jobserver, '') = '' OR JobServer LIKE CONCAT('%', _jobserver, '%'))
     ORDER BY JobServer
     LIMIT v_skip, v_size;

    SELECT COUNT(*) FROM JobServer
     WHERE (IFNULL(_status, 0) = 0 OR Status = _status)
       AND (IFNULL(_jobserver, '') = '' OR JobServer LIKE CONCAT('%', _jobserver, '%'));
END //

-- _start / _end bound the run's Start and End.
DROP PROCEDURE IF EXISTS P_Select_JobLog_Page //
CREATE PROCEDURE P_Select_JobLog_Page(IN _id BIGINT UNSIGNED, IN _jobid INT, IN _server VARCHAR(100), IN _status INT,
                                      IN _notified BIT(1), IN _start DATETIME, IN _end DATETIME,
                                      IN _pagecurrent INT, IN _pagesize INT)
BEGIN
    DECLARE v_size INT DEFAULT GREATEST(IFNULL(_pagesize, 0), 0);
    DECLARE v_skip INT DEFAULT (GREATEST(IFNULL(_pagecurrent, 1), 1) - 1) * v_size;

    SELECT * FROM V_JobLog
     WHERE (IFNULL(_id, 0) = 0 OR id = _id)
       AND (IFNULL(_jobid, 0) = 0 OR JobID = _jobid)
       AND (IFNULL(_server, '') = '' OR Server = _server)
       AND (IFNULL(_status, 0) = 0 OR Status = _status)
       AND (IFNULL(_notified, 0) = 0 OR Notified = 1)
       AND (_start IS NULL OR _start <= '0001-01-01 00:00:00' OR Start >= _start)
       AND (_end IS NULL OR _end <= '0001-01-01 00:00:00' OR `End` <= _end)
     ORDER BY id DESC
     LIMIT v_skip, v_size;

    SELECT COUNT(*) FROM JobLog
     WHERE (IFNULL(_id, 0) = 0 OR id = _id)
       AND (IFNULL(_jobid, 0) = 0 OR JobID = _jobid)
       AND (IFNULL(_server, '') = '' OR Server = _server)
       AND (IFNULL(_status, 0) = 0 OR Status = _status)
       AND (IFNULL(_notified, 0) = 0 OR Notified = 1)
       AND (_start IS NULL OR _start <= '0001-01-01 00:00:00' OR Start >= _start)
       AND (_end IS NULL OR _end <= '0001-01-01 00:00:00' OR `End` <= _end);
END //

DROP PROCEDURE IF EXISTS P_Select_JobDefinition_Page //
CREATE PROCEDURE P_Select_JobDefinition_Page(IN _id INT, IN _name VARCHAR(100), IN _server VARCHAR(100), IN _status INT,
                                             IN _trigger INT, IN _enabled BIT(1), IN _pagecurrent INT, IN _pagesize INT)
BEGIN
    DECLARE v_size INT DEFAULT GREATEST(IFNULL(_pagesize, 0), 0);
    DECLARE v_skip INT DEFAULT (GREATEST(IFNULL(_pagecurrent, 1), 1) - 1) * v_size;

    SELECT * FROM JobDefinition
     WHERE (IFNULL(_id, 0) = 0 OR id = _id)
       AND (IFNULL(_name, '') = '' OR Name LIKE CONCAT('%', _name, '%'))
       AND (IFNULL(_server, '') = '' OR Server = _server)
       AND (IFNULL(_status, 0) = 0 OR Status = _status)
       AND (IFNULL(_trigger, 0) = 0 OR `Trigger` = _trigger)
       AND (IFNULL(_enabled, 0) = 0 OR Enabled = 1)
     ORDER BY id
     LIMIT v_skip, v_size;

    SELECT COUNT(*) FROM JobDefinition
     WHERE (IFNULL(_id, 0) = 0 OR id = _id)
       AND (IFNULL(_name, '') = '' OR Name LIKE CONCAT('%', _name, '%'))
       AND (IFNULL(_server, '') = '' OR Server = _server)
       AND (IFNULL(_status, 0) = 0 OR Status = _status)
       AND (IFNULL(_trigger, 0) = 0 OR `Trigger` = _trigger)
       AND (IFNULL(_enabled, 0) = 0 OR Enabled = 1);
END //

-- Queues a run of definition _JobID by hand; a non-empty _Server pins it to that server.
-- SELECT 0 when queued, 1 when the definition does not exist.
DROP PROCEDURE IF EXISTS P_Insert_JobLog //
CREATE PROCEDURE P_Insert_JobLog(IN _JobID INT, IN _Server VARCHAR(100))
BEGIN
    DECLARE v_added INT DEFAULT 0;

    INSERT INTO JobLog (JobID, Server, Status, RetryTimes, Param, Created, Modified)
    SELECT id, NULLIF(_Server, ''), 0, RetryTimes, Param, NOW(), NOW() FROM JobDefinition WHERE id = _JobID;
    SET v_added = ROW_COUNT();

    IF v_added = 1 THEN SELECT 0; ELSE SELECT 1; END IF;
END //

-- _id 0 (or NULL) assigns a new id. Created and Modified are set here.
DROP PROCEDURE IF EXISTS P_insert_Jobdefinition //
CREATE PROCEDURE P_insert_Jobdefinition(IN _id INT, IN _Name VARCHAR(100), IN _JobClass VARCHAR(500), IN _Server VARCHAR(100),
                                        IN _Trigger INT, IN _TriggerDetail DATETIME, IN _RunningInService BIT(1),
                                        IN _Status INT, IN _RetryTimes INT, IN _NextRun DATETIME, IN _DelayCheck INT,
                                        IN _Overdue INT, IN _Enabled BIT(1), IN _CreatedBy VARCHAR(100),
                                        IN _ModifiedBy VARCHAR(100), IN _param TEXT)
BEGIN
    INSERT INTO JobDefinition (id, Name, JobClass, Server, `Trigger`, TriggerDetail, RunningInService, Status,
                               RetryTimes, NextRun, DelayCheck, Overdue, Enabled, Created, CreatedBy, Modified,
                               ModifiedBy, Param)
    VALUES (NULLIF(_id, 0), IFNULL(_Name, ''), IFNULL(_JobClass, ''), _Server, IFNULL(_Trigger, 0),
            IF(_TriggerDetail <= '0001-01-01 00:00:00', NULL, _TriggerDetail), IFNULL(_RunningInService, 0),
            IFNULL(_Status, 0), IFNULL(_RetryTimes, 0), IF(_NextRun <= '0001-01-01 00:00:00', NULL, _NextRun),
            IFNULL(_DelayCheck, 0), IFNULL(_Overdue, 0), IFNULL(_Enabled, 0), NOW(), _CreatedBy, NOW(),
            _ModifiedBy, _param);
END //

-- Updates every field the caller sends (not Param, Created, CreatedBy); 0 rows when _id is unknown.
DROP PROCEDURE IF EXISTS P_update_Jobdefinition //
CREATE PROCEDURE P_update_Jobdefinition(IN _id INT, IN _Name VARCHAR(100), IN _JobClass VARCHAR(500), IN _Server VARCHAR(100),
                                        IN _Trigger INT, IN _TriggerDetail DATETIME, IN _RunningInService BIT(1),
                                        IN _Status INT, IN _RetryTimes INT, IN _NextRun DATETIME, IN _DelayCheck INT,
                                        IN _Overdue INT, IN _Enabled BIT(1), IN _ModifiedBy VARCHAR(100))
BEGIN
    UPDATE JobDefinition
       SET Name = IFNULL(_Name, ''), JobClass = IFNULL(_JobClass, ''), Server = _Server,
           `Trigger` = IFNULL(_Trigger, 0),
           TriggerDetail = IF(_TriggerDetail <= '0001-01-01 00:00:00', NULL, _TriggerDetail),
           RunningInService = IFNULL(_RunningInService, 0), Status = IFNULL(_Status, 0),
           RetryTimes = IFNULL(_RetryTimes, 0),
           NextRun = IF(_NextRun <= '0001-01-01 00:00:00', NULL, _NextRun),
           DelayCheck = IFNULL(_DelayCheck, 0), Overdue = IFNULL(_Overdue, 0), Enabled = IFNULL(_Enabled, 0),
           Modified = NOW(), ModifiedBy = _ModifiedBy
     WHERE id = _id;
END //

DROP PROCEDURE IF EXISTS p_select_JobDefinition_ByPrimaryKey //
CREATE PROCEDURE p_select_JobDefinition_ByPrimaryKey(IN _ID INT)
BEGIN
    SELECT * FROM JobDefinition WHERE id = _ID;
END //

DELIMITER ;
