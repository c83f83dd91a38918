/*
 * One filter condition: a field name, an operator and a value, all strings.
 */
namespace UiPath.Studio.Entities.Models.Api
{
    public sealed class QueryFilter
    {
        public string FieldName { get; set; }
        public string Operator { get; set; }
        public string Value { get; set; }
    }
}
