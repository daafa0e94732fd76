-- Tables of the stand-ins for the platform modules that this back end doesn't hold (Forms, Analytics, Apps, Integrations).
-- Not the real modules' schema: only what the stand-ins in stubs/Platform read and write. Run on a tenant database.
CREATE TABLE EllanoForms_DocTypes (
    DocTypeId BIGINT IDENTITY(1,1) PRIMARY KEY,
    DocTypeName NVARCHAR(200) NULL,
    TableName NVARCHAR(200) NULL
);

CREATE TABLE EllanoForms_DocProperties (
    DocPropertyId BIGINT IDENTITY(1,1) PRIMARY KEY,
    DocTypeId BIGINT NOT NULL DEFAULT 0,
    DocPropertyName NVARCHAR(200) NULL
);

CREATE TABLE EllanoForms_Forms (
    FormId BIGINT IDENTITY(1,1) PRIMARY KEY,
    FormName NVARCHAR(200) NULL, FormUniqueId NVARCHAR(200) NULL, TableName NVARCHAR(200) NULL, PrimaryKeyColumn NVARCHAR(200) NULL,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);

CREATE TABLE EllanoAnalytics_Reports (
    ReportId BIGINT IDENTITY(1,1) PRIMARY KEY,
    ReportName NVARCHAR(200) NULL, UniqueId NVARCHAR(200) NULL, ReportQuery NVARCHAR(MAX) NULL, ReportTypeId INT NOT NULL DEFAULT 0,
    DataSourceId BIGINT NOT NULL DEFAULT 0, DataListId BIGINT NOT NULL DEFAULT 0, InstalledAppId BIGINT NOT NULL DEFAULT 0, SortColumns NVARCHAR(MAX) NULL,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);

CREATE TABLE EllanoApps_InstalledApps (
    InstalledAppId BIGINT IDENTITY(1,1) PRIMARY KEY,
    UniqueId NVARCHAR(200) NULL,
    AppName NVARCHAR(200) NULL
);

CREATE TABLE EllanoIntegrations_Sources (
    SourceId BIGINT IDENTITY(1,1) PRIMARY KEY,
    SourceName NVARCHAR(200) NULL
);
