/*
 * Describes the "ApiLogItems" list report to the analytics layer through IReportProvider. Fixed
 * metadata properties tie it to a report key, a data list key and the "DataApiLog" group.
 * ReportColumns declares 26 typed columns with sort positions, and Templates supplies the HTML
 * header and the markup for each row. Both list properties build new objects on every read, so a
 * caller can change what it receives without affecting later reads. Most of the row template's
 * {{Name}} placeholders are declared column names, so renaming a column means updating the
 * template too.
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
    public class ApiLogItemsReportProvider : IReportProvider
    {
        /// <summary>
        /// Assembly-qualified form: the full type name, a comma, then the assembly name. It repeats
        /// this class's namespace and name, so moving or renaming the class means editing this
        /// string to match.
        /// </summary>
        public string Assembly => "Ellano.Platform.DataSources.Providers.ReportProviders.ApiLogItemsReportProvider,Ellano.Platform.DataSources";
        public string ReportName => "ApiLogItems";
        public UniqueKey UniqueKey => Reports.ApiLogItemsReport;
        public ReportType ReportType => ReportType.Liste;
        public string ReportGroupName => "DataApiLog";
        public string StaticFilter => null;
        /// <summary>
        /// Column names separated by '|'. Both names given, ApiName and RemotePkId, match
        /// ReportColumnName entries declared below.
        /// </summary>
        public string SearchColumns => "ApiName|RemotePkId|";
        public UniqueKey DataListUniqueKey => DataLists.ApiLogItems;
        /// <summary>
        /// DateColumn and OnClick are empty strings while StaticFilter is null, so code reading
        /// these members meets both forms.
        /// </summary>
        public string DateColumn => "";
        public string OnClick => "";
        public List<ReportColumn> ReportColumns
        {
            get
            {
                // The order of the Add calls gives the list order but not the sort order. Status
                // is added third with SortIndex 3, and RequestType is added fourth with SortIndex
                // 2. Across the 26 columns SortIndex runs 0 to 25, each value used once, so a new
                // column needs an index that is not taken.
                List<ReportColumn> columns = new List<ReportColumn>();

                columns.Add(new ReportColumn { ReportColumnName = "ApiName", DataType = SourceColumnTypes.ColumnTypeText, SortIndex = 0 });
                columns.Add(new ReportColumn { ReportColumnName = "RemotePkId", DataType = SourceColumnTypes.ColumnTypeText ,SortIndex=1 });
                columns.Add(new ReportColumn { ReportColumnName = "Status", DataType = SourceColumnTypes.ColumnTypeInteger,SortIndex=3 });
                columns.Add(new ReportColumn { ReportColumnName = "RequestType", DataType = SourceColumnTypes.ColumnTypeInteger, SortIndex = 2 });
                columns.Add(new ReportColumn { ReportColumnName = "RequestUrl", DataType = SourceColumnTypes.ColumnTypeText,SortIndex=4 });
                // The only column here with a ColumnFormat and a SortType. SortType stores the
                // enum member's name, so SortOrder.Descending.ToString() yields the text
                // "Descending".
                columns.Add(new ReportColumn { ReportColumnName = "createddate", DataType = SourceColumnTypes.ColumnTypeDate, SortIndex=5,ColumnFormat= "dd/mm/yyyy hh:mm:ss",SortType=SortOrder.Descending.ToString()});
                columns.Add(new ReportColumn { ReportColumnName = "ResponseObject", DataType = SourceColumnTypes.ColumnTypeText ,SortIndex=6});
                // ExceptionMessage is the only column given an explicit DisplayText, and that text
                // equals its column name.
                columns.Add(new ReportColumn { ReportColumnName = "ExceptionMessage",DisplayText="ExceptionMessage", DataType = SourceColumnTypes.ColumnTypeText,SortIndex=7 });
                columns.Add(new ReportColumn { ReportColumnName = "StackTrace", DataType = SourceColumnTypes.ColumnTypeText,SortIndex=8 });
                columns.Add(new ReportColumn { ReportColumnName = "RequestObject", DataType = SourceColumnTypes.ColumnTypeText,SortIndex=9 });
                columns.Add(new ReportColumn { ReportColumnName = "InnerException", DataType = SourceColumnTypes.ColumnTypeText,SortIndex=10 });
                // PkId, RefId, DataApiId, DataApiLogUniqueId and UniqueId use the auto unique id
                // type. Of these, only UniqueId is referenced by the row template.
                columns.Add(new ReportColumn { ReportColumnName = "PkId", DataType = SourceColumnTypes.ColumnTypeAutoUniqueId,SortIndex=11 });
                columns.Add(new ReportColumn { ReportColumnName = "ErrorCode", DataType = SourceColumnTypes.ColumnTypeText,SortIndex=12});
                columns.Add(new ReportColumn { ReportColumnName = "ApiType", DataType = SourceColumnTypes.ColumnTypeInteger ,SortIndex=13});
                columns.Add(new ReportColumn { ReportColumnName = "versionguid", DataType = SourceColumnTypes.ColumnTypeText ,SortIndex=14});
                columns.Add(new ReportColumn { ReportColumnName = "DataApiLogId", DataType = SourceColumnTypes.ColumnTypeText,SortIndex=15 });
                columns.Add(new ReportColumn { ReportColumnName = "ApiLogItemId", DataType = SourceColumnTypes.ColumnTypeText,SortIndex=16 });
                columns.Add(new ReportColumn { ReportColumnName = "RefGuid", DataType = SourceColumnTypes.ColumnTypeText ,SortIndex=17});
                columns.Add(new ReportColumn { ReportColumnName = "RefId", DataType = SourceColumnTypes.ColumnTypeAutoUniqueId ,SortIndex=18});
                columns.Add(new ReportColumn { ReportColumnName = "RequestTypeId", DataType = SourceColumnTypes.ColumnTypeInteger ,SortIndex=19});
                columns.Add(new ReportColumn { ReportColumnName = "ApiTypeId", DataType = SourceColumnTypes.ColumnTypeInteger ,SortIndex=20});
                columns.Add(new ReportColumn { ReportColumnName = "StatusCode", DataType = SourceColumnTypes.ColumnTypeInteger,SortIndex=21 });
                columns.Add(new ReportColumn { ReportColumnName = "DataApiId", DataType = SourceColumnTypes.ColumnTypeAutoUniqueId,SortIndex=22 });
                columns.Add(new ReportColumn { ReportColumnName = "DataApiLogUniqueId", DataType = SourceColumnTypes.ColumnTypeAutoUniqueId,SortIndex=23 });
                columns.Add(new ReportColumn { ReportColumnName = "UniqueId", DataType = SourceColumnTypes.ColumnTypeAutoUniqueId ,SortIndex=24});
                columns.Add(new ReportColumn { ReportColumnName = "Identity", DataType = SourceColumnTypes.ColumnTypeText ,SortIndex=25});
                return columns;
            }
        }

        public List<TemplateView> Templates
        {
            get
            {
                // A single template is returned, and its TemplateName matches ReportName.
                List<TemplateView> templates = new List<TemplateView>();

                // HeaderText and the row markup use the same col-sm widths, 2, 6, 2 and 2, which
                // fill the 12-column Bootstrap grid so each header label sits above its cell. The
                // d-none d-md-block classes hide the header row on screens below the md
                // breakpoint.
                TemplateView templateViewList = new TemplateView()
                {
                    TemplateName = "ApiLogItems",
                    HeaderText = "<div id='layout_list_header' class='font-14 d-none d-md-block'>" +
                                            "<strong>" +
                                                "<div class='row'>" +
                                                    "<div class='col-sm-2'>Api Name</div>" +
                                                    "<div class='col-sm-6'>Request Url</div>" +
                                                    "<div class='col-sm-2'>Status Code</div>" +
                                                     "<div class='col-sm-2'>Created Date</div>" +

                                                "</div>" +
                                            "</strong>" +
                                        "</div>",
                    TemplateText= "<li class='list-group-item data-list-item' id='list-group-item-{{UniqueId}}'>" +
                                        "<input type='hidden' id='hf_list_Id' value='{{UniqueId}}'>" +
                                           "<a href='javascript:;' onclick='javascript:Ellano.Platform.Helpers.NavigationHelper.Instance().loadDetail({{UniqueId}},{{appinstalledappid}},null);' class='text-light-60'>" +
                                                    "<div class='row'>" +

                                                        "<div class='col-sm-2'><span>{{ApiName}}</span></div>" +
                                                        "<div class='col-sm-6'><span>{{RequestUrl}}</span></div>" +
                                                        "<div class='col-sm-2'><span>{{Status}}</span></div>" +
                                                        "<div class='col-sm-2'><span>{{createddate}}</span></div>" +

                                                "</div>" +
                                            "</a>" +
                                       "</li>"
                };
                // The row markup puts {{UniqueId}} into the list item id, a hidden field value and
                // the loadDetail click call. In that call it is a bare argument, beside
                // {{appinstalledappid}}, which is not one of the declared columns.
                templates.Add(templateViewList);

                return templates;
            }
        }
    }
}
