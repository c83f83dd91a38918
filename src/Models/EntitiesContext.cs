/*
 * Mutable IEntitiesContext that holds store connection details, the raw entities JSON and a parsed
 * EntitiesContainer.
 */
using System.Collections.Generic;
using UiPath.DataService.Core.Models;

namespace UiPath.Studio.Entities.Models
{
    public sealed class EntitiesContext : IEntitiesContext
    {
        public bool IsCloudStoreUrl { get; set; }

        public string StoreUrl { get; set; }

        public string TenantName { get; set; }

        public EntitiesContainer EntitiesContainer { get; set; }

        /// <summary>
        /// Both collections are null, not empty, while EntitiesContainer is unset.
        /// </summary>
        public IReadOnlyCollection<Entity> Entities => EntitiesContainer?.Entities;
        public IReadOnlyCollection<ChoiceSet> ChoiceSets => EntitiesContainer?.ChoiceSets;

        public string EntitiesJson { get; set; }
    }
}
