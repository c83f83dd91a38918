/*
 * Persists entities install parameters as JSON files under the project directory, and locates,
 * copies and deletes the compiled entities assemblies that belong to them. Loading reads the JSON,
 * reattaches the project and service document, and recomputes the unique reference as a SHA-256
 * hash of the text. It then resolves the assembly through one shared EntitiesPathService. Every
 * method that uses the path service first calls Configure with the project's local data directory.
 * In non-local mode, assembly paths point to temporary copies, which Cleanup and
 * DeleteInstallation remove.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UiPath.DataService.Definition;
using UiPath.Project.ProjectData;
using UiPath.Shared;
using UiPath.Studio.App.Project;
using UiPath.Studio.Contracts;
using UiPath.Studio.Contracts.FileSystem;
using UiPath.Studio.Entities.Models;
using UiPath.Studio.Shared;
using UiPath.Studio.Shared.Utilities;

namespace UiPath.Studio.Entities.Services
{
    public sealed class EntitiesSerializer : IEntitiesSerializer, Contracts.Entities.ILocalEntitiesService, ILocalEntitiesLoader
    {
        private readonly EntitiesPathService _entitiesPathService;
        private readonly System.IO.Abstractions.IFileSystem _fileSystem;
        private readonly IExtendedFileSystemWrapper _fileSystemWrapper;

        public EntitiesSerializer(
            IExtendedFileSystemWrapper fileSystemWrapper,
            System.IO.Abstractions.IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
            _fileSystemWrapper = fileSystemWrapper;
            // This instance is shared by every path-related method here, and each of those methods
            // reconfigures it for the current project before use.
            _entitiesPathService = new EntitiesPathService(_fileSystem);
        }

        public void Setup(string projectDirectory)
        {
            _fileSystem.EnforceDirectory(GetEntitiesStoresFolderPath(projectDirectory));
        }

        public string GetEntitiesStoresFolderPath(string projectDirectory)
        {
            return _fileSystem.Path.Combine(projectDirectory, ".entities");
        }

        public string GetJsonPath(IProject project, string serviceDocument)
        {
            return _fileSystem.Path.Combine(project.Directory, serviceDocument);
        }

        public IReadOnlyCollection<string> GetAssemblies(IProject project)
        {
            if (project == null)
            {
                return new List<string>();
            }

            // Resolves one path per store, skipping stores with no resolvable path. In non-local
            // mode, each resolution also copies that store's assembly to a temp folder.
            var assemblyPaths = project.EntitiesStores
                .Select(o => GetAssemblyPath(project, o))
                .Where(o => !string.IsNullOrEmpty(o))
                .ToList();

            var targetBinDirectory = project.TargetFramework.GetTargetBinDirectory(_fileSystem);
            // Adds the assembly that defines IEntity, under its own file name, from the target
            // framework's bin directory. For example, two resolvable stores give three paths.
            assemblyPaths.Add(Path.Combine(targetBinDirectory, Path.GetFileName(typeof(IEntity).Assembly.Location)));

            return assemblyPaths;
        }

        /// <summary>
        /// Only the project's first store is checked. A missing context, store, service document or
        /// loadable JSON all count as up to date.
        /// </summary>
        public bool AreLocalEntitiesUpToDate(IProject project, IEntitiesContext entitiesContext)
        {
            if (entitiesContext == null)
            {
                return true;
            }

            var store = project?.EntitiesStores?.FirstOrDefault();
            if (store?.ServiceDocument == null)
            {
                return true;
            }

            var installParams = LoadEntitiesStore(project, store.ServiceDocument);
            if (installParams == null)
            {
                return true;
            }

            foreach (var entity in installParams.GetSelectedEntities())
            {
                // A selected entity counts as stale if it was removed from the context or its
                // UpdateTime changed. Entities present only in the context do not affect the
                // result.
                var matchingEntity = entitiesContext.Entities?.FirstOrDefault(o => o.Name == entity.Name && o.UpdateTime == entity.UpdateTime);
                if (matchingEntity == null)
                {
                    return false;
                }
            }

            return true;
        }

        public IEntitiesStore LoadEntitiesStore(IProject project, string serviceDocument)
        {
            return LoadInstallParams(project, serviceDocument);
        }

        public Task<IEntitiesInstallParams> LoadInstallParamsAsync(IProject project, string serviceDocument)
        {
            // Runs the synchronous file read, hashing and assembly lookup on the thread pool.
            return Task.Run(() => LoadInstallParams(project, serviceDocument));
        }

        private IEntitiesInstallParams LoadInstallParams(IProject project, string serviceDocument)
        {
            // A missing project or document returns null instead of throwing, and the catch below
            // also turns any read or parse failure into null.
            if (project == null || string.IsNullOrEmpty(serviceDocument))
            {
                return null;
            }

            try
            {
                var path = GetJsonPath(project, serviceDocument);
                var installParamsJson = _fileSystem.File.ReadAllText(path);
                // The JsonIgnore properties are absent from the file, so the project and the
                // service document passed in are applied again here.
                var installParams = JsonConvert.DeserializeObject<EntitiesInstallParams>(installParamsJson)
                    .WithProject(project)
                    .WithServiceDocument(serviceDocument);
                // Hashing the file text as read reproduces the value SaveJsonAsync computed from
                // the same JSON.
                installParams.UniqueReference = GetUniqueReference(installParamsJson);

                var assemblyPath = GetAssemblyPath(project, installParams);
                if (!string.IsNullOrEmpty(assemblyPath))
                {
                    // The assembly name stays null when the file is missing or unreadable, and the
                    // load still succeeds.
                    installParams.WithAssemblyFullyQualifiedName(GetAssemblyFullyQualifiedName(assemblyPath));
                }
                else
                {
                    Trace.TraceError("LoadInstallParams: null assembly path");
                }

                return installParams;
            }
            catch (Exception e)
            {
                e.Trace();
                return null;
            }
        }

        public async Task SaveEntitiesJson(IEntitiesInstallParams installParams)
        {
            // Throws ArgumentException before anything is written when the parameters or their
            // project are null.
            AssertSaveToStore(installParams);
            await SaveJsonAsync(installParams);
            // The store is registered on the project only after the file is written, and it
            // carries the unique reference SaveJsonAsync has just set.
            installParams.Project.AddEntitiesStore(installParams.AsProjectEntitiesStoreData());
        }

        private static void AssertSaveToStore(IEntitiesInstallParams installParams)
        {
            if (installParams?.Project == null)
            {
                throw new ArgumentException(nameof(installParams));
            }
        }

        public bool HasAssembly(IProject project, IEntitiesInstallParams installParams)
        {
            // Without a unique reference, this returns false without resolving any path.
            if (string.IsNullOrEmpty(installParams?.UniqueReference))
            {
                return false;
            }

            var assemblyPath = GetAssemblyPath(project, installParams);
            return !string.IsNullOrEmpty(assemblyPath) && _fileSystem.File.Exists(assemblyPath);
        }

        public async Task DeleteAsync(IProject project, IEntitiesStoreData store)
        {
            if (store == null)
            {
                return;
            }

            // The assembly folders are removed before the JSON file; a null store is ignored.
            DeleteInstallation(project, store.UniqueReference);
            await DeleteJsonAsync(project, store);
        }

        public void DeleteInstallation(IProject project, string uniqueReference)
        {
            // Delete local assembly folder
            _entitiesPathService.Configure(project.LocalDataDirectory);
            var assemblyFolder = _entitiesPathService.GetAssemblyFolderPath(uniqueReference);
            _fileSystem.TryDeleteFolder(assemblyFolder);

            // In local mode there is no temp copy, so the work ends after the assembly folder is
            // deleted.
            if (_entitiesPathService.IsLocal)
            {
                return;
            }

            // In cloud mode, also delete the temp assembly folder
            var tempAssemblyFolder = _entitiesPathService.GetTempAssemblyFolder(uniqueReference);
            _fileSystem.TryDeleteFolder(tempAssemblyFolder);
        }

        public string CopyAssemblyToProjectRoot(IProject project, ProjectEntitiesStoreData storeData)
        {
            // In non-local mode this is the temp copy, so the file placed in the project root is
            // copied from there.
            var assemblyPath = GetAssemblyPath(project, storeData);

            if (string.IsNullOrEmpty(assemblyPath))
            {
                Trace.TraceError("CopyAssemblyToProjectRoot: null assembly path");
                return null;
            }

            // The target keeps the source file name and sits directly in the project directory.
            // The copy overwrites any existing file.
            var targetPath = _fileSystem.Path.Combine(project.Directory, _fileSystem.Path.GetFileName(assemblyPath));

            _fileSystem.File.Copy(assemblyPath, targetPath, true);

            return targetPath;
        }

        public IReadOnlyCollection<string> CopyAssemblyReferencesToProjectRoot(IProject project)
        {
            // The source file name is the assembly name of IEntity's assembly plus ".dll", taken
            // from the target framework's bin directory; the copy overwrites any existing file.
            var assemblyName = typeof(IEntity).Assembly.GetName().Name;
            var sourcePath = Path.Combine(
                project.TargetFramework.GetTargetBinDirectory(_fileSystem),
                assemblyName + ".dll");

            var targetPath = _fileSystem.Path.Combine(project.Directory, _fileSystem.Path.GetFileName(sourcePath));
            _fileSystem.File.Copy(sourcePath, targetPath, true);

            return new[] { targetPath };
        }

        public void Cleanup(IProject project)
        {
            _entitiesPathService.Configure(project?.LocalDataDirectory);
            // Only non-local mode leaves temp assembly copies to remove. A null project gives an
            // empty store list.
            if (_entitiesPathService.IsLocal)
            {
                return;
            }

            var entityStoresList = project?.EntitiesStores ?? new List<ProjectEntitiesStoreData>();
            foreach (var store in entityStoresList)
            {
                try
                {
                    var tempAssemblyFolder = _entitiesPathService.GetTempAssemblyFolder(store.UniqueReference);
                    if (_fileSystem.Directory.Exists(tempAssemblyFolder))
                    {
                        // Deletion runs in the background without being awaited, trying up to 10
                        // times at 500 ms intervals. The catch below covers only the folder
                        // lookup, not failures inside this task.
                        Task.Run(() =>
                        {
                            const int retryDelayInMs = 500;
                            const int numberOfTries = 10;
                            const bool ignoreExceptions = false;
                            const bool rethrow = true;

                            ExceptionMethods.ExecuteWithRetry(
                                () => _fileSystem.TryDeleteFolder(tempAssemblyFolder),
                                numberOfTries, retryDelayInMs, ignoreExceptions, rethrow);
                        });
                    }
                }
                catch (Exception)
                {
                    // Silence any exception as this is an optional cleanup
                }
            }
        }

        private async Task DeleteJsonAsync(IProject project, IEntitiesStoreData store)
        {
            var path = GetJsonPath(project, store.ServiceDocument);
            // The file system wrapper is told about the edit before the file is deleted, as
            // SaveJsonAsync does before writing.
            await _fileSystemWrapper.BeginEditAsync(path);
            _fileSystem.TryDeleteFile(path);
        }

        private async Task SaveJsonAsync(IEntitiesInstallParams installParams)
        {
            var path = GetJsonPath(installParams.Project, installParams.ServiceDocument);
            // The hash is taken from the indented JSON, so UniqueReference changes when any
            // serialized value changes. It is set even when the write below is skipped.
            var json = JsonConvert.SerializeObject(installParams, Formatting.Indented);
            installParams.UniqueReference = GetUniqueReference(json);

            // An existing file with identical text is left alone, so no edit is signalled and
            // nothing is rewritten. A file that differs only in line endings is rewritten.
            if (_fileSystem.File.Exists(path) && _fileSystem.File.ReadAllText(path) == json)
            {
                return;
            }

            await _fileSystemWrapper.BeginEditAsync(path);
            _fileSystem.EnforcePathDirectory(path);
            _fileSystem.File.WriteAllText(path, json);
        }

        private string GetAssemblyFullyQualifiedName(string assemblyPath)
        {
            try
            {
                if (!_fileSystem.File.Exists(assemblyPath))
                {
                    Trace.TraceInformation($"Could not find entities assembly - {assemblyPath}");

                    return null;
                }

                // Reads only the assembly's identity, its display name with version, culture and
                // public key token, without loading it for execution.
                return AssemblyName.GetAssemblyName(assemblyPath).FullName;
            }
            catch (Exception exception)
            {
                exception.Trace();
            }

            return null;
        }

        private string GetAssemblyPath(IProject project, IEntitiesIdentifier entitiesIdentifier)
        {
            // Configures the shared path service for this project and calls MigrateIfNeeded before
            // resolving the path.
            _entitiesPathService.Configure(project.LocalDataDirectory);
            _entitiesPathService.MigrateIfNeeded(entitiesIdentifier);
            var path = _entitiesPathService.GetAssemblyPath(entitiesIdentifier);
            if (path == null)
            {
                Trace.TraceError("GetAssemblyPath: null assembly path");
                return null;
            }

            if (_entitiesPathService.IsLocal)
            {
                return path;
            }

            // Non-local mode returns a temp copy of the assembly rather than the original path;
            // Cleanup and DeleteInstallation later remove that copy.
            return _entitiesPathService.CopyAssemblyToTemp(entitiesIdentifier);
        }

        private static string GetUniqueReference(string installParamsJson)
        {
            // Line endings are normalized first, so LF and CRLF copies of the same JSON produce
            // the same reference.
            return installParamsJson.ToWindowsLineEndings().ComputeSHA256HashBase64Encoded();
        }
    }
}
