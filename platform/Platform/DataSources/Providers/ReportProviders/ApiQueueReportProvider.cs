/*
 * Describes the "ApiQueue" list report in the same IReportProvider shape, bound to the ApiQueue
 * data list and the "DataApiLog" group. ReportColumns declares 21 columns with SortIndex following
 * the order of the Add calls. Templates supplies one list template whose rows show remote id,
 * response status, API status, the first reference value and a creation date. The date cell is not
 * filled by a placeholder: the template's Js walks the rendered rows afterwards and writes a
 * formatted date into each. The class and id names that script looks up must therefore stay in
 * step with the row markup.
 */
using Ellano.Platform.Keys;
using Ellano.Platform.Analytics.Enums;
using Ellano.Platform.Analytics.Providers;
using System.Collections.Generic;
using Ellano.Platform.Analytics.Requests;
using Ellano.Data.Enums;
using Ellano.Platform.DataSources.Resources;

namespace Ellano.Platform.DataSources.Providers.ReportProviders
{
    public class ApiQueueReportProvider : IReportProvider
    {
        /// <summary>
        /// Assembly-qualified name of this class and its assembly; it must follow any rename or
        /// namespace move.
        /// </summary>
        public string Assembly => "Ellano.Platform.DataSources.Providers.ReportProviders.ApiQueueReportProvider,Ellano.Platform.DataSources";
        public string ReportName => "ApiQueue";
        public UniqueKey UniqueKey => Reports.ApiQueueReport;
        public ReportType ReportType => ReportType.Liste;
        public string ReportGroupName => "DataApiLog";
        public string StaticFilter => null;
        /// <summary>
        /// Column names separated by '|'. ApiStatus and RemotePkId are both declared in
        /// ReportColumns.
        /// </summary>
        public string SearchColumns => "ApiStatus|RemotePkId";
        public UniqueKey DataListUniqueKey => DataLists.ApiQueue;
        public string DateColumn => "";
        public string OnClick => "";

        public List<ReportColumn> ReportColumns
        {
            get
            {
                // SortIndex here follows the order of the Add calls, 0 through 20. A column
                // inserted in the middle means shifting the indexes after it to keep each one
                // unique.
                List<ReportColumn> columns = new List<ReportColumn>();

                 columns.Add(new ReportColumn { ReportColumnName = "RemotePkId", DataType = SourceColumnTypes.ColumnTypeAutoUniqueId,SortIndex=0 });
                 columns.Add(new ReportColumn { ReportColumnName = "ApiStatus", DataType = SourceColumnTypes.ColumnTypeText,SortIndex=1 });
                 columns.Add(new ReportColumn { ReportColumnName = "ResponseStatus", DataType = SourceColumnTypes.ColumnTypeText,SortIndex=2 });
                 // As in the log items report, createddate alone has a ColumnFormat and a
                 // descending SortType.
                 columns.Add(new ReportColumn { ReportColumnName = "createddate", DataType = SourceColumnTypes.ColumnTypeDate,SortIndex=3,ColumnFormat= "dd/mm/yyyy hh:mm:ss" , SortType = SortOrder.Descending.ToString()});
                 // RefColumnName1 to 4 and RefColumnValue1 to 4 come in name/value pairs. Only
                 // RefColumnValue1 is shown in the row template, under the "Plant Code" header.
                 columns.Add(new ReportColumn { ReportColumnName = "RefColumnName1", DataType = SourceColumnTypes.ColumnTypeText,SortIndex=4 });
                 columns.Add(new ReportColumn { ReportColumnName = "RefColumnValue1", DataType = SourceColumnTypes.ColumnTypeText ,SortIndex=5});
                 columns.Add(new ReportColumn { ReportColumnName = "RequestObject", DataType = SourceColumnTypes.ColumnTypeText,SortIndex=6});
                 columns.Add(new ReportColumn { ReportColumnName = "MethodName", DataType = SourceColumnTypes.ColumnTypeText ,SortIndex=7});
                 columns.Add(new ReportColumn { ReportColumnName = "RequestUrl", DataType = SourceColumnTypes.ColumnTypeText,SortIndex=8 });
                 columns.Add(new ReportColumn { ReportColumnName = "Identity", DataType = SourceColumnTypes.ColumnTypeText ,SortIndex=9});
                 columns.Add(new ReportColumn { ReportColumnName = "TenantName", DataType = SourceColumnTypes.ColumnTypeText ,SortIndex=10});
                 columns.Add(new ReportColumn { ReportColumnName = "ApiQueueId", DataType = SourceColumnTypes.ColumnTypeText,SortIndex=11 });
                 columns.Add(new ReportColumn { ReportColumnName = "versionguid", DataType = SourceColumnTypes.ColumnTypeText ,SortIndex=12});
                 columns.Add(new ReportColumn { ReportColumnName = "ApiStatusId", DataType = SourceColumnTypes.ColumnTypeInteger ,SortIndex=13});
                 columns.Add(new ReportColumn { ReportColumnName = "RefColumnName2", DataType = SourceColumnTypes.ColumnTypeText,SortIndex=14 });
                 columns.Add(new ReportColumn { ReportColumnName = "RefColumnValue2", DataType = SourceColumnTypes.ColumnTypeText,SortIndex=15 });
                 columns.Add(new ReportColumn { ReportColumnName = "RefColumnName3", DataType = SourceColumnTypes.ColumnTypeText,SortIndex=16 });
                 columns.Add(new ReportColumn { ReportColumnName = "RefColumnValue3", DataType = SourceColumnTypes.ColumnTypeText,SortIndex=17 });
                 columns.Add(new ReportColumn { ReportColumnName = "RefColumnName4", DataType = SourceColumnTypes.ColumnTypeText,SortIndex=18 });
                 columns.Add(new ReportColumn { ReportColumnName = "RefColumnValue4", DataType = SourceColumnTypes.ColumnTypeText,SortIndex=19 });
                 columns.Add(new ReportColumn { ReportColumnName = "RefId", DataType = SourceColumnTypes.ColumnTypeAutoUniqueId,SortIndex=20 });
                return columns;
            }
        }

