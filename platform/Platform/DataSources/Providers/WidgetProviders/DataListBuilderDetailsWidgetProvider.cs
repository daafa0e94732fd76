/*
 * Declares the detail widget for a data list definition, registered under the DataLists app. It is
 * pointed at the DataListDetails report with a fixed Parameter string, in the same shape as the
 * data API detail widget. DetailWidgetProperties returns eight label/value pairs: starting date,
 * tenure value and type, next run and last updated dates, and the stored procedure, data list and
 * flat table names. Each value is a {{Name}} placeholder. Width, format, layout and design match
 * the other detail widget: full width, simple format, the shared Details layout and the two-column
 * details design.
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
    public class DataListBuilderDetailsWidgetProvider : BaseWidgetProvider, IDetailWidgetProvider, IAppConfiguration
    {
        /// <summary>
        /// Assembly-qualified name of this class; keep it in step with the namespace and class
        /// name.
        /// </summary>
        public string Assembly => "Ellano.Platform.DataSources.Providers.WidgetProviders.DataListBuilderDetailsWidgetProvider,Ellano.Platform.DataSources";
        public string Description => "";
        public string Icon => null;
        public string FilePath => "";
        public string IconName => "";
        public bool IsMandatory => false;
        public string Title => "DataList Details";
        public UniqueKey ReportUniqueId => Reports.DataListDetails;
        /// <summary>
        /// Same colon-separated shape as the data API widget's Parameter, with the mixed-case name
        /// DataListId in both name positions.
        /// </summary>
        public string Parameter => "DataListId:=:DataListId:1";
        public string LinkUrl => "";
        /// <summary>
        /// Built anew on each read and holds a single app key, Resources.Apps.DataLists.
        /// </summary>
        public List<UniqueKey> AppProviders => new List<UniqueKey>() { Resources.Apps.DataLists };

        public List<DetailWidgetProperty> DetailWidgetProperties()
        {
            // Entries are added in PropertyIndex order, 0 to 7, with no gaps. The list order and
            // the indexes therefore agree, and a new property should take index 8 or shift the
            // indexes after it. Date fields and name fields are interleaved rather than grouped,
            // so the order below is the only record of where each label sits.
            List<DetailWidgetProperty> detailWidgetPropertyList = new List<DetailWidgetProperty>();
            DetailWidgetProperty detailWidgetProperty = new DetailWidgetProperty()
            {
                Label = "Starting Date",
                Value = "{{StartingDate}}",
                PropertyIndex = 0,
                HyperLink = null
            };
            detailWidgetPropertyList.Add(detailWidgetProperty);
            detailWidgetProperty = new DetailWidgetProperty()
            {
                Label = "Tenure Value",
                Value = "{{TenureValue}}",
                PropertyIndex = 1,
                HyperLink = null
            };
            detailWidgetPropertyList.Add(detailWidgetProperty);
            detailWidgetProperty = new DetailWidgetProperty()
            {
                Label = "Stored Procedure Name",
                Value = "{{StoredProcedureName}}",
                PropertyIndex = 2,
                HyperLink = null
            };
            detailWidgetPropertyList.Add(detailWidgetProperty);
            detailWidgetProperty = new DetailWidgetProperty()
            {
                Label = "Data List Name",
                Value = "{{DataListName}}",
                PropertyIndex = 3,
                HyperLink = null
            };
            detailWidgetPropertyList.Add(detailWidgetProperty);
            detailWidgetProperty = new DetailWidgetProperty()
            {
                Label = "Next Run Date",
                Value = "{{NextRunDate}}",
                PropertyIndex = 4,
                HyperLink = null
            };
            detailWidgetPropertyList.Add(detailWidgetProperty);
            detailWidgetProperty = new DetailWidgetProperty()
            {
                Label = "Tenure Type",
                Value = "{{TenureType}}",
                PropertyIndex = 5,
                HyperLink = null
            };
            detailWidgetPropertyList.Add(detailWidgetProperty);
            detailWidgetProperty = new DetailWidgetProperty()
            {
                Label = "Flat Table Name",
                Value = "{{FlatTableName}}",
                PropertyIndex = 6,
                HyperLink = null
            };
            detailWidgetPropertyList.Add(detailWidgetProperty);
            detailWidgetProperty = new DetailWidgetProperty()
            {
                Label = "Last Updated Date",
                Value = "{{LastUpdatedDate}}",
                PropertyIndex = 7,
                HyperLink = null
            };
            detailWidgetPropertyList.Add(detailWidgetProperty);
            return detailWidgetPropertyList;
        }

        public UniqueKey UniqueKey => Widgets.DataListDetails;

        public string IsFilterable => null;

        public WidgetFormat WidgetFormat => WidgetFormat.Simple;

        public WidgetType WidgetType => WidgetType.Detail;

        public ColumnWidth Width => ColumnWidth.Full;

        public string WidgetLayoutUniqueName => WidgetLayouts.Details;

        public string WidgetDesignName => WidgetKeys.Details_DoubleColumn;

        public string Js => "";

        /// <summary>
        /// Returns the same key as UniqueKey, Widgets.DataListDetails.
        /// </summary>
        public UniqueKey AppUniqueId => Widgets.DataListDetails;

        public List<AppConfiguration> GetAppConfigurations()
        {
            // A new empty list, never null, so callers need no null check; no app configuration
            // entries are declared for this widget.
            var appConfigurations = new List<AppConfiguration>();
            return appConfigurations;
        }
    }
}
