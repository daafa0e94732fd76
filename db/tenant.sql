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
