// Stand-in for the platform's Apps module (installed apps, the app plug-in contract), which this back end doesn't hold:
// not the real module. Installed apps are rows of EllanoApps_InstalledApps (stubs/Platform/platform.sql).
using System.Collections.Generic;
using Ellano.Data.Expressions;
using Ellano.Data.Sql;
using Ellano.Platform.Apps.Enums;
using Ellano.Platform.Apps.Infos;
using Ellano.Platform.Data;
using Ellano.Platform.Keys;
using Ellano.Platform.Managers;
using Ellano.Platform.Navigation.Enums;

namespace Ellano.Platform.Apps.Enums
{
    public enum PermissionLevel { Owner, View, User, Administrator, Everyone }

    public enum SettingType { Create, View, Update, Delete, AccessAdministration }

    public enum AppConfigType { Report, RecordOptions }
}

namespace Ellano.Platform.Apps.Providers
{
    public interface IAppProvider
    {
        string FriendlyName { get; }
        UniqueKey UniqueId { get; }
        List<AppPermission> GetAppPermissions();
        List<PortletWidget> GetPortletWidgets();
    }

    public interface IAppConfiguration
    {
        List<AppConfiguration> GetAppConfigurations();
    }

    public abstract class BaseAppProvider
    {
    }

    public class AppConfiguration
    {
        public string SettingName { get; set; }
        public UniqueKey RoleSetting { get; set; }
        public string SettingUrl { get; set; }
        public PermissionLevel Permission { get; set; }
        public UniqueKey UniqueKey { get; set; }
        public SettingUrlType SettingUrlType { get; set; }
        public AppConfigType AppConfigType { get; set; }
        public string JsFunction { get; set; }
        public bool Ungrouped { get; set; }
        public bool IsDefault { get; set; }
        public string Icon { get; set; }
        public UniqueKey FormUniqueKey { get; set; }
    }

    public class AppPermission
    {
        public string Description { get; set; }
        public string SettingName { get; set; }
        public UniqueKey SystemName { get; set; }
        public List<PermissionLevel> ApplicableValues { get; set; }
        public SettingType SettingType { get; set; }
    }

    public class LinkedApp
    {
        public UniqueKey AppKey { get; set; }
    }

    public class PortletWidget
    {
        public string PortletName { get; set; }
        public int PortletIndex { get; set; }
        public int WidgetIndex { get; set; }
        public UniqueKey WidgetUniqueId { get; set; }
    }
}

namespace Ellano.Platform.Apps.Infos
{
    public class InstalledApp : IInfo
    {
        public enum Property { InstalledAppId, UniqueId }

        public long InstalledAppId { get; set; }
        public string UniqueId { get; set; }
        public string AppName { get; set; }

        public Select GetQuery()
        {
            return new Select("EllanoApps_InstalledApps").Columns("InstalledAppId", "UniqueId", "AppName");
        }
    }
}

namespace Ellano.Platform.Apps.Managers
{
    public interface IAppManager
    {
        SelectResponse<InstalledApp> GetInstalledApp(SelectRequest request, long installedAppId);
        SelectResponse<InstalledApp> GetInstalledApp(SelectRequest request, string uniqueId);
    }

    class AppManager : BaseManager, IAppManager
    {
        public SelectResponse<InstalledApp> GetInstalledApp(SelectRequest request, long installedAppId)
        {
            request.Filter(Exp.Eq(InstalledApp.Property.InstalledAppId.ToString(), installedAppId));
            return GetSingle<InstalledApp>(request);
        }

        public SelectResponse<InstalledApp> GetInstalledApp(SelectRequest request, string uniqueId)
        {
            request.Filter(Exp.Eq(InstalledApp.Property.UniqueId.ToString(), uniqueId));
            return GetSingle<InstalledApp>(request);
        }
    }
}
