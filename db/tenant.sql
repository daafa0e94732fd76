-- A tenant's database. Every table carries the audit columns of BaseEntity.

-- Themes
CREATE TABLE EllanoThemes_Layouts (
    LayoutId BIGINT IDENTITY(1,1) PRIMARY KEY,
    LayoutName NVARCHAR(200) NULL,
    Thumbnail NVARCHAR(500) NULL,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);

CREATE TABLE EllanoThemes_DetailsViews (
    DetailsViewId BIGINT IDENTITY(1,1) PRIMARY KEY,
    DetailsViewName NVARCHAR(200) NULL,
    Thumbnail NVARCHAR(500) NULL,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);

CREATE TABLE EllanoThemes_Themes (
    ThemeId BIGINT IDENTITY(1,1) PRIMARY KEY,
    LayoutId BIGINT NOT NULL DEFAULT 0,
    DetailsViewId BIGINT NOT NULL DEFAULT 0,
    DisplayModeId BIGINT NOT NULL DEFAULT 0,
    Thumbnail NVARCHAR(500) NULL,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);

CREATE TABLE EllanoThemes_Displaymodes (
    DisplayModeId BIGINT IDENTITY(1,1) PRIMARY KEY,
    DisplayModeName NVARCHAR(200) NULL,
    PrimaryColor NVARCHAR(50) NULL,
    TransparentPrimaryColor NVARCHAR(50) NULL,
    SecondaryColor NVARCHAR(50) NULL,
    HighlightColor NVARCHAR(50) NULL,
    PrimaryTextColor NVARCHAR(50) NULL,
    SecondaryTextColor NVARCHAR(50) NULL,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);

CREATE TABLE EllanoThemes_BackgroundImages (
    BackgroundImageId BIGINT IDENTITY(1,1) PRIMARY KEY,
    Thumbnail NVARCHAR(500) NULL,
    IsDefault BIT NOT NULL DEFAULT 0,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);

-- DataSources: data APIs, method providers, logs and the API queue
CREATE TABLE EllanoDataSources_MethodProviders (
    MethodProviderId BIGINT IDENTITY(1,1) PRIMARY KEY,
    UniqueId NVARCHAR(500) NULL,
    MethodName NVARCHAR(500) NULL,
    ParamTypes NVARCHAR(MAX) NULL,
    RequestTypeId INT NOT NULL DEFAULT 0,
    SystemName NVARCHAR(500) NULL,
    RequestJson NVARCHAR(MAX) NULL,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);
CREATE TABLE EllanoDataSources_DataApis (
    DataApiId BIGINT IDENTITY(1,1) PRIMARY KEY,
    UniqueId NVARCHAR(500) NULL,
    ApiName NVARCHAR(500) NULL,
    PackageName NVARCHAR(500) NULL,
    AppName NVARCHAR(500) NULL,
    ModuleName NVARCHAR(500) NULL,
    MethodName NVARCHAR(500) NULL,
    ExecutionTypeId INT NOT NULL DEFAULT 0,
    MethodProviderId BIGINT NOT NULL DEFAULT 0,
    Description NVARCHAR(MAX) NULL,
    RequestTypeId INT NOT NULL DEFAULT 0,
    FromUrl NVARCHAR(500) NULL,
    InstalledAppId BIGINT NOT NULL DEFAULT 0,
    ParamName1 NVARCHAR(500) NULL,
    ParamName2 NVARCHAR(500) NULL,
    ParamName3 NVARCHAR(500) NULL,
    ParamName4 NVARCHAR(500) NULL,
    ParamName5 NVARCHAR(500) NULL,
    ParamName6 NVARCHAR(500) NULL,
    ParamName7 NVARCHAR(500) NULL,
    ParamName8 NVARCHAR(500) NULL,
    MappingJson NVARCHAR(MAX) NULL,
    IdValue NVARCHAR(500) NULL,
    StaticFilter NVARCHAR(MAX) NULL,
    IsDefault BIT NOT NULL DEFAULT 0,
    HasIdValue BIT NOT NULL DEFAULT 0,
    ApiTypeId INT NOT NULL DEFAULT 0,
    EnableLog BIT NOT NULL DEFAULT 0,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);
