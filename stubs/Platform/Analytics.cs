// Stand-in for the platform's Analytics module (reports), which this back end doesn't hold: not the real module.
// Reports are rows of EllanoAnalytics_Reports (stubs/Platform/platform.sql); running one runs its query under its static filter.
using System.Collections.Generic;
using Ellano.Data;
using Ellano.Data.Enums;
using Ellano.Data.Expressions;
using Ellano.Data.Sql;
using Ellano.Platform.Analytics.Infos;
using Ellano.Platform.Data;
using Ellano.Platform.Keys;
using Ellano.Platform.Managers;

namespace Ellano.Platform.Analytics.Enums
{
    public enum ReportType { Summary, Liste }

    public static class DataType
    {
        public const string Text = "text";
        public const string Number = "number";
        public const string Decimal = "decimal";
        public const string DateTime = "datetime";
    }

    public static class SourceColumnTypes
    {
        public const string ColumnTypeText = DataType.Text;
        public const string ColumnTypeInteger = DataType.Number;
        public const string ColumnTypeDate = DataType.DateTime;
        public const string ColumnTypeAutoUniqueId = DataType.Decimal;
    }
}

namespace Ellano.Platform.Analytics.Providers
{
    public interface IReportProvider
    {
        string ReportName { get; }
        UniqueKey UniqueKey { get; }
        UniqueKey DataListUniqueKey { get; }
        List<Requests.ReportColumn> ReportColumns { get; }
    }

    public class Report
    {
        public string UniqueId { get; set; }
        public string ReportName { get; set; }
        public string ReportQuery { get; set; }
        public long DataSourceId { get; set; }
        public string InstalledAppUniqueId { get; set; }
    }
}

namespace Ellano.Platform.Analytics.Requests
{
    public class ReportColumn
    {
        public string ReportColumnName { get; set; }
        public string DisplayText { get; set; }
        public string DataType { get; set; }
        public int SortIndex { get; set; }
        public string ColumnFormat { get; set; }
        public string SortType { get; set; }
        public bool IsPrimaryKey { get; set; }
    }

    public class TemplateView
    {
        public string TemplateName { get; set; }
        public string HeaderText { get; set; }
        public string TemplateText { get; set; }
        public string Js { get; set; }
    }

    public class ReportViewer
    {
        public long ReportId { get; set; }
        public string StaticFilter { get; set; }
    }

    public class Report : BaseRequest
    {
        public long ReportId { get; set; }
        public string ReportName { get; set; }
        public int ReportTypeId { get; set; }
        public long DataListId { get; set; }
        public long ReportGroupId { get; set; }
        public List<ReportColumn> ReportColumns { get; set; }
        public List<ReportColumn> ChartColumns { get; set; }
        public string ReportQuery { get; set; }
        public string UniqueId { get; set; }
        public string SortColumns { get; set; }
        public long DataSourceId { get; set; }
    }
}

namespace Ellano.Platform.Analytics.Infos
{
    public class Report : IInfo
    {
        public enum Property { ReportId, UniqueId, ReportName }

        public long ReportId { get; set; }
        public string ReportName { get; set; }
        public string UniqueId { get; set; }
        public string ReportQuery { get; set; }
        public long DataSourceId { get; set; }
        public long DataListId { get; set; }
        public long InstalledAppId { get; set; }

        public Select GetQuery()
        {
            return new Select("EllanoAnalytics_Reports").Columns("ReportId", "ReportName", "UniqueId", "ReportQuery", "DataSourceId", "DataListId", "InstalledAppId");
        }
    }

    class ReportEntity : BaseEntity, IEntity<long>
    {
        public long __Id { get; set; }
        public string ReportName { get; set; }
        public string UniqueId { get; set; }
        public string ReportQuery { get; set; }
        public int ReportTypeId { get; set; }
        public long DataSourceId { get; set; }
        public long DataListId { get; set; }
        public long InstalledAppId { get; set; }
        public string SortColumns { get; set; }
        public string __TableName => "EllanoAnalytics_Reports";
        public string __PkColumn => "ReportId";
    }
}

namespace Ellano.Platform.Analytics.Managers
{
    public interface IReportManager
    {
        SelectResponse<Report> GetReport(SelectRequest request, long reportId);
        SelectResponse<Report> GetReport(SelectRequest request, string uniqueId);
        SelectResponse<Report> GetReportsByReportName(SelectRequest request, string reportName);
        ActionResponse<Report> SaveReport(ActionRequest request, Requests.Report report);
        ActionResponse<Report> ImportReport(ActionRequest request, Providers.Report report, bool isDuplicate);
        Providers.Report ExportReport(SelectRequest request, long reportId, string installedAppUniqueId);
        SelectResponse<string> GetReportjson(SelectRequest request, long reportId, string staticFilter, string returnType);
        SelectResponse<Json> GetTableData(ActionRequest request, Requests.ReportViewer viewer);
    }

