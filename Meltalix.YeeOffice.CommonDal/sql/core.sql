USE Meltalix_core;

CREATE TABLE Tenant (
    TenantID BIGINT NOT NULL PRIMARY KEY,
    TenantName VARCHAR(200) NOT NULL
);

CREATE TABLE TenantDB (
    TenantID BIGINT NOT NULL,
    DBName VARCHAR(100) NOT NULL,
    AppKey VARCHAR(100) NOT NULL,
    ReadDBConn VARCHAR(500) NOT NULL,
    WriteDBConn VARCHAR(500) NOT NULL,
    PRIMARY KEY (TenantID, DBName)
);

CREATE TABLE TenantApp (
    TenantID BIGINT NOT NULL,
    AppID BIGINT NOT NULL,
    AppKey VARCHAR(100) NOT NULL,
    AppName VARCHAR(200) NOT NULL,
    PRIMARY KEY (TenantID, AppID)
);

CREATE TABLE TenantAppInstall (
    TenantID BIGINT NOT NULL,
    AppID BIGINT NOT NULL,
    AppKey VARCHAR(100) NOT NULL,
    Installed DATETIME NOT NULL,
    PRIMARY KEY (TenantID, AppID)
);

CREATE TABLE TenantAPIMapping (
    TenantID BIGINT NOT NULL,
    AppKey VARCHAR(100) NOT NULL,
    ApiUrl VARCHAR(500) NOT NULL,
    PRIMARY KEY (TenantID, AppKey)
);

CREATE TABLE TenantDomain (
    TenantID BIGINT NOT NULL,
    Domain VARCHAR(200) NOT NULL,
    PRIMARY KEY (TenantID, Domain)
);

CREATE TABLE TenantSPAdmin (
    TenantID BIGINT NOT NULL PRIMARY KEY,
    AccountID BIGINT NOT NULL,
    LoginName VARCHAR(200) NOT NULL
);

CREATE TABLE UserTracking (
    TrackingID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TenantID BIGINT NOT NULL,
    UserID BIGINT NOT NULL,
    AppKey VARCHAR(100) NOT NULL,
    Token TEXT NULL,
    Exception TEXT NULL,
    Created DATETIME NOT NULL,
    KEY IX_UserTracking_Tenant (TenantID, UserID)
);

INSERT INTO Tenant (TenantID, TenantName) VALUES (1, 'Demo');

INSERT INTO TenantDB (TenantID, DBName, AppKey, ReadDBConn, WriteDBConn) VALUES
    (1, 'MerchantBase', 'MerchantBase',
     'Server=127.0.0.1;Port=3306;Database=Meltalix_merchantbase;Uid=meltalix;Pwd=meltalix;SslMode=None;',
     'Server=127.0.0.1;Port=3306;Database=Meltalix_merchantbase;Uid=meltalix;Pwd=meltalix;SslMode=None;'),
    (1, 'Flowcraft', 'Flowcraft',
     'Server=127.0.0.1;Port=3306;Database=Meltalix_flowcraft;Uid=meltalix;Pwd=meltalix;SslMode=None;',
     'Server=127.0.0.1;Port=3306;Database=Meltalix_flowcraft;Uid=meltalix;Pwd=meltalix;SslMode=None;');

INSERT INTO TenantApp (TenantID, AppID, AppKey, AppName) VALUES (1, 1, 'Flowcraft', 'Flowcraft');

INSERT INTO TenantAppInstall (TenantID, AppID, AppKey, Installed) VALUES (1, 1, 'Flowcraft', '2024-01-01 00:00:00');

INSERT INTO TenantAPIMapping (TenantID, AppKey, ApiUrl) VALUES (1, 'Flowcraft', 'http://127.0.0.1:5000/flowcraft');

INSERT INTO TenantDomain (TenantID, Domain) VALUES (1, 'demo.localhost');

INSERT INTO TenantSPAdmin (TenantID, AccountID, LoginName) VALUES (1, 1, 'admin@demo.localhost');

USE Meltalix_merchantbase;

CREATE TABLE UserInfo (
    TenantID BIGINT NOT NULL,
    AccountID BIGINT NOT NULL,
    LoginName VARCHAR(200) NOT NULL,
    UserName VARCHAR(200) NOT NULL,
    PRIMARY KEY (TenantID, AccountID)
);

INSERT INTO UserInfo (TenantID, AccountID, LoginName, UserName) VALUES (1, 1, 'admin@demo.localhost', 'Admin');
