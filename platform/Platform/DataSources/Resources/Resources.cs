/*
 * Fixed UniqueKey constants for the data API and data list resources: apps, app keys,
 * configurations, data lists, forms, reports, role settings and widgets. Each is a static readonly
 * field created once, before its class is first used, so every read of a field returns the same
 * instance. The strings follow one pattern: a shared prefix, then the group name, then the item.
 * That keeps keys in different groups distinct even where field names repeat, as DataApi does in
 * Apps, AppKeys and DataLists. Editing any string yields a different key value.
 */
using Ellano.Platform.Keys;

namespace Ellano.Platform.DataSources.Resources
{
    /// <summary>
    /// Apps.DataApi and AppKeys.DataApi share a field name but hold different strings, so they are
    /// separate keys.
    /// </summary>
    public static class Apps
    {
        public static readonly UniqueKey DataApi = new UniqueKey("ellano_platform_apps_dataapi");
        public static readonly UniqueKey DataLists = new UniqueKey("ellano_platform_apps_datalists");
    }

    public static class AppKeys
    {
        public static readonly UniqueKey DataApi = new UniqueKey("ellano_platform_appkeys_dataapi");
        public static readonly UniqueKey DataLists = new UniqueKey("ellano_platform_appkeys_datalists");
    }

    /// <summary>
    /// Create and update entries exist for both data APIs and data lists. Permissions,
    /// notifications and refresh entries exist only for data APIs.
    /// </summary>
    public static class AppConfigurations
    {
        public static readonly UniqueKey DataApiPermissions = new UniqueKey("ellano_platform_appconfigurations_dataapipermissions");
        public static readonly UniqueKey DataApiNotifications = new UniqueKey("ellano_platform_appconfigurations_dataapinotifications");
        public static readonly UniqueKey CreateDataApi = new UniqueKey("ellano_platform_appconfigurations_createdataapi");
        public static readonly UniqueKey UpdateDataApi = new UniqueKey("ellano_platform_appconfigurations_updatedataapi");
        public static readonly UniqueKey RefreshDataApi = new UniqueKey("ellano_platform_appconfigurations_refreshdataapi");
        public static readonly UniqueKey CreateDataList = new UniqueKey("ellano_platform_appconfigurations_createdatalist");
        public static readonly UniqueKey UpdateDataList = new UniqueKey("ellano_platform_appconfigurations_updatedatalist");
    }

    /// <summary>
    /// Holds keys for five lists: data APIs, their logs, the API queue, log items and data lists
    /// themselves.
    /// </summary>
    public static class DataLists
    {
        public static readonly UniqueKey DataApi = new UniqueKey("ellano_platform_datalists_dataapi");
        public static readonly UniqueKey DataApiLog = new UniqueKey("ellano_platform_datalists_dataapilog");
        public static readonly UniqueKey ApiQueue = new UniqueKey("ellano_platform_datalists_apiqueue");
        public static readonly UniqueKey ApiLogItems = new UniqueKey("ellano_platform_datalists_apilogitems");
        public static readonly UniqueKey DataList = new UniqueKey("ellano_platform_datalists_datalist");
    }

    public static class Forms
    {
        public static readonly UniqueKey CreateDataApi = new UniqueKey("ellano_platform_forms_createdataapi");
        public static readonly UniqueKey CreateDataList = new UniqueKey("ellano_platform_forms_createdatalist");
    }

    /// <summary>
    /// The field names end in Report, but the key strings drop that suffix. DataListReport and
    /// DataListDetails are two separate keys for data lists.
    /// </summary>
    public static class Reports
    {
        public static readonly UniqueKey DataApiReport = new UniqueKey("ellano_platform_reports_dataapi");
        public static readonly UniqueKey DataApiLogReport = new UniqueKey("ellano_platform_reports_dataapilog");
        public static readonly UniqueKey ApiQueueReport = new UniqueKey("ellano_platform_reports_apiqueue");
        public static readonly UniqueKey ApiLogItemsReport = new UniqueKey("ellano_platform_reports_apilogitems");
        public static readonly UniqueKey DataListReport = new UniqueKey("ellano_platform_reports_datalist");
        public static readonly UniqueKey DataListDetails = new UniqueKey("ellano_platform_reports_datalistdetails");
    }

    /// <summary>
    /// Each of data APIs and data lists gets five actions: view, create, update, delete and
    /// administrate.
    /// </summary>
    public static class RoleSettings
    {
        public static readonly UniqueKey ViewDataApi = new UniqueKey("ellano_platform_rolesettings_viewdataapi");
        public static readonly UniqueKey CreateDataApi = new UniqueKey("ellano_platform_rolesettings_createdataapi");
        public static readonly UniqueKey UpdateDataApi = new UniqueKey("ellano_platform_rolesettings_updatedataapi");
        public static readonly UniqueKey DeleteDataApi = new UniqueKey("ellano_platform_rolesettings_deletedataapi");
        public static readonly UniqueKey AdministrateDataApi = new UniqueKey("ellano_platform_rolesettings_administratedataapi");
        public static readonly UniqueKey ViewDataList = new UniqueKey("ellano_platform_rolesettings_viewdatalist");
        public static readonly UniqueKey CreateDataList = new UniqueKey("ellano_platform_rolesettings_createdatalist");
        public static readonly UniqueKey UpdateDataList = new UniqueKey("ellano_platform_rolesettings_updatedatalist");
        public static readonly UniqueKey DeleteDataList = new UniqueKey("ellano_platform_rolesettings_deletedatalist");
        public static readonly UniqueKey AdministrateDataList = new UniqueKey("ellano_platform_rolesettings_administratedatalist");
    }

    public static class Widgets
    {
        public static readonly UniqueKey DataApiDetails = new UniqueKey("ellano_platform_widgets_dataapidetails");
        public static readonly UniqueKey DataListDetails = new UniqueKey("ellano_platform_widgets_datalistdetails");
    }
}
