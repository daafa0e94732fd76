/*
 * Describes the DataApi builder app to the platform's app framework using only fixed values:
 * names, icons and resource keys, a default widget template, the configuration entries offered for
 * the app, the role settings it declares, and its one details portlet. No state is kept between
 * calls, and each list method builds a new list every time it runs. The methods depend on each
 * other through RoleSettings keys. Every RoleSetting used by GetAppConfigurations and by
 * ViewRoleSetting is one of the five SystemName keys declared in GetAppPermissions. If a key is
 * renamed or dropped there, the other entries point at a role setting the app no longer declares.
 */
using System.Collections.Generic;
using Ellano.Platform.Apps.Enums;
using Ellano.Platform.Apps.Providers;
using Ellano.Platform.Data;
using Ellano.Platform.DataSources.Resources;
using Ellano.Platform.Navigation.Enums;

namespace Ellano.Platform.DataSources.Providers.AppProviders
{
    public class DataApiAppProvider: IAppProvider, IAppConfiguration
    {
        #region IAppProvider Methods

        public string FriendlyName
        {
            get {return "DataApi Builder"; }
        }
        public string GroupName
        {
            get { return "Integrations"; }
        }
        public string AppImage
        {
            get {return "fa fa-at";  }
        }
        public string IconName
        {
            get {return "fa fa-at";  }
        }
        /// <summary>
        /// UniqueId and UniqueKey both return Apps.DataApi, while AppKey returns the separate
        /// AppKeys.DataApi key. If the app's key changes, update both Apps.DataApi properties
        /// together.
        /// </summary>
        public Ellano.Platform.Keys.UniqueKey UniqueId
        {
            get { return Ellano.Platform.DataSources.Resources.Apps.DataApi; }
        }
        public string Description
        {
            get  { return "This app is used to build the dataapi"; }
        }
        public string BackgroudColor
        {
            get {return "orange"; }
        }

        public bool InstallByDefault
        {
            get { return true; }
        }
        public Ellano.Platform.Keys.UniqueKey ParentAppKey
        {
            get { return null; }
        }
        public Ellano.Platform.Keys.UniqueKey ParentReport
        {
            get { return Reports.DataApiReport; }
        }
        /// <summary>
        /// ViewDataApi is declared in GetAppPermissions with four applicable levels (Owner, User,
        /// Administrator, Everyone). Viewing can therefore be granted more widely than the create
        /// or administrate settings, which offer only Owner and View.
        /// </summary>
        public Ellano.Platform.Keys.UniqueKey ViewRoleSetting
        {
            get { return RoleSettings.ViewDataApi;
            }
        }
       

        public Ellano.Platform.Keys.UniqueKey AppKey
        {
            get { return AppKeys.DataApi; }
        }
        
        /// <summary>
        /// Returns null, so no widget key is supplied, and the template text and parameters below
        /// are the only default widget content this provider gives.
        /// </summary>
        public Ellano.Platform.Keys.UniqueKey DefaultWidget
        {
            get { return null; }
        }
        /// <summary>
        /// The markup is fixed except for the {{apiname}} placeholder inside the Column1 div.
        /// DefaultWidgetParameters is paired with this template.
        /// </summary>
        public string DefaultWidgetTemplateText
        {
            get { return "<div class='media align-items-center'><div class='media-body'><div class='text-white text-capitalize display-6 mb-5 font-weight-400' id='Column1'>{{apiname}}</div></div></div>"; }
        }
        public string DefaultWidgetParameters
        {
            get { return "dataapiid:=:recordid"; }
        }
        
        public Ellano.Platform.Keys.UniqueKey UniqueKey
        {
            get
            {
                return Ellano.Platform.DataSources.Resources.Apps.DataApi;
            }
        }
        #endregion

        #region IAppConfiguration Methods