        public List<TemplateView> Templates
        {
            get
            {
                List<TemplateView> templates = new List<TemplateView>();

                // The header and row cells use widths 2, 4, 2, 2 and 2, which total the 12-column
                // grid. Remote Id, Response Message, Api Status and Plant Code line up over
                // RemotePkId, ResponseStatus, ApiStatus and RefColumnValue1.
                TemplateView templateViewList = new TemplateView()
                {
                    TemplateName = "ApiQueue",
                    HeaderText = "<div id='layout_list_header' class='font-14 d-none d-md-block'>" +
                    "<strong>" +
                        "<div class='row'>" +
                            "<div class='col-sm-2'>Remote Id</div>" +
                            "<div class='col-sm-4'>Response Message</div>" +
                            "<div class='col-sm-2'>Api Status</div>" +
                            "<div class='col-sm-2'>Plant Code</div>" +
                             "<div class='col-sm-2'>Created Date</div>" +
                        "</div>" +
                    "</strong>" +
                    "</div>",
                    TemplateText = "<li class='list-group-item data-list-item listqueueitem' id='list-group-item-{{ApiQueueId}}'>" +
                                        "<input type='hidden' id='hf_list_Id' value='{{ApiQueueId}}'>" +
                                        "<input type='hidden' class='hf_ApiStatuId' value='{{ApiStatusId}}'>" +
                                        "<input type='hidden' class='hf_CreatedDate' value='{{createddate}}'>" +
                                        "<input type='hidden' id='hf_VersionGuid' value=''>" +
                                           "<a href='javascript:;' class='text-light-60'>" +
                                                    "<div class='row'>" +
                                                        "<div class='col-sm-2'><span>{{RemotePkId}}</span></div>" +
                                                        "<div class='col-sm-4'><span>{{ResponseStatus}}</span></div>" +
                                                         "<div class='col-sm-2'><span>{{ApiStatus}}</span></div>" +
                                                        "<div class='col-sm-2'><span>{{RefColumnValue1}}</span></div>" +
                                                        "<div class='col-sm-2'><span id='div_createddate'></span></div>" +
                                                "</div>" +
                                            "</a>" +
                                                        "<div class='hidden col-sm-1'>" +
                                                       "<button onclick=\"Ellano.Platform.Helpers.FileCacheHelper.Instance().loadJsFiles(['platform/dataapis/components/dataapilog.js'],function(){Ellano.Platform.DataApis.Components.DataApiLog.Instance().refreshFailedApiQueue('{{ApiQueueId}}');});\" class='api-refresh' id='api-refresh={{ApiQueueId}}'><i class='fa fa-refresh'></i></button>" +
                                                   "</div>" +
                                       "</li>",
                     Js= "$('.listqueueitem').each(function(){var date =Ellano.Platform.Helpers.DateTimeHelper.Instance().FormatDateTime($(this).find('.hf_CreatedDate').val());$(this).find('#div_createddate').text(date);});"
                };
                // Each row keeps ApiStatusId and createddate in hidden inputs and starts with an
                // empty div_createddate span. A button inside a div with class hidden loads
                // dataapilog.js through FileCacheHelper. Only in the load callback does it call
                // refreshFailedApiQueue with the quoted ApiQueueId, so the script is loaded before
                // the call. The Js visits every .listqueueitem, formats its hf_CreatedDate value
                // with DateTimeHelper's FormatDateTime and writes the result into that row's span.
                // It uses find within each row because every row repeats the same element ids.
                templates.Add(templateViewList);

                return templates;
            }
        }
    }
}
