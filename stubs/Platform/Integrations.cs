// Stand-in for the platform's Integrations module (integration services, JSON mapping, sources), which this back end
// doesn't hold: not the real module. An integration API is run on this back end with IsIntegration set; sources are
// rows of EllanoIntegrations_Sources (stubs/Platform/platform.sql).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Ellano.Data.Expressions;
using Ellano.Data.Sql;
using Ellano.Dependency;
using Ellano.Platform.Data;
using Ellano.Platform.DataSources.Managers;
using Ellano.Platform.DataSources.Requests;
using Ellano.Platform.Integrations.Infos;
using Ellano.Platform.Integrations.Requests;
using Ellano.Platform.Managers;

namespace Ellano.Platform.Integrations.Requests
{
    public class ExecuteService
    {
        public SetApiOptions SetOptions { get; set; }
        public GetApiOptions GetOptions { get; set; }
        public DataSources.Infos.DataApi DataApiInfo { get; set; }
        public string RequestUrl { get; set; }
    }
}

namespace Ellano.Platform.Integrations.Infos
{
    public class Source : IInfo
    {
        public enum Property { SourceId, SourceName }

        public long SourceId { get; set; }
        public string SourceName { get; set; }

        public Select GetQuery()
        {
            return new Select("EllanoIntegrations_Sources").Columns("SourceId", "SourceName");
        }
    }
}

namespace Ellano.Platform.Integrations.Managers
{
    public interface IIntegratorManager
    {
        ActionResponse ExecuteIntegratorService(ActionRequest request, ExecuteService service);
    }

    public interface IProviderManager
    {
        ActionResponse CompareJson(IDictionary<string, object> data, Dictionary<string, object> mapping, Dictionary<string, object> mappingFields);
    }

    public interface ISourceManager
    {
        SelectResponse<Source> GetSource(SelectRequest request, string sourceName);
    }

    class IntegratorManager : IIntegratorManager
    {
        public ActionResponse ExecuteIntegratorService(ActionRequest request, ExecuteService service)
        {
            var dataApiManager = DependencyConfig.Resolve<IDataApiManager>();
            if (service.SetOptions != null)
            {
                service.SetOptions.IsIntegration = true;
                return dataApiManager.Set(request, service.SetOptions);
            }
            service.GetOptions.IsIntegration = true;
            var response = dataApiManager.Get(SelectRequest.FromRequest(request), service.GetOptions);
            return new ActionResponse { Code = response.Code, Message = response.Message, Result = response.Result, Errors = response.Errors, Status = response.Status, TotalRecords = response.TotalRecords };
        }
    }

    class ProviderManager : IProviderManager
    {
        public ActionResponse CompareJson(IDictionary<string, object> data, Dictionary<string, object> mapping, Dictionary<string, object> mappingFields)
        {
            var missing = mapping.Where(m => data == null || !data.ContainsKey(m.Value.ToString())).Select(m => m.Value.ToString()).ToList();
            if (missing.Count > 0)
                return ActionResponse.CreateErrorResponse("417", "Missing fields: " + string.Join(", ", missing));
            var result = mapping.ToDictionary(m => m.Key, m => StubValues.Plain(data[m.Value.ToString()]));
            return ActionResponse.CreateSuccessResponse("Compared", JsonSerializer.Serialize(result));
        }
    }

    class SourceManager : BaseManager, ISourceManager
    {
        public SelectResponse<Source> GetSource(SelectRequest request, string sourceName)
        {
            request.Filter(Exp.Eq(Source.Property.SourceName.ToString(), sourceName));
            return GetSingle<Source>(request);
        }
    }
}
