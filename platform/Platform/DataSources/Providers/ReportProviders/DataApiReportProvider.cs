/*
 * Defines the DataApi summary report over the DataApi data list. It sets the columns with their
 * types and sort indexes, a single row template, and an OnClick script that opens the clicked
 * API's detail view. The OnClick text and the template both use {{name}} placeholders, and
 * dataapiid is the primary key that identifies the row to open.
 */
using System.Collections.Generic;
using Ellano.Platform.Analytics.Enums;
using Ellano.Platform.Analytics.Providers;
using Ellano.Platform.Analytics.Requests;
using Ellano.Platform.DataSources.Resources;
using Ellano.Platform.Keys;

namespace Ellano.Platform.DataSources.Providers.ReportProviders
{
    public class DataApiReportProvider : IReportProvider
    {
        public string Assembly
        {
            get { return "Ellano.Platform.DataSources.Providers.ReportProviders.DataApiReportProvider,Ellano.Platform.DataSources"; }
        }
        public string ReportName => "DataApi Report";
        public UniqueKey UniqueKey => Reports.DataApiReport;
        /// <summary>
        /// Summary is the report type used by all three report providers in this group.
        /// </summary>
        public ReportType ReportType => ReportType.Summary;
        public string StaticFilter => null;
        public UniqueKey DataListUniqueKey => DataLists.DataApi;
        public string SearchColumns => null;

        public string DateColumn => "";

        /// <summary>
        /// The DataApiLog and DataList reports leave OnClick empty, but this one supplies the click
        /// script, which passes the row's dataapiid and appinstalledappid to loadDetail.
        /// </summary>
        public string OnClick => "Ellano.Platform.Helpers.NavigationHelper.Instance().loadDetail({{dataapiid}},{{appinstalledappid}},null);";

        public List<ReportColumn> ReportColumns
        {
            get
            {
                var ReportColumns = new List<ReportColumn>();
                // dataapiid is the primary key and the only column given a sort direction,
                // descending, so the highest ids come first wherever that ordering applies.
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "dataapiid", SortType = Ellano.Data.Enums.SortOrder.Descending.ToString(), DataType = DataType.Decimal, SortIndex = 0, IsPrimaryKey = true });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "apiname", DataType = DataType.Text, SortIndex = 1 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "packagename", DataType = DataType.Text, SortIndex = 2 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "appname", DataType = DataType.Text, SortIndex = 3 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "modulename", DataType = DataType.Text, SortIndex = 4 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "methodname", DataType = DataType.Text, SortIndex = 5 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "versionguid", DataType = DataType.Text, SortIndex = 6 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "pk_id", DataType = DataType.Decimal, SortIndex = 8 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "createddate", DataType = DataType.DateTime, SortIndex = 9 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "createdby", DataType = DataType.Decimal, SortIndex = 10 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "lastupdateddate", DataType = DataType.DateTime, SortIndex = 11 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "lastupdatedby", DataType = DataType.Decimal, SortIndex = 12 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "statusid", DataType = DataType.Number, SortIndex = 13 });


                return ReportColumns;
            }
        }
        public List<TemplateView> Templates
        {
            get
            {
                var templateViews = new List<TemplateView>();

                // Header widths 4, 4 and 3 fill eleven of the twelve grid columns, and the row
                // uses the same widths so cells align. The anchor's handler comes from an
                // {{onclick}} placeholder rather than a literal call. Hidden inputs keep dataapiid
                // and versionguid on each rendered item.
                var dataApiRowTemplate = new TemplateView
                {
                    TemplateName = "Data Apis",
                    HeaderText = "<div id = 'layout_list_header' class='font-14 d-none d-md-block'><strong><div class='row'><div class='col-sm-4'>Api Name</div><div class='col-sm-4'>URL</div><div class='col-sm-3'>Type</div></div></strong></div>",
                    TemplateText = "<li class='list-group-item data-list-item' id='list-group-item-{{dataapiid}}'>" +
                    "<input type='hidden' id='hf_list_Id' value='{{dataapiid}}' />" +
                    "<input type='hidden' id='hf_VersionGuid' value='{{versionguid}}' />" +
                    "<a href='javascript:;' onclick={{onclick}} class='text-light-60'>" +
                    "<div class='row font-12'>"+
                      "<div class='col-sm-4'><span>{{apiname}}</span></div>" +
                      "<div class='col-sm-4 ml-2'><span>{{url}}</span></div>" +
                      "<div class='col-sm-3 ml-2'><span>{{executiontype}}</span></div>" +
                      "</div>" +
                    "</a>" +
                    "</li>"
                };
                templateViews.Add(dataApiRowTemplate);
                return templateViews;
            }
        }

        /// <summary>
        /// Left empty, as in the DataList report; among these providers only the DataApiLog report
        /// names a group.
        /// </summary>
        public string ReportGroupName => "";
    }
}
