/*
 * Describes a paged query with selected fields, a long Start offset and an int Limit, sort
 * options, field expansions and a root filter group.
 */
using System.Collections.Generic;

namespace UiPath.Studio.Entities.Models.Api
{
    public sealed class QueryRequest
    {
        public IList<string> SelectedFields { get; set; }

        public long Start { get; set; }

        public int Limit { get; set; }

        public IList<QuerySortOption> SortOptions { get; set; }

        public IList<QueryExpansion> Expansions { get; set; }

        public QueryFilterGroup FilterGroup { get; set; }
    }
}
