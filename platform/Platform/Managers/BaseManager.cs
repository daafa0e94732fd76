/*
 * Base for data managers that turns an info type's query into a paged, filtered list inside a
 * SelectResponse. GetList wraps the query, runs it and, when paging, a separate count. GetSingle
 * reuses GetList and keeps the first row. The GetDataTable overloads run other queries on the
 * request's connection. Each of these uses the dialect and context held by Repository.DbContext.
 */
namespace Ellano.Platform.Managers
{
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Ellano.Data;
    using Ellano.Data.Enums;
    using Ellano.Data.Expressions;
    using Ellano.Data.Sql;
    using Ellano.Platform.Data;

    public interface IManager
    {
    }

    public abstract class BaseManager
    {
        /// <summary>
        /// Static, so every manager shares these two repositories, created once when BaseManager is
        /// first used; _nsdbContext keeps whatever Repository.DbContext held at that moment.
        /// </summary>
        protected static Repository _repository = new Repository("");
        protected static Repository _nsRepository = new Repository("nsdb_");
        protected static IDbContext _nsdbContext = Repository.DbContext;

        protected SelectResponse<List<T>> GetList<T>(SelectRequest request) where T : IInfo, new()
        {
            var dialect = Repository.DbContext.Dialect;
            var info = new T().GetQuery();
            // The info query becomes a derived table named t, so the filter, sort and paging apply
            // to its output columns. The filter is then taken off the request and applied only
            // through this outer Where.
            var from = "(" + info.ToString(dialect) + ") t";
            var filter = request.Filter();
            request.Filter(null);
            var select = new Select(from).Where(filter).OrderBy(request.Sort).SetFirstResult(request.Offset).SetMaxResults(request.MaxResults);
            // Info parameters come first, then those of the outer select; the same list is reused
            // for the count query.
            var parameters = info.Parameters().Concat(select.Parameters()).ToList();
            var connection = _repository.Connection(request);
            var table = Repository.DbContext.GetTable(connection, select.ToString(dialect), InstructionType.Query, parameters);
            if (table == null)
                return SelectResponse<List<T>>.CreateErrorResponse("417", typeof(T).Name + " query failed");
            var result = Repository.Fill<T>(table);
            long total = result.Count;
            // With paging, the total comes from count(*) over the same filtered table without
            // offset or limit. For example, MaxResults 10 over 35 matching rows gives 10 rows and
            // TotalRecords 35; with MaxResults 0, the total is simply the rows returned.
            if (request.MaxResults > 0)
            {
                var count = new Select(from).Columns("count(*)").Where(filter);
                total = Repository.DbContext.ExecuteScalar<long>(connection, count.ToString(dialect), InstructionType.Query, parameters);
            }
            return new SelectResponse<List<T>> { Code = "0", Result = result, TotalRecords = total };
        }

        protected SelectResponse<T> GetSingle<T>(SelectRequest request) where T : IInfo, new()
        {
            var list = GetList<T>(request);
            // GetList's success envelope keeps the default Status, Success, so only its
            // failed-query result takes this branch.
            if (list.Status != ResponseStatus.Success)
                return SelectResponse<T>.CreateErrorResponse(list.Code, list.Message);
            var result = list.Result.FirstOrDefault();
            // No limit is added, so every matching row is read before the first is kept. A missing
            // row is still a success: Code "0", TotalRecords 0, Message "Not found".
            return new SelectResponse<T> { Code = "0", Result = result, TotalRecords = result == null ? 0 : 1, Message = result == null ? "Not found" : null };
        }

        protected DataTable GetDataTable(SelectRequest request, Select query, List<Parameter> parameters = null)
        {
            return GetDataTable(request, query.ToString(Repository.DbContext.Dialect), query.Parameters().Concat(parameters ?? new List<Parameter>()).ToList());
        }

        protected DataTable GetDataTable(SelectRequest request, string query, List<Parameter> parameters)
        {
            return Repository.DbContext.GetTable(_repository.Connection(request), query, InstructionType.Query, parameters);
        }

        protected string GetErrorCode(string className, string methodName, string message)
        {
            return className + "." + methodName;
        }
    }
}
