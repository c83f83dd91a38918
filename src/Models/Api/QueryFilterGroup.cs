/*
 * Forms a tree of filters: each group combines its own filters and nested subgroups under a single
 * AND or OR operator.
 */
using System.Collections.Generic;

namespace UiPath.Studio.Entities.Models.Api
{
    public enum FilterLogicalOperator
    {
        AND,
        OR
    }

    public sealed class QueryFilterGroup
    {
        public FilterLogicalOperator LogicalOperator { get; set; }

        public IList<QueryFilter> QueryFilters { get; set; }

        public IList<QueryFilterGroup> FilterGroups { get; set; }
    }
}