CREATE TABLE EllanoDataSources_DataApiLog (
    DataApiLogId NVARCHAR(50) NOT NULL PRIMARY KEY,
    DataApiId BIGINT NOT NULL DEFAULT 0,
    ApiName NVARCHAR(500) NULL,
    RequestUrl NVARCHAR(MAX) NULL,
    RequestObject NVARCHAR(MAX) NULL,
    StatusCode INT NOT NULL DEFAULT 0,
    TenantName NVARCHAR(500) NULL,
    PortalId BIGINT NOT NULL DEFAULT 0,
    ResponseObject NVARCHAR(MAX) NULL,
    ExceptionMessage NVARCHAR(MAX) NULL,
    StackTrace NVARCHAR(MAX) NULL,
    InnerException NVARCHAR(MAX) NULL,
    ErrorCode NVARCHAR(500) NULL,
    [Identity] NVARCHAR(MAX) NULL,
    ApiTypeId INT NOT NULL DEFAULT 0,
    RequestTypeId INT NOT NULL DEFAULT 0,
    Parameters NVARCHAR(MAX) NULL,
    IdValue NVARCHAR(500) NULL,
    RefGuid NVARCHAR(500) NULL,
    RefId BIGINT NOT NULL DEFAULT 0,
    ApiType NVARCHAR(500) NULL,
    RequestType NVARCHAR(500) NULL,
    Status NVARCHAR(500) NULL,
    ErrorCount INT NOT NULL DEFAULT 0,
    SuccessCount INT NOT NULL DEFAULT 0,
    TotalCount INT NOT NULL DEFAULT 0,
    PkId BIGINT NOT NULL DEFAULT 0,
    RemotePkId NVARCHAR(500) NULL,
    UniqueId BIGINT NOT NULL DEFAULT 0,
    RefColumnName1 NVARCHAR(500) NULL,
    RefColumnName2 NVARCHAR(500) NULL,
    RefColumnName3 NVARCHAR(500) NULL,
    RefColumnName4 NVARCHAR(500) NULL,
    RefColumnValue1 NVARCHAR(500) NULL,
    RefColumnValue2 NVARCHAR(500) NULL,
    RefColumnValue3 NVARCHAR(500) NULL,
    RefColumnValue4 NVARCHAR(500) NULL,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);
CREATE TABLE EllanoDataSources_ApiLogItems (
    ApiLogItemId NVARCHAR(50) NOT NULL PRIMARY KEY,
    DataApiLogId NVARCHAR(50) NULL,
    DataApiId BIGINT NOT NULL DEFAULT 0,
    ApiName NVARCHAR(500) NULL,
    RequestUrl NVARCHAR(MAX) NULL,
    RequestObject NVARCHAR(MAX) NULL,
    StatusCode INT NOT NULL DEFAULT 0,
    TenantName NVARCHAR(500) NULL,
    PortalId BIGINT NOT NULL DEFAULT 0,
    ResponseObject NVARCHAR(MAX) NULL,
    ExceptionMessage NVARCHAR(MAX) NULL,
    StackTrace NVARCHAR(MAX) NULL,
    InnerException NVARCHAR(MAX) NULL,
    ErrorCode NVARCHAR(500) NULL,
    [Identity] NVARCHAR(MAX) NULL,
    ApiTypeId INT NOT NULL DEFAULT 0,
    RequestTypeId INT NOT NULL DEFAULT 0,
    RefGuid NVARCHAR(500) NULL,
    RefId BIGINT NOT NULL DEFAULT 0,
    ApiType NVARCHAR(500) NULL,
    RequestType NVARCHAR(500) NULL,
    Status NVARCHAR(500) NULL,
    PkId BIGINT NOT NULL DEFAULT 0,
    RemotePkId NVARCHAR(500) NULL,
    UniqueId BIGINT NOT NULL DEFAULT 0,
    DataApiLogUniqueId BIGINT NOT NULL DEFAULT 0,
    RefColumnName1 NVARCHAR(500) NULL,
    RefColumnName2 NVARCHAR(500) NULL,
    RefColumnName3 NVARCHAR(500) NULL,
    RefColumnName4 NVARCHAR(500) NULL,
    RefColumnValue1 NVARCHAR(500) NULL,
    RefColumnValue2 NVARCHAR(500) NULL,
    RefColumnValue3 NVARCHAR(500) NULL,
    RefColumnValue4 NVARCHAR(500) NULL,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);
