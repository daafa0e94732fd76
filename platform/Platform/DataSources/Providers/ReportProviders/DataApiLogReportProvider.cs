/*
 * Defines the DataApiLog summary report: the data list it reads, the columns it shows with their
 * types and sort indexes, and one HTML row template with a script that finishes each rendered row.
 * The template fills {{name}} placeholders named after report columns and keeps some values in
 * hidden inputs. After rendering, the script reads those inputs back to format the created date
 * and to decide whether a row's refresh button is shown. The refresh button loads the data API log
 * script on demand before calling into it, so the row does not need that script loaded in advance.
 */
using System.Collections.Generic;
using Ellano.Platform.Analytics.Enums;
using Ellano.Platform.Analytics.Providers;
using Ellano.Platform.Analytics.Requests;
using Ellano.Platform.DataSources.Enums;
using Ellano.Platform.DataSources.Resources;
using Ellano.Platform.Keys;

namespace Ellano.Platform.DataSources.Providers.ReportProviders
{
    public class DataApiLogReportProvider : IReportProvider
    {
        public string Assembly
        {
            get { return "Ellano.Platform.DataSources.Providers.ReportProviders.DataApiLogReportProvider,Ellano.Platform.DataSources"; }
        }
        public string ReportName => "DataApiLog";
        public UniqueKey UniqueKey => Reports.DataApiLogReport;

        public ReportType ReportType => ReportType.Summary;
        public string ReportGroupName => "DataApiLog";
        public string StaticFilter => null;
        /// <summary>
        /// The log items list searches ApiName alone, but this report searches two columns, given
        /// as a pipe-separated pair.
        /// </summary>
        public string SearchColumns => "ApiName|RemotePkId";

        public UniqueKey DataListUniqueKey => DataLists.DataApiLog;

        /// <summary>
        /// DateColumn and OnClick are empty strings rather than null; row clicks are handled by the
        /// template's own anchor.
        /// </summary>
        public string DateColumn => "";

        public string OnClick => "";

