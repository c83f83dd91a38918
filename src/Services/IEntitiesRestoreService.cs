/*
 * Restores a project's entities and fixes its entity setup, returning the resulting project
 * install parameters.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UiPath.Studio.Contracts;

namespace UiPath.Studio.Entities.Services
{
    public interface IEntitiesRestoreService
    {
        Task RestoreAsync(IProject project, CancellationToken ct = default);

        Task<IReadOnlyCollection<IEntitiesProjectInstallParams>> FixProjectEntitiesAsync(IProject project);
    }
}
