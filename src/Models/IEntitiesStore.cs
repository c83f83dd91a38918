/*
 * Read-only view of a persisted entities store: its URL, service document path, unique reference,
 * assembly name and selected entities.
 */
using System.Collections.Generic;
using UiPath.DataService.Core.Models;

namespace UiPath.Studio.Entities.Models
{
    public interface IEntitiesStore
    {
        string StoreUrl { get; }

        string ServiceDocument { get; }

        string UniqueReference { get; }

        string AssemblyFullyQualifiedName { get; }

        IReadOnlyCollection<Entity> GetSelectedEntities();
    }
}