        public List<ReportColumn> ReportColumns
        {
            get
            {
                // A new list is built on each read. SortIndex values run 0 through 34 in the order
                // entries are added, except Identity, which is added fourteenth but carries 35,
                // the highest value.
                var ReportColumns = new List<ReportColumn>();

                ReportColumns.Add(new ReportColumn() { ReportColumnName = "ApiName", DataType = DataType.Text, SortIndex = 0 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "RemotePkId", DataType = DataType.Text, SortIndex = 1 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "RequestType", DataType = DataType.Text, SortIndex = 2 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "Status", DataType = DataType.Number, SortIndex = 3 });
                // This is the only column with a format string and an explicit sort direction:
                // created date, descending, so the newest entries come first wherever this
                // ordering applies.
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "createddate", DataType = DataType.DateTime, SortIndex = 4, ColumnFormat = "dd/mm/yyyy hh:mm:ss", SortType = Ellano.Data.Enums.SortOrder.Descending.ToString() });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "ResponseObject", DataType = DataType.Text, SortIndex = 5 });
                // This is the only entry with DisplayText set, and that text equals the column
                // name.
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "ExceptionMessage", DisplayText = "ExceptionMessage", DataType = DataType.Text, SortIndex = 6 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "RequestUrl", DataType = DataType.Text, SortIndex = 7 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "StackTrace", DataType = DataType.Text, SortIndex = 8 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "RequestObject", DataType = DataType.Text, SortIndex = 9 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "InnerException", DataType = DataType.Text, SortIndex = 10 });
                // RefColumnName and RefColumnValue pair 1 takes indexes 11 and 12, and pairs 2 to
                // 4 take indexes 29 through 34.
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "RefColumnName1", DataType = DataType.Text, SortIndex = 11 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "RefColumnValue1", DataType = DataType.Text, SortIndex = 12 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "Identity", DataType = DataType.Text, SortIndex = 35 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "ApiType", DataType = DataType.Text, SortIndex = 13 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "versionguid", DataType = DataType.Text, SortIndex = 14 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "TenantName", DataType = DataType.Text, SortIndex = 15 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "RefGuid", DataType = DataType.Text, SortIndex = 16 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "RefId", DataType = DataType.Decimal, SortIndex = 17 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "RequestTypeId", DataType = DataType.Number, SortIndex = 18 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "ApiTypeId", DataType = DataType.Number, SortIndex = 19 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "StatusCode", DataType = DataType.Number, SortIndex = 20 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "DataApiId", DataType = DataType.Decimal, SortIndex = 21 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "ErrorCode", DataType = DataType.Text, SortIndex = 22 });
                // TotalCount, SuccessCount and ErrorCount are numeric. Like TenantName and the
                // RefColumn pairs, they appear here but not among the log items list columns.
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "TotalCount", DataType = DataType.Number, SortIndex = 23 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "SuccessCount", DataType = DataType.Number, SortIndex = 24 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "ErrorCount", DataType = DataType.Number, SortIndex = 25 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "UniqueId", DataType = DataType.Text, SortIndex = 26 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "PkId", DataType = DataType.Decimal, SortIndex = 27 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "DataApiLogId", DataType = DataType.Text, SortIndex = 28 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "RefColumnName2", DataType = DataType.Text, SortIndex = 29 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "RefColumnValue2", DataType = DataType.Text, SortIndex = 30 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "RefColumnName3", DataType = DataType.Text, SortIndex = 31 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "RefColumnValue3", DataType = DataType.Text, SortIndex = 32 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "RefColumnName4", DataType = DataType.Text, SortIndex = 33 });
                ReportColumns.Add(new ReportColumn() { ReportColumnName = "RefColumnValue4", DataType = DataType.Text, SortIndex = 34 });

                return ReportColumns;
            }
        }

        public List<TemplateView> Templates
        {
            get
            {
                var templateViews = new List<TemplateView>();

                // Header column widths 2, 4, 2, 1 and 3 sum to twelve, and each row repeats them
                // so values line up under headings. Hidden inputs carry createddate, StatusCode
                // and ApiTypeId into the page because the Js runs after rendering and reads them
                // back. It formats the date into the empty div_createddate span and shows the
                // api-refresh button only when both values equal 2. For example, StatusCode 2 with
                // ApiTypeId 1 keeps the button hidden. Clicking the button loads dataapilog.js
                // first, then passes the row's DataApiLogId to refreshFailedApiLog.
                var dataapilogTemplate = new TemplateView
                {
                    TemplateName = "DataApiLog",
                    HeaderText = "<div id='layout_list_header' class='font-14 d-none d-md-block'><strong><div class='row'><div class='col-sm-2'>Api Name</div><div class='col-sm-4'>Message</div><div class='col-sm-2'>Remote Id</div><div class='col-sm-1'>Status</div><div class='col-sm-3'>Created Date</div></div></strong></div>",

                    TemplateText = "<li class='list-group-item data-list-item listDataApiLog' id='list-group-item-{{UniqueId}}'>" +
                    "<input type='hidden' id='hf_list_Id' value='{{UniqueId}}'>"+
                    "<input type='hidden' class='hf_CreatedDate' value='{{createddate}}'>"+
                    "<input type='hidden' class='hf_StatusCode' value='{{StatusCode}}'>"+
                    "<input type='hidden' class='hf_ApiType' value='{{ApiTypeId}}'>"+
                    "<a href='javascript:;' onclick='Ellano.Platform.Helpers.NavigationHelper.Instance().loadDetail({{UniqueId}},{{appinstalledappid}},null);' class='text-light-60'>" +
                    "<div class='row'>" +
                      "<div class='col-sm-2'><span>{{ApiName}}</span></div>" +
                      "<div class='col-sm-4'><span>{{ExceptionMessage}}</span></div>" +
                      "<div class='col-sm-2'><span>{{RemotePkId}}</span></div>" +
                      "<div class='col-sm-1'><span>{{Status}}</span></div>" +
                      "<div class='col-sm-3'><span id='div_createddate'></span></div>"+
                    "</div>" +
                    "</a>" +
                    "<div class='col-sm-1'><button onclick='Ellano.Platform.Helpers.FileCacheHelper.Instance().loadJsFiles([\"platform/dataapis/components/dataapilog.js\"],function(){Ellano.Platform.DataApis.Components.DataApiLog.Instance().refreshFailedApiLog(\"{{DataApiLogId}}\");});' class='hidden api-refresh'>" +
                    "<i class='fa fa-refresh'></i></button></div>"+
                    "</li>",
                    Js= "$('.listDataApiLog').each(function(){var date =Ellano.Platform.Helpers.DateTimeHelper.Instance().FormatDateTime($(this).find('.hf_CreatedDate').val());"+
                    "$(this).find('#div_createddate').text(date); "+
                    " if($(this).find('.hf_StatusCode').val()==2&&$(this).find('.hf_ApiType').val()==2){$(this).find('.api-refresh').removeClass('hidden');}else {$(this).find('.api-refresh').addClass('hidden');}});"

                };

                // The returned list holds exactly this one template and is built fresh on each
                // read.
                templateViews.Add(dataapilogTemplate);
                return templateViews;
            }
        }
    }
}
