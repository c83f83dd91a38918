/*
 * Installs entities from project install parameters, reports success as a bool and accepts a
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace UiPath.Studio.Entities.Services
{
    public interface IEntitiesInstallerProjectService
    {
        Task<bool> InstallAsync(IEntitiesProjectInstallParams installParams, CancellationToken ct = default);
    }
}
