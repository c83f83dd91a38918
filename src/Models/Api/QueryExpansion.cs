/*
 * Describes one expanded field in a query: which field to expand, its selected fields, filters and
 * sort options, and further expansions nested inside it.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace UiPath.Studio.Entities.Models.Api
{
    [ExcludeFromCodeCoverage]
    public sealed class QueryExpansion
    {
        public string ExpandedField { get; set; }

        public IList<string> SelectedFields { get; set; }

        public IList<QueryFilter> Filters { get; set; }

        public IList<QuerySortOption> SortOptions { get; set; }

        public IList<QueryExpansion> Expansions { get; set; }
    }
}
