/*
 * Installs, uninstalls and repairs a project's entities stores, and raises async events when
 * install parameters are installed or a service document is uninstalled. InstallAsync takes the
 * previous parameters alongside the new ones and reports success as a bool. RepairAllAsync can
 * skip the reload step, and the long-running operations accept a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using UiPath.Shared;
using UiPath.Studio.Contracts;
using UiPath.Studio.Entities.Models;

namespace UiPath.Studio.Entities.Services
{
    public interface IEntitiesInstaller
    {
        event AsyncEventHandler<IEntitiesInstallParams> NewEntityInstalled;
        event AsyncEventHandler<string> ServiceDocumentUninstalled;

        void Setup(string projectDirectory);

        string GetMatchingServiceDocument(IProject project);

        Task<bool> InstallAsync(IEntitiesInstallParams installParams, IEntitiesInstallParams oldInstallParams, CancellationToken ct = default);

        Task UninstallAsync(IProject project, string serviceDocument);

        Task RepairAsync(IProject project, string serviceDocument, CancellationToken ct = default);

        Task RepairAllAsync(IProject project, bool skipReload = false, CancellationToken ct = default);

        void Cleanup(IProject project);
    }
}
