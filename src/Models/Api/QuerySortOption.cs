/*
 * Sorts on one field. The constructor uses "Id" when the field name is null or empty, and stores
 * the ascending flag inverted as IsDescending.
 */
using System.Diagnostics.CodeAnalysis;

namespace UiPath.Studio.Entities.Models.Api
{
    public sealed class QuerySortOption
    {
        public QuerySortOption(
            string fieldName,
            bool isAscending)
        {
            FieldName = !string.IsNullOrEmpty(fieldName) ? fieldName : "Id";
            IsDescending = !isAscending;
        }

        public string FieldName { get; set; }
        public bool IsDescending { get; set; }
    }
}
