/*
 * Describes the DataList builder app to the platform with fixed values: metadata and keys, a
 * default widget template, two form-based configuration entries, five declared role settings and
 * one details portlet. It also derives from BaseAppProvider, groups itself under Customization,
 * and offers only create and edit entries, where the DataApi provider offers five. Each Get method
 * builds a new list per call. Every RoleSetting used by the configuration entries and by
 * ViewRoleSetting is one of the SystemName keys declared in GetAppPermissions, so changes to those
 * keys must be made in both places.
 */
using System.Collections.Generic;
using Ellano.Platform.Apps.Enums;
using Ellano.Platform.Apps.Providers;
using Ellano.Platform.Data;
using Ellano.Platform.DataSources.Resources;
using Ellano.Platform.Navigation.Enums;

namespace Ellano.Platform.DataSources.Providers.AppProviders
{
    public class DataListAppProvider: BaseAppProvider, IAppProvider, IAppConfiguration
    {
        #region IAppProvider Methods

        public string FriendlyName
        {
            get {return "DataList Builder"; }
        }

        public string GroupName
        {
            get { return "Customization"; }
        }
        public string AppImage
        {
            get {return "fa fa-database";  }
        }
        public string IconName
        {
            get {return "fa fa-database";  }
        }

        /// <summary>
        /// UniqueId and UniqueKey both return Apps.DataLists, while AppKey returns
        /// AppKeys.DataLists. If the app's key changes, update both Apps.DataLists properties
        /// together.
        /// </summary>
        public Ellano.Platform.Keys.UniqueKey UniqueId
        {
            get { return Ellano.Platform.DataSources.Resources.Apps.DataLists; }
        }
       

        public string Description
        {
            get  { return "This app is used to build the datalists"; }
        }
        public string BackgroudColor
        {
            get {return "";}
        }
        public bool InstallByDefault
        {
            get { return true; }
        }
       
        public Ellano.Platform.Keys.UniqueKey ParentReport
        {
            get { return Reports.DataListReport; }
        }
        /// <summary>
        /// ViewDataList is declared in GetAppPermissions with Owner, User, Administrator and
        /// Everyone as applicable levels.
        /// </summary>
        public Ellano.Platform.Keys.UniqueKey ViewRoleSetting
        {
            get { return RoleSettings.ViewDataList;
            }
        }

        public Ellano.Platform.Keys.UniqueKey AppKey
        {
            get { return AppKeys.DataLists; }
        }

       
        public Ellano.Platform.Keys.UniqueKey DefaultWidget
        {
            get { return null; }
        }
        /// <summary>
        /// The markup is fixed except for the {{datalistname}} placeholder in the Column1 div.
        /// DefaultWidgetParameters below is paired with it, because DefaultWidget returns null.
        /// </summary>
        public string DefaultWidgetTemplateText
        {
            get { return "<div class='media align-items-center'><div class='media-body'><div class='text-white text-capitalize display-6 mb-5 font-weight-400' id='Column1'>{{datalistname}}</div></div></div>"; }
        }
        public string DefaultWidgetParameters
        {
            get { return "datalistid:=:recordid";}
        }

       public Ellano.Platform.Keys.UniqueKey UniqueKey
        {
            get
            {
                return Ellano.Platform.DataSources.Resources.Apps.DataLists;
            }
        }

        public  Ellano.Platform.Keys.UniqueKey ParentAppKey
        {
            get
            {
                return null;
            }
        }

        #endregion

        #region IAppConfiguration Methods

        /// <summary>
        /// Returns two entries. Both are IsDefault, both are Ungrouped, and both open
        /// Forms.CreateDataList through the Form URL type. Create is a Report entry gated by
        /// CreateDataList, and edit is a RecordOptions entry gated by UpdateDataList.
        /// </summary>
        public List<AppConfiguration> GetAppConfigurations()
        {
            List<AppConfiguration> appconfigs = new List<AppConfiguration>();
            AppConfiguration cfg1;

            cfg1 = new AppConfiguration
            {
                SettingName = "Create DataList",
                RoleSetting = RoleSettings.CreateDataList,
                SettingUrl = "",
                Permission = PermissionLevel.View,
                UniqueKey = AppConfigurations.CreateDataList,
                IsDefault = true,
                AppConfigType = AppConfigType.Report,
                Icon = "fa fa-plus",
                FormUniqueKey = Ellano.Platform.DataSources.Resources.Forms.CreateDataList,
                SettingUrlType = SettingUrlType.Form,
                Ungrouped = true
            };

            appconfigs.Add(cfg1);

            // The edit entry reuses the create form key. Its role setting, pencil icon and
            // RecordOptions type are what set it apart from the create entry.
            cfg1 = new AppConfiguration
            {
                SettingName = "Edit DataList",
                RoleSetting = RoleSettings.UpdateDataList,
                SettingUrl = "",
                Permission = PermissionLevel.View,
                UniqueKey = AppConfigurations.UpdateDataList,
                IsDefault = true,
                AppConfigType = AppConfigType.RecordOptions,
                Icon = "fa fa-pencil",
                FormUniqueKey = Ellano.Platform.DataSources.Resources.Forms.CreateDataList,
                SettingUrlType = SettingUrlType.Form,
                Ungrouped = true
            };
            appconfigs.Add(cfg1);

            return appconfigs;
        }
        #endregion