        /// <summary>
        /// Builds five entries in display order. The cfg1 variable is reused, but each entry is a
        /// new object added before cfg1 is reassigned, so the list holds five separate instances.
        /// Only the create and update entries open a form and set Ungrouped to true. Permissions,
        /// Notifications and Refresh Apis use a JavaScript or permissions URL type instead.
        /// </summary>
        public List<AppConfiguration> GetAppConfigurations()
        {
            List<AppConfiguration> appconfigs = new List<AppConfiguration>();
            AppConfiguration cfg1;
            // The Permissions entry is gated by AdministrateDataApi and uses the EllanoPermissions
            // URL type, together with a JsFunction expression that creates the permission
            // component.
            cfg1 = new AppConfiguration
            {
                SettingName = "Permissions",
                RoleSetting = RoleSettings.AdministrateDataApi,
                SettingUrl = "",
                Permission = PermissionLevel.View,
                UniqueKey = AppConfigurations.DataApiPermissions,
                SettingUrlType = SettingUrlType.EllanoPermissions,
                AppConfigType = AppConfigType.Report,
                JsFunction = "Ellano.Platform.Permissions.Components.Permission.Instance()",
                Ungrouped = false
            };

            appconfigs.Add(cfg1);

            // Unlike the Permissions entry, this one does not set Ungrouped, so it keeps whatever
            // default AppConfiguration gives that property. It shares the AdministrateDataApi role
            // setting with Permissions.
            cfg1 = new AppConfiguration
            {
                SettingName = "Notifications",
                RoleSetting = RoleSettings.AdministrateDataApi,
                SettingUrl = "",
                Permission = PermissionLevel.View,
                UniqueKey = AppConfigurations.DataApiNotifications,
                SettingUrlType = SettingUrlType.JSFunction,
                JsFunction = "",
                AppConfigType = AppConfigType.Report
            };

            appconfigs.Add(cfg1);

            // The create entry is marked IsDefault, is typed as Report, and opens
            // Forms.CreateDataApi through the Form URL type. It is gated by CreateDataApi rather
            // than the administrate setting.
            cfg1 = new AppConfiguration
            {
                SettingName = "CreateDataApi",
                RoleSetting = RoleSettings.CreateDataApi,
                SettingUrl = "",
                Permission = PermissionLevel.View,
                UniqueKey = AppConfigurations.CreateDataApi,
                IsDefault = true,
                AppConfigType = AppConfigType.Report,
                Icon = "fa fa-plus",
                FormUniqueKey = Ellano.Platform.DataSources.Resources.Forms.CreateDataApi,
                SettingUrlType = SettingUrlType.Form,
                Ungrouped = true
            };

            appconfigs.Add(cfg1);

            // The update entry differs from create only in its role setting, its pencil icon and
            // AppConfigType.RecordOptions. It opens the same Forms.CreateDataApi form key.
            cfg1 = new AppConfiguration
            {
                SettingName = "UpdateDataApi",
                RoleSetting = RoleSettings.UpdateDataApi,
                SettingUrl = "",
                Permission = PermissionLevel.View,
                UniqueKey = AppConfigurations.UpdateDataApi,
                IsDefault = true,
                AppConfigType = AppConfigType.RecordOptions,
                Icon = "fa fa-pencil",
                FormUniqueKey = Ellano.Platform.DataSources.Resources.Forms.CreateDataApi,
                SettingUrlType = SettingUrlType.Form,
                Ungrouped = true
            };

            appconfigs.Add(cfg1);

            // Refresh Apis sets both a script path in SettingUrl and a JsFunction expression that
            // calls init on the RefreshDataApis component. It reuses the CreateDataApi role
            // setting, so any role allowed to create can also refresh.
            cfg1 = new AppConfiguration
            {
                SettingName = "Refresh Apis",
                RoleSetting = RoleSettings.CreateDataApi,
                SettingUrl = "platform/dataapis/components/refreshdataapis.js",
                Permission = PermissionLevel.View,
                UniqueKey = AppConfigurations.RefreshDataApi,
                IsDefault = true,
                AppConfigType = AppConfigType.Report,
                SettingUrlType = SettingUrlType.JSFunction,
                JsFunction = "Ellano.Platform.DataApis.Components.RefreshDataApis.Instance().init();",
                Ungrouped = false
            };

            appconfigs.Add(cfg1);


            return appconfigs;
        }
        #endregion

