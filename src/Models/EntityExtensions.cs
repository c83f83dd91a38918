/*
 * Builds search text by joining an entity's name, display name and description with spaces, using
 * an empty string for each null value.
 */
using UiPath.DataService.Core.Models;

namespace UiPath.Studio.Entities.Models
{
    public static class EntityExtensions
    {
        public static string GetSearchableText(this Entity entity)
        {
            return string.Join(" ", entity?.Name ?? string.Empty, entity?.DisplayName ?? string.Empty, entity?.Description ?? string.Empty);
        }
    }
}
