/*
 * Installs, repairs, restores and uninstalls the entity stores of a Studio project. Each store's
 * install params are loaded through the serializer. A store needs fixing when its params load but
 * no assembly exists; fixing re-registers the store on the project and returns those params.
 * Installing saves the entities JSON, hands compile-and-save to the installer project service and
 * raises NewEntityInstalled on success. InstallAsync, UninstallAsync and RepairAllAsync first save
 * open documents through the project reloader and may reload the project afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UiPath.Studio.Contracts;
using UiPath.Studio.Entities.Models;
using UiPath.Shared;
using UiPath.Studio.Contracts.Project;

namespace UiPath.Studio.Entities.Services
{
    public sealed class EntitiesInstaller : IEntitiesInstaller, IEntitiesRestoreService
    {
        private readonly IEntitiesSerializer _entitiesSerializer;
        private readonly IEntitiesInstallerProjectService _entitiesProjectService;
        private readonly IProjectReloader _projectReloader;

        /// <summary>
        /// Raised after each successful compile-and-save, including each store handled during
        /// restore and repair.
        /// </summary>
        public event AsyncEventHandler<IEntitiesInstallParams> NewEntityInstalled;

        /// <summary>
        /// Raised with the service document after its store has been removed from the project, the
        /// project reloaded and the store's files deleted.
        /// </summary>
        public event AsyncEventHandler<string> ServiceDocumentUninstalled;
        
        public EntitiesInstaller(IEntitiesSerializer entitiesSerializer, IEntitiesInstallerProjectService entitiesProjectService, IProjectReloader projectReloader)
        {
            _entitiesSerializer = entitiesSerializer;
            _entitiesProjectService = entitiesProjectService;
            _projectReloader = projectReloader;
        }

        public void Setup(string projectDirectory)
        {
            _entitiesSerializer.Setup(projectDirectory);
        }

        /// <summary>
        /// Returns project-level install params only for stores whose assembly is missing; every
        /// store whose params load is re-added to the project along the way.
        /// </summary>
        public async Task<IReadOnlyCollection<IEntitiesProjectInstallParams>> FixProjectEntitiesAsync(IProject project)
        {
            var entities = await FixEntitiesAsync(project);
            return entities.Select(CreateProjectInstallArgs).ToList();
        }

        public string GetMatchingServiceDocument(IProject project)
        {
            // Only the first store is looked at; the result is null when the project, its store
            // list or that store is null, or when the list is empty.
            return project?.EntitiesStores?.FirstOrDefault()?.ServiceDocument;
        }

        public async Task<bool> InstallAsync(IEntitiesInstallParams installParams, IEntitiesInstallParams oldInstallParams, CancellationToken ct = default)
        {
            // Open documents are saved before installing, because the project may be reloaded
            // further down.
            await _projectReloader.SaveDocumentsAsync();

            // Whether an assembly exists for the old params is captured before the new install
            // writes any files.
            var hasAssembly = _entitiesSerializer.HasAssembly(installParams.Project, oldInstallParams);

            if (!await InstallAsync(installParams, ct))
            {
                return false;
            }

            ct.ThrowIfCancellationRequested();

            var oldUniqueReference = oldInstallParams?.UniqueReference;

            // The reload happens when there was no prior assembly or the unique reference changed.
            // Example: old "A", new "A" with an assembly present skips the reload and keeps the
            // files; old "A", new "B" reloads and then deletes A's installation.
            if (!hasAssembly || oldUniqueReference != installParams.UniqueReference)
            {
                await _projectReloader.ReloadAsync(true, false);
                // Old installation files are deleted only after the reload; a null or empty old
                // reference deletes nothing.
                Cleanup(installParams.Project, oldUniqueReference);
            }

            return true;
        }

        public async Task UninstallAsync(IProject project, string serviceDocument)
        {
            if (project == null)
            {
                return;
            }

            await _projectReloader.SaveDocumentsAsync();
            // The store is removed from the project model first, the project is reloaded, and only
            // then are its files deleted; the returned store tells the serializer what to delete.
            var store = project.RemoveEntitiesStore(serviceDocument);
            await _projectReloader.ReloadAsync(true, false);
            await _entitiesSerializer.DeleteAsync(project, store);

            await AsyncEventInvoker.SafeInvokeAsync(ServiceDocumentUninstalled, this, serviceDocument);
        }

        /// <summary>
        /// Unlike RepairAllAsync, this neither saves documents nor reloads the project.
        /// </summary>
        public async Task RestoreAsync(IProject project, CancellationToken ct = default)
        {
            await FixBrokenInstallationAsync(project, ct);
        }

        public async Task RepairAsync(IProject project, string serviceDocument, CancellationToken ct = default)
        {
            // Null means the store has no params or already has an assembly; in both cases nothing
            // is installed.
            var installParams = await FixEntitiesAsync(project, serviceDocument);

            if (installParams == null)
            {
                return;
            }

            ct.ThrowIfCancellationRequested();

            // With null old params, the reload condition holds for any non-null unique reference,
            // and Cleanup deletes nothing.
            await InstallAsync(installParams, null, ct);
        }

        public async Task RepairAllAsync(IProject project, bool skipReload = false, CancellationToken ct = default)
        {
            await _projectReloader.SaveDocumentsAsync();

            // The project is reloaded only when at least one store was missing its assembly;
            // skipReload lets the caller defer the reload.
            if (await FixBrokenInstallationAsync(project, ct))
            {
                if (!skipReload)
                {
                    await _projectReloader.ReloadAsync(true, false);
                }
            }
        }

        public void Cleanup(IProject project)
        {
            _entitiesSerializer.Cleanup(project);
        }

        #region Private Methods

        /// <summary>
        /// Returns true when any store needed reinstalling, whether or not each install succeeded;
        /// a null project or a project with no broken stores returns false.
        /// </summary>
        private async Task<bool> FixBrokenInstallationAsync(IProject project, CancellationToken ct)
        {
            if (project == null)
            {
                return false;
            }

            var entities = await FixEntitiesAsync(project);

            if (entities.Count == 0)
            {
                return false;
            }

            var installed = await FixEntitiesAsync(project);

            foreach (var install in installed)
            {
                ct.ThrowIfCancellationRequested();
                // Per-store install results are ignored; cancellation is checked before each
                // store.
                await InstallAsync(install, ct);
            }

            return true;
        }

        private async Task<IReadOnlyCollection<IEntitiesInstallParams>> FixEntitiesAsync(IProject project)
        {
            if (project == null)
            {
                return Array.Empty<IEntitiesInstallParams>();
            }

            var result = new List<IEntitiesInstallParams>();

            // ToList copies the store list, because the per-store fix calls AddEntitiesStore on
            // the same project while the loop runs.
            foreach (var store in project.EntitiesStores.ToList())
            {
                var storeFix = await FixEntitiesAsync(project, store.ServiceDocument);

                if (storeFix != null)
                {
                    result.Add(storeFix);
                }
            }

            return result;
        }

        private async Task<IEntitiesInstallParams> FixEntitiesAsync(IProject project, string serviceDocument)
        {
            var installParams = await _entitiesSerializer.LoadInstallParamsAsync(project, serviceDocument);

            if (installParams == null)
            {
                return null;
            }

            // The store is added back to the project before the assembly check, so even a healthy
            // store is re-registered.
            project.AddEntitiesStore(installParams.AsProjectEntitiesStoreData());

            if (_entitiesSerializer.HasAssembly(project, installParams))
            {
                return null;
            }

            return installParams;
        }

        private async Task<bool> InstallAsync(IEntitiesInstallParams installParams, CancellationToken ct = default)
        {
            // A missing project stops the install before any file is written.
            if (installParams.Project == null)
            {
                return false;
            }
            // The JSON is written before compiling, so it stays on disk even if compilation fails.
            await _entitiesSerializer.SaveEntitiesJson(installParams);
            ct.ThrowIfCancellationRequested();

            var projectInstallArgs = CreateProjectInstallArgs(installParams);

            if (!await _entitiesProjectService.InstallAsync(projectInstallArgs, ct))
            {
                return false;
            }

            await AsyncEventInvoker.SafeInvokeAsync(NewEntityInstalled, this, installParams);
            return true;
        }

        private static IEntitiesProjectInstallParams CreateProjectInstallArgs(IEntitiesInstallParams installParams)
        {
            // LocalDataDirectory is taken from the project and decides where the assembly service
            // writes the compiled assembly.
            return new EntitiesProjectInstallParams
            {
                CompilerParams = installParams.GetCompilerParams(),
                UniqueReference = installParams.UniqueReference,
                LocalDataDirectory = installParams.Project.LocalDataDirectory
            };
        }

        private void Cleanup(IProject project, string oldUniqueReference)
        {
            if (!string.IsNullOrEmpty(oldUniqueReference))
            {
                _entitiesSerializer.DeleteInstallation(project, oldUniqueReference);
            }
        }

        #endregion
    }
}