    class ReportManager : BaseManager, IReportManager
    {
        private SelectResponse<Report> Find(SelectRequest request, Exp filter)
        {
            request.Filter(filter);
            return GetSingle<Report>(request);
        }

        public SelectResponse<Report> GetReport(SelectRequest request, long reportId)
        {
            return Find(request, Exp.Eq(Report.Property.ReportId.ToString(), reportId));
        }

        public SelectResponse<Report> GetReport(SelectRequest request, string uniqueId)
        {
            return Find(request, Exp.Eq(Report.Property.UniqueId.ToString(), uniqueId));
        }

        public SelectResponse<Report> GetReportsByReportName(SelectRequest request, string reportName)
        {
            return Find(request, Exp.Eq(Report.Property.ReportName.ToString(), reportName));
        }

        public ActionResponse<Report> SaveReport(ActionRequest request, Requests.Report report)
        {
            var entity = report.ReportId == 0 ? new ReportEntity { __IsNewEntity = true } : _repository.Get<ReportEntity>(SelectRequest.FromRequest(request), report.ReportId);
            entity.ReportName = report.ReportName;
            entity.UniqueId = report.UniqueId;
            entity.ReportQuery = report.ReportQuery;
            entity.ReportTypeId = report.ReportTypeId;
            entity.DataListId = report.DataListId;
            entity.DataSourceId = report.DataSourceId;
            entity.SortColumns = report.SortColumns;
            var saved = _repository.Save(request, entity);
            if (saved.Status != ResponseStatus.Success)
                return ActionResponse<Report>.CreateErrorResponse(saved.Code, saved.Message);
            return ActionResponse<Report>.CreateSuccessResponse("Report saved", GetReport(SelectRequest.FromRequest(request), saved.Result.__Id).Result);
        }

        public ActionResponse<Report> ImportReport(ActionRequest request, Providers.Report report, bool isDuplicate)
        {
            var existing = GetReport(SelectRequest.FromRequest(request), report.UniqueId).Result;
            return SaveReport(request, new Requests.Report
            {
                ReportId = existing == null || isDuplicate ? 0 : existing.ReportId,
                ReportName = report.ReportName,
                UniqueId = isDuplicate ? report.UniqueId + "_duplicate" : report.UniqueId,
                ReportQuery = report.ReportQuery,
                DataSourceId = report.DataSourceId
            });
        }

        public Providers.Report ExportReport(SelectRequest request, long reportId, string installedAppUniqueId)
        {
            var report = GetReport(request, reportId).Result;
            return new Providers.Report
            {
                UniqueId = report.UniqueId, ReportName = report.ReportName, ReportQuery = report.ReportQuery,
                DataSourceId = report.DataSourceId, InstalledAppUniqueId = installedAppUniqueId
            };
        }

        private Json Rows(BaseRequest request, long reportId, string staticFilter)
        {
            var report = GetReport(SelectRequest.FromRequest(request), reportId).Result;
            if (report == null)
                return null;
            var sql = "select * from (" + report.ReportQuery + ") r" + (string.IsNullOrWhiteSpace(staticFilter) ? "" : " where " + staticFilter);
            var json = Repository.DbContext.GetJson(_repository.Connection(request), sql, InstructionType.Query, null);
            json.Data = string.IsNullOrEmpty(json.Data) ? "[]" : json.Data;
            json.Count = System.Text.Json.JsonDocument.Parse(json.Data).RootElement.GetArrayLength();
            return json;
        }

        public SelectResponse<string> GetReportjson(SelectRequest request, long reportId, string staticFilter, string returnType)
        {
            var rows = Rows(request, reportId, staticFilter);
            if (rows == null)
                return SelectResponse<string>.CreateErrorResponse("404", "Report not found");
            return SelectResponse<string>.CreateSuccessResponse("Success", rows.Data, rows.Count);
        }

        public SelectResponse<Json> GetTableData(ActionRequest request, Requests.ReportViewer viewer)
        {
            var rows = Rows(request, viewer.ReportId, viewer.StaticFilter);
            if (rows == null)
                return SelectResponse<Json>.CreateErrorResponse("404", "Report not found");
            return SelectResponse<Json>.CreateSuccessResponse("Success", rows, rows.Count);
        }
    }
}