        #region Permission Methods

        /// <summary>
        /// Declares the five role settings this app uses, one for each SettingType: Create, View,
        /// Update, Delete and AccessAdministration. ApplicableValues lists the permission levels
        /// each setting can be granted at. Create and Administrate offer Owner and View. View,
        /// Update and Delete offer Owner, User, Administrator and Everyone.
        /// </summary>
        public List<AppPermission> GetAppPermissions()
        {
            var appPerms = new List<AppPermission>();

            var ap = new AppPermission
            {
                Description = "Create New DataApi",
                SettingName = "Create DataApi",
                SystemName = RoleSettings.CreateDataApi,
                ApplicableValues = new List<PermissionLevel> { PermissionLevel.Owner, PermissionLevel.View },
                SettingType = SettingType.Create
            };
            appPerms.Add(ap);

            ap = new AppPermission
            {
                Description = "View DataApi Information",
                SettingName = "View DataApi",
                SystemName = RoleSettings.ViewDataApi,
                ApplicableValues = new List<PermissionLevel> { PermissionLevel.Owner, PermissionLevel.User, PermissionLevel.Administrator, PermissionLevel.Everyone },
                SettingType = SettingType.View
            };
            appPerms.Add(ap);

            ap = new AppPermission
            {
                Description = "Update Existing DataApi",
                SettingName = "Update DataApi",
                SystemName = RoleSettings.UpdateDataApi,
                ApplicableValues = new List<PermissionLevel> { PermissionLevel.Owner, PermissionLevel.User, PermissionLevel.Administrator, PermissionLevel.Everyone },
                SettingType = SettingType.Update
            };
            appPerms.Add(ap);

            ap = new AppPermission
            {
                Description = "Delete existing DataApi",
                SettingName = "Delete DataApi",
                SystemName = RoleSettings.DeleteDataApi,
                ApplicableValues = new List<PermissionLevel> { PermissionLevel.Owner, PermissionLevel.User, PermissionLevel.Administrator, PermissionLevel.Everyone },
                SettingType = SettingType.Delete
            };
            appPerms.Add(ap);
            ap = new AppPermission
            {
                Description = "Administrate DataApi",
                SettingName = "Administrate DataApi",
                SystemName = RoleSettings.AdministrateDataApi,
                ApplicableValues = new List<PermissionLevel> { PermissionLevel.Owner, PermissionLevel.View },
                SettingType = SettingType.AccessAdministration
            };
            appPerms.Add(ap);
            return appPerms;
        }

        /// <summary>
        /// Returns null rather than an empty list.
        /// </summary>
        public List<string> GetDependencies()
        {
            return null;
        }

        #endregion

        #region IAppProvider Methods

        /// <summary>
        /// GetLinkedApps and GetSearchResults both return null. GetSearchResults ignores its
        /// request argument.
        /// </summary>
        public List<LinkedApp> GetLinkedApps()
        {
            return null;
        }

        public List<string> GetSearchResults(SelectRequest request)
        {
            return null;
        }
        public ActionResponse SeedData(ActionRequest request, long InstalledAppId)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Returns a one-item list holding Widgets.DataApiDetails, placed in the portlet named
        /// Details with both PortletIndex and WidgetIndex set to 1.
        /// </summary>
        public List<PortletWidget> GetPortletWidgets()
        {
            var widgets = new List<PortletWidget>();

            var wd = new PortletWidget
            {
                PortletName = "Details",
                PortletIndex = 1,
                WidgetIndex = 1,
                WidgetUniqueId = Widgets.DataApiDetails
            };
            widgets.Add(wd);
            return widgets;
        }

        #endregion
    }
}
