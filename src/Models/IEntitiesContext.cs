/*
 * Read-only view of an entities source: whether its store URL is a cloud URL, the URL itself, the
 * tenant, entities, choice sets and raw JSON.
 */
using System.Collections.Generic;
using UiPath.DataService.Core.Models;

namespace UiPath.Studio.Entities.Models
{
    public interface IEntitiesContext
    {
        bool IsCloudStoreUrl { get; }

        string StoreUrl { get; }

        string TenantName { get; }

        IReadOnlyCollection<Entity> Entities { get; }

        IReadOnlyCollection<ChoiceSet> ChoiceSets { get; }

        string EntitiesJson { get; }
    }
}
