/*
 * Runs a query against a named entity and returns the matching records as raw JSON objects. The
 * expansionDepth parameter defaults to 2.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using QueryRequest = UiPath.Studio.Entities.Models.Api.QueryRequest;

namespace UiPath.Studio.Entities.Services
{
    public interface IEntitiesQueryService
    {
        Task<List<JObject>> RunQuery(
            string entityName,
            QueryRequest request,
            int expansionDepth = 2,
            CancellationToken cancellationToken = default);
    }
}
