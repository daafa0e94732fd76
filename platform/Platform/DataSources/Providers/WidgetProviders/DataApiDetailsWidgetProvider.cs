/*
 * Declares a full-width, simple-format detail widget for a data API record. It is registered under
 * the DataApi app and pointed at the DataApiReport report with a fixed Parameter string.
 * DetailWidgetProperties returns six label/value pairs whose values are {{Name}} placeholders,
 * indexed 0 to 5 in the order added. The widget uses the shared Details layout with the two-column
 * details design. Each list-valued member builds a new list on each call.
 */
using System.Collections.Generic;
using Ellano.Platform.Apps.Providers;
using Ellano.Platform.Keys;
using Ellano.Platform.Navigation.Enums;
using Ellano.Platform.Navigation.Providers;
using Ellano.Platform.Navigation.Resources;
using Ellano.Platform.DataSources.Resources;

namespace Ellano.Platform.DataSources.Providers.WidgetProviders
{
    public class DataApiDetailsWidgetProvider : BaseWidgetProvider, IDetailWidgetProvider, IAppConfiguration
    {
        /// <summary>
        /// Assembly-qualified name of this class, repeating its namespace and name.
        /// </summary>
        public string Assembly => "Ellano.Platform.DataSources.Providers.WidgetProviders.DataApiDetailsWidgetProvider,Ellano.Platform.DataSources";
        public string Description => "";
        public string Icon => null;
        public string FilePath => "";
        public string IconName => "";
        public bool IsMandatory => false;
        public string Title => "DataApi Details";
        public UniqueKey ReportUniqueId => Reports.DataApiReport;
        public string Parameter => "dataapiid:=:dataapiid:1";
        public string LinkUrl => "";
        /// <summary>
        /// A new single-entry list on each read, so a caller that adds to it does not change what
        /// later reads return.
        /// </summary>
        public List<UniqueKey> AppProviders => new List<UniqueKey>() { Resources.Apps.DataApi };

        public List<DetailWidgetProperty> DetailWidgetProperties()
        {
            // One variable is reused for every entry. Each object is added to the list before the
            // variable is pointed at a new one, so the six entries stay separate objects. To add a
            // property, use the next free PropertyIndex, 6.
            List<DetailWidgetProperty> detailWidgetPropertyList = new List<DetailWidgetProperty>();
            DetailWidgetProperty detailWidgetProperty = new DetailWidgetProperty()
            {
                Label = "Api Name",
                Value = "{{ApiName}}",
                PropertyIndex = 0,
                HyperLink = null
            };
            detailWidgetPropertyList.Add(detailWidgetProperty);
            detailWidgetProperty = new DetailWidgetProperty()
            {
                Label = "Package Name",
                Value = "{{PackageName}}",
                PropertyIndex = 1,
                HyperLink = null
            };
            detailWidgetPropertyList.Add(detailWidgetProperty);
            detailWidgetProperty = new DetailWidgetProperty()
            {
                Label = "App Name",
                Value = "{{AppName}}",
                PropertyIndex = 2,
                HyperLink = null
            };
            detailWidgetPropertyList.Add(detailWidgetProperty);
            detailWidgetProperty = new DetailWidgetProperty()
            {
                Label = "Module Name",
                Value = "{{ModuleName}}",
                PropertyIndex = 3,
                HyperLink = null
            };
            detailWidgetPropertyList.Add(detailWidgetProperty);
            detailWidgetProperty = new DetailWidgetProperty()
            {
                Label = "Method Name",
                Value = "{{MethodName}}",
                PropertyIndex = 4,
                HyperLink = null
            };
            detailWidgetPropertyList.Add(detailWidgetProperty);
            detailWidgetProperty = new DetailWidgetProperty()
            {
                Label = "Description",
                Value = "{{Description}}",
                PropertyIndex = 5,
                HyperLink = null
            };
            detailWidgetPropertyList.Add(detailWidgetProperty);
            return detailWidgetPropertyList;
        }

        public UniqueKey UniqueKey => Widgets.DataApiDetails;

        public string IsFilterable => null;

        public WidgetFormat WidgetFormat => WidgetFormat.Simple;

        public WidgetType WidgetType => WidgetType.Detail;

        public ColumnWidth Width => ColumnWidth.Full;

        public string WidgetLayoutUniqueName => WidgetLayouts.Details;

        public string WidgetDesignName => WidgetKeys.Details_DoubleColumn;

        public string Js => "";

        /// <summary>
        /// Returns the same key as UniqueKey, Widgets.DataApiDetails.
        /// </summary>
        public UniqueKey AppUniqueId => Widgets.DataApiDetails;

        public List<AppConfiguration> GetAppConfigurations()
        {
            // Returns an empty list rather than null, so callers can enumerate it directly; this
            // widget declares no app configuration entries.
            var appConfigurations = new List<AppConfiguration>();
            return appConfigurations;
        }
    }
}
