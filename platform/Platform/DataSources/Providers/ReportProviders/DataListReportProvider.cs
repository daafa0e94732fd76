/*
 * Defines the DataList summary report: three columns read from the DataList data list, with
 * datalistid as the primary key. Its one row template opens the data list's detail view through
 * loadDetail when a row is clicked. The header shows the list name and its query type id, matching
 * the template's two visible cells.
 */
using System.Collections.Generic;
using Ellano.Platform.Analytics.Enums;
using Ellano.Platform.Analytics.Providers;
using Ellano.Platform.Analytics.Requests;
using Ellano.Platform.DataSources.Resources;
using Ellano.Platform.Keys;

namespace Ellano.Platform.DataSources.Providers.ReportProviders
{
    public class DataListReportProvider : IReportProvider
    {
        public string Assembly
        {
            get { return "Ellano.Platform.DataSources.Providers.ReportProviders.DataListReportProvider,Ellano.Platform.Providers"; }
        }
        public string ReportName => "DataList";
        public UniqueKey UniqueKey => Reports.DataListReport;
        public ReportType ReportType => ReportType.Summary;
        public string StaticFilter => null;
        public string SearchColumns => null;

        public UniqueKey DataListUniqueKey => DataLists.DataList;

        public string DateColumn => "";

        public string OnClick => "";

        public List<ReportColumn> ReportColumns
        {
            get
            {
                var ReportColumns = new List<ReportColumn>();

                // A new list is built on each read. datalistid is the value the template writes
                // into the hidden input and passes to loadDetail.
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "datalistid", DataType = DataType.Decimal, SortIndex = 0, IsPrimaryKey = true });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "datalistname", DataType = DataType.Text, SortIndex = 0 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "querytypeid", DataType = DataType.Decimal, SortIndex = 0 });

                return ReportColumns;
            }
        }

        public List<TemplateView> Templates
        {
            get
            {
                var templateViews = new List<TemplateView>();

                // Header widths 4 and 2 match the row's two cells. The hidden inputs carry
                // datalistid and versionguid, and the querytypeid cell shows the raw id value, not
                // a name.
                var dataListTemplate = new TemplateView
                {
                    TemplateName = "Data List",
                    HeaderText = "<div id='layout_list_header' class='font-14 d-none d-md-block'><strong><div class='row'><div class='col-sm-4'>DataList Name</div><div class='col-sm-2'>Query Type</div></div></strong></div>",
                    TemplateText = "<li class='list-group-item data-list-item' id='list-group-item'>" +
                        "<input type='hidden' id='hf_list_Id' value={{datalistid}}>" +
                        "<input type='hidden' id='hf_VersionGuid' value={{versionguid}}>" +
                    "<a href='javascript:;' onclick='Ellano.Platform.Helpers.NavigationHelper.Instance().loadDetail({{datalistid}},{{appinstalledappid}},null,null);' class='text-light-60'>" +
                    "<div class='row font-12'>" +
                      "<div class='col-sm-4'><span>{{datalistname}}</span></div>" +
                      "<div class='col-sm-2'><span>{{querytypeid}}</span></div>" +
                      "</div>" +
                    "</a>" +
                    "</li>"
                };

                templateViews.Add(dataListTemplate);

                return templateViews;
            }
        }

        /// <summary>
        /// Left empty, like the group name in DataApiReportProvider.
        /// </summary>
        public string ReportGroupName => "";
    }
}