CREATE TABLE EllanoIntegrations_ApiQueueItems (
    ApiQueueId NVARCHAR(50) NOT NULL PRIMARY KEY,
    RequestObject NVARCHAR(MAX) NULL,
    Headers NVARCHAR(MAX) NULL,
    TenantName NVARCHAR(500) NULL,
    PortalId BIGINT NOT NULL DEFAULT 0,
    [Identity] NVARCHAR(MAX) NULL,
    ApiStatusId INT NOT NULL DEFAULT 0,
    ApiStatus NVARCHAR(500) NULL,
    ResponseStatus NVARCHAR(MAX) NULL,
    RequestUrl NVARCHAR(MAX) NULL,
    MethodName NVARCHAR(500) NULL,
    RemotePkId NVARCHAR(500) NULL,
    RefId BIGINT NOT NULL DEFAULT 0,
    RefColumnName1 NVARCHAR(500) NULL,
    RefColumnName2 NVARCHAR(500) NULL,
    RefColumnName3 NVARCHAR(500) NULL,
    RefColumnName4 NVARCHAR(500) NULL,
    RefColumnValue1 NVARCHAR(500) NULL,
    RefColumnValue2 NVARCHAR(500) NULL,
    RefColumnValue3 NVARCHAR(500) NULL,
    RefColumnValue4 NVARCHAR(500) NULL,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);

-- DataSources: data lists, data sources and their providers
CREATE TABLE EllanoDataSources_DataLists (
    DataListId BIGINT IDENTITY(1,1) PRIMARY KEY,
    DataListName NVARCHAR(500) NULL,
    DataListTypeId INT NOT NULL DEFAULT 0,
    UniqueId NVARCHAR(500) NULL,
    DataSourceId BIGINT NOT NULL DEFAULT 0,
    QueryString NVARCHAR(MAX) NULL,
    QueryTypeId INT NOT NULL DEFAULT 0,
    SearchColumns NVARCHAR(500) NULL,
    ContactColumns NVARCHAR(500) NULL,
    Parameters NVARCHAR(MAX) NULL,
    StartingDate DATETIME NULL,
    TenureType NVARCHAR(500) NULL,
    TenureTypeId BIGINT NOT NULL DEFAULT 0,
    TenureValue BIGINT NOT NULL DEFAULT 0,
    NextRunDate DATETIME NULL,
    StoredProcedureName NVARCHAR(500) NULL,
    FlatTableName NVARCHAR(500) NULL,
    IsFlatTable BIT NOT NULL DEFAULT 0,
    Scheduler BIT NOT NULL DEFAULT 0,
    OnEvent BIT NOT NULL DEFAULT 0,
    SortBy NVARCHAR(500) NULL,
    IsStoredProcedure BIT NOT NULL DEFAULT 0,
    ProviderClass NVARCHAR(500) NULL,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);
CREATE TABLE EllanoDataSources_DataListColumns (
    DataListColumnId BIGINT IDENTITY(1,1) PRIMARY KEY,
    DataListId BIGINT NOT NULL DEFAULT 0,
    DocPropertyId BIGINT NOT NULL DEFAULT 0,
    DocTypeId BIGINT NOT NULL DEFAULT 0,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);
CREATE TABLE EllanoDataSources_DataListTables (
    DataListTableId BIGINT IDENTITY(1,1) PRIMARY KEY,
    DataListId BIGINT NOT NULL DEFAULT 0,
    DocTypeId BIGINT NOT NULL DEFAULT 0,
    AliasName NVARCHAR(500) NULL,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);
CREATE TABLE EllanoDataSources_DataListJoins (
    DataListJoinId BIGINT IDENTITY(1,1) PRIMARY KEY,
    DataListId BIGINT NOT NULL DEFAULT 0,
    LeftDocPropertyId BIGINT NOT NULL DEFAULT 0,
    RightDocPropertyId BIGINT NOT NULL DEFAULT 0,
    LeftDocTableAliasName NVARCHAR(500) NULL,
    RightDocTableAliasName NVARCHAR(500) NULL,
    JoinTypeId BIGINT NOT NULL DEFAULT 0,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);
