-- The common database: one row per tenant, naming the tenant's databases.
CREATE TABLE EllanoCommon_Tenants (
    TenantId BIGINT IDENTITY(1,1) PRIMARY KEY,
    AssignedTenantId NVARCHAR(50) NULL,
    TenantName NVARCHAR(200) NULL,
    RDbConStr NVARCHAR(MAX) NULL,
    ADbConStr NVARCHAR(MAX) NULL,
    NsDbConStr NVARCHAR(MAX) NULL,
    AdminAuthToken NVARCHAR(MAX) NULL
);