        #region Permission Methods

        /// <summary>
        /// Declares one role setting for each SettingType. Create and Administrate can be granted
        /// only at Owner and View. View, Update and Delete can be granted at Owner, User,
        /// Administrator and Everyone. The Administrate setting is declared here even though
        /// neither configuration entry uses it.
        /// </summary>
        public List<AppPermission> GetAppPermissions()
        {
            var appPerms = new List<AppPermission>();

            var ap = new AppPermission
            {
                Description = "Create New DataList",
                SettingName = "Create DataList",
                SystemName = RoleSettings.CreateDataList,
                ApplicableValues = new List<PermissionLevel> {PermissionLevel.Owner, PermissionLevel.View},
                SettingType = SettingType.Create
            };
            appPerms.Add(ap);

            ap = new AppPermission
            {
                Description = "View DataList Information",
                SettingName = "View DataList",
                SystemName = RoleSettings.ViewDataList,
                ApplicableValues = new List<PermissionLevel> { PermissionLevel.Owner, PermissionLevel.User, PermissionLevel.Administrator, PermissionLevel.Everyone },
                SettingType = SettingType.View
            };
            appPerms.Add(ap);

            ap = new AppPermission
            {
                Description = "Update Existing DataList",
                SettingName = "Update DataList",
                SystemName = RoleSettings.UpdateDataList,
                ApplicableValues = new List<PermissionLevel> { PermissionLevel.Owner, PermissionLevel.User, PermissionLevel.Administrator, PermissionLevel.Everyone },
                SettingType = SettingType.Update
            };
            appPerms.Add(ap);

            ap = new AppPermission
            {
                Description = "Delete existing DataList",
                SettingName = "Delete DataList",
                SystemName = RoleSettings.DeleteDataList,
                ApplicableValues = new List<PermissionLevel> { PermissionLevel.Owner, PermissionLevel.User, PermissionLevel.Administrator, PermissionLevel.Everyone },
                SettingType = SettingType.Delete
            };
            appPerms.Add(ap);
            ap = new AppPermission
            {
                Description = "Administrate DataLists",
                SettingName = "Administrate DataList",
                SystemName = RoleSettings.AdministrateDataList,
                ApplicableValues = new List<PermissionLevel> { PermissionLevel.Owner, PermissionLevel.View },
                SettingType = SettingType.AccessAdministration
            };
            appPerms.Add(ap);
            return appPerms;
        }

        /// <summary>
        /// Returns null rather than an empty list when there are no dependencies.
        /// </summary>
        public List<string> GetDependencies()
        {
            return null;
        }

        #endregion

        #region IAppProvider Methods

        /// <summary>
        /// GetLinkedApps and GetSearchResults both return null. The search request argument is not
        /// read.
        /// </summary>
        public List<LinkedApp> GetLinkedApps()
        {
            return null;
        }

        public List<string> GetSearchResults(SelectRequest request)
        {
            return null;
        }
        /// <summary>
        /// Returns one widget, Widgets.DataListDetails, in the portlet named Details at portlet
        /// index 1 and widget index 1.
        /// </summary>
        public List<PortletWidget> GetPortletWidgets()
        {
            var widgets = new List<PortletWidget>();

            var wd = new PortletWidget
            {
                PortletName = "Details",
                PortletIndex = 1,
                WidgetIndex = 1,
                WidgetUniqueId = Widgets.DataListDetails
            };
            widgets.Add(wd);

            return widgets;
        }

        #endregion

        #region DataModel

        /// <summary>
        /// Returns a new ActionResponse without reading request or InstalledAppId, so nothing is
        /// seeded for the installed app.
        /// </summary>
        public ActionResponse SeedData(ActionRequest request, long InstalledAppId)
        {
            return new ActionResponse();
        }

        #endregion
    }
}