CREATE TABLE EllanoDataSources_DataListConditionGroups (
    DataListConditionGroupId BIGINT IDENTITY(1,1) PRIMARY KEY,
    GroupId BIGINT NOT NULL DEFAULT 0,
    LogicalOperatorType INT NOT NULL DEFAULT 0,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);
CREATE TABLE EllanoDataSources_DataListConditions (
    DataListConditionId BIGINT IDENTITY(1,1) PRIMARY KEY,
    DataListId BIGINT NOT NULL DEFAULT 0,
    DocPropertyId BIGINT NOT NULL DEFAULT 0,
    ConditionType INT NOT NULL DEFAULT 0,
    ConditionValue NVARCHAR(500) NULL,
    DataListConditionGroupId BIGINT NOT NULL DEFAULT 0,
    RelationalOperatorType INT NOT NULL DEFAULT 0,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);
CREATE TABLE EllanoDataSources_DataListMapper (
    DataListMappingId BIGINT IDENTITY(1,1) PRIMARY KEY,
    DataListId BIGINT NOT NULL DEFAULT 0,
    ChildDataListId BIGINT NOT NULL DEFAULT 0,
    DataListColumnName NVARCHAR(500) NULL,
    ChildDataListColumnName NVARCHAR(500) NULL,
    JoinType NVARCHAR(500) NULL,
    ChildDataListTextColumnName NVARCHAR(500) NULL,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);
CREATE TABLE EllanoDataSources_DataSources (
    DataSourceId BIGINT IDENTITY(1,1) PRIMARY KEY,
    DataSourceName NVARCHAR(500) NULL,
    UniqueId NVARCHAR(500) NULL,
    DataSourceProviderId BIGINT NOT NULL DEFAULT 0,
    ProviderClass NVARCHAR(500) NULL,
    UserId NVARCHAR(500) NULL,
    Password NVARCHAR(500) NULL,
    UserDeviceId NVARCHAR(500) NULL,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);
CREATE TABLE EllanoDataSources_DataSourceProviders (
    DataSourceProviderId BIGINT IDENTITY(1,1) PRIMARY KEY,
    DataSourceProviderName NVARCHAR(500) NULL,
    UniqueId NVARCHAR(500) NULL,
    PluginSourceProviderId BIGINT NOT NULL DEFAULT 0,
    ProviderType NVARCHAR(500) NULL,
    ProviderClass NVARCHAR(500) NULL,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);
CREATE TABLE ellanodatasources_settings (
    SettingId BIGINT IDENTITY(1,1) PRIMARY KEY,
    SettingName NVARCHAR(500) NULL,
    SettingValue BIGINT NOT NULL DEFAULT 0,
    DataSourceProviderId BIGINT NOT NULL DEFAULT 0,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);
CREATE TABLE EllanoNavigation_SourceSettingOptions (
    SourceSettingOptionId BIGINT IDENTITY(1,1) PRIMARY KEY,
    SettingName NVARCHAR(500) NULL,
    Value NVARCHAR(500) NULL,
    UniqueId NVARCHAR(500) NULL,
    DataSourceProviderId BIGINT NOT NULL DEFAULT 0,
    ServiceProviderId NVARCHAR(500) NULL,
    tenantid BIGINT NOT NULL DEFAULT 0, createdby BIGINT NOT NULL DEFAULT 0, createddate DATETIME NULL,
    lastupdatedby BIGINT NOT NULL DEFAULT 0, lastupdateddate DATETIME NULL, statusid INT NOT NULL DEFAULT 0, versionguid NVARCHAR(50) NULL
);

-- A data list's flat table: the list's query materialised as a table of its own.
GO
CREATE PROCEDURE sp_Create_Refresh_FlatTable @p_TableName NVARCHAR(200), @p_QueryString NVARCHAR(MAX)
AS
BEGIN
    DECLARE @sql NVARCHAR(MAX);
    SET @sql = N'DROP TABLE IF EXISTS ' + QUOTENAME(@p_TableName) + N'; SELECT * INTO ' + QUOTENAME(@p_TableName) + N' FROM (' + @p_QueryString + N') q;';
    EXEC sp_executesql @sql;
END
GO
