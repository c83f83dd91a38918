/*
 * Holds a set of query results as raw JSON objects, together with the total record count.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UiPath.Studio.Entities.Models.Api
{
    public sealed class QueryResponse
    {
        public int TotalRecordCount { get; set; }

        public List<JObject> Value { get; set; }
    }
}
