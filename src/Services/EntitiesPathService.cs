/*
 * Builds the file locations of compiled entities assemblies and copies or moves those files. The
 * installed assembly lives at <local data>/.entities/<reference letters and
 * digits>/DataService.<namespace>.dll. A copy may be made in the same folder shape under the
 * system temp path's UiPath/.entities. Configure must run first, since every path under the local
 * data folder depends on it. MigrateIfNeeded moves an assembly from the flat layout, <local
 * data>/.entities/<folder name>.dll, into its per-reference folder.
 */
using UiPath.Project.ProjectData;
using UiPath.Shared;
using System;
using System.Diagnostics;
using System.IO.Abstractions;
using System.Linq;
using UiPath.Studio.Shared;

namespace UiPath.Studio.Entities.Services
{
    public sealed class EntitiesPathService
    {
        private const string DllExtension = ".dll";
        private const string EntitiesAssemblyNamePrefix = "DataService.";
        private const string UiPathTempFolderName = "UiPath";

        private string _localDataFolder;
        private readonly IFileSystem _fileSystem;

        public EntitiesPathService(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        public void Configure(string localDataFolder)
        {
            _localDataFolder = localDataFolder;
            // IsLocal is set only by Configure and stays false until Configure runs.
            IsLocal = _fileSystem.IsPathRemote(_localDataFolder) == false;
        }

        public bool IsLocal { get; private set; }

        public void MigrateIfNeeded(IEntitiesIdentifier entitiesIdentifier)
        {
            // A null identifier or an empty reference yields no old path, so the method returns at
            // once.
            var oldAssemblyPath = GetOldAssemblyPath(entitiesIdentifier?.UniqueReference);

            if (string.IsNullOrEmpty(oldAssemblyPath) || !_fileSystem.File.Exists(oldAssemblyPath))
            {
                return;
            }

            // Copy
            var assemblyPath = GetAssemblyPath(entitiesIdentifier);

            if (assemblyPath == null)
            {
                // Trace error silently ignored
                // Compilation errors will be handled
                Trace.TraceError("MigrateIfNeeded: null assembly path");
                return;
            }

            try
            {
                // Copy does not overwrite. If a new assembly is already there the copy throws and
                // is traced, and the old file is deleted anyway; any other failure keeps it.
                _fileSystem.File.Copy(oldAssemblyPath, assemblyPath, false);
            }
            catch (Exception ex)
            {
                ex.Trace();
                if (!_fileSystem.File.Exists(assemblyPath))
                {
                    return;
                }
            }

            // Delete old
            try
            {
                _fileSystem.File.Delete(oldAssemblyPath);
            }
            catch (Exception ex)
            {
                ex.Trace();
            }
        }

        private string GetOldAssemblyPath(string uniqueReference)
        {
            if (string.IsNullOrEmpty(uniqueReference))
            {
                return null;
            }

            return _fileSystem.Path.Combine(
                GetRootFolder(_localDataFolder),
                GetAssemblyFolderName(uniqueReference) + DllExtension);
        }

        public string GetAssemblyPath(IEntitiesIdentifier entitiesIdentifier)
        {
            if (entitiesIdentifier == null)
            {
                return null;
            }
            // Example: reference "ab-12" and namespace "Sales" under local data folder D give
            // D/.entities/ab12/DataService.Sales.dll.
            var folderPath = GetAssemblyFolderPath(entitiesIdentifier.UniqueReference);
            if (folderPath == null)
            {
                return null;
            }

            return _fileSystem.Path.Combine(folderPath, GetFileName(entitiesIdentifier.Namespace));
        }

        public string GetAssemblyFolderPath(string uniqueReference)
        {
            if (string.IsNullOrEmpty(uniqueReference))
            {
                return null;
            }

            var assemblyFolder = _fileSystem.Path.Combine(
                GetRootFolder(_localDataFolder),
                GetAssemblyFolderName(uniqueReference));

            // EnforceDirectory is called on the folder before its path is returned, so every
            // caller of GetAssemblyPath triggers it too, even if nothing is written.
            _fileSystem.EnforceDirectory(assemblyFolder);

            return assemblyFolder;
        }

        public string CopyAssemblyToTemp(IEntitiesIdentifier entitiesIdentifier)
        {
            var assemblyPath = GetAssemblyPath(entitiesIdentifier);

            if (assemblyPath == null)
            {
                // Trace error silently ignored
                // Compilation errors will be handled
                Trace.TraceError("CopyAssemblyToTemp: null assembly path");
                return null;
            }

            // A missing assembly returns its installed path rather than null; null is returned
            // only when no path can be built.
            if (!_fileSystem.File.Exists(assemblyPath))
            {
                return assemblyPath;
            }

            try
            {
                var tempFolder = GetTempAssemblyFolder(entitiesIdentifier.UniqueReference);
                var tempAssembly = _fileSystem.Path.Combine(tempFolder, GetFileName(entitiesIdentifier.Namespace));

                // An existing temp copy is reused as it is, even if the installed assembly has
                // changed since the copy was made.
                if (_fileSystem.File.Exists(tempAssembly))
                {
                    return tempAssembly;
                }

                _fileSystem.EnforceDirectory(tempFolder);

                var bytes = _fileSystem.File.ReadAllBytes(assemblyPath);
                _fileSystem.File.WriteAllBytes(tempAssembly, bytes);

                return tempAssembly;
            }
            catch (Exception ex)
            {
                ex.Trace();

                // Any failure while copying falls back to the installed path.
                return assemblyPath;
            }
        }

        public string GetTempAssemblyFolder(string uniqueReference)
        {
            return _fileSystem.Path.Combine(GetTempRootFolder(), GetAssemblyFolderName(uniqueReference));
        }

        private static string GetAssemblyFolderName(string uniqueReference)
        {
            // Keeps only letters and digits, so "a1-b2_c" maps to "a1b2c"; references that differ
            // only in other characters share one folder.
            return new string(uniqueReference.Where(ch => char.IsLetterOrDigit(ch)).ToArray());
        }

        private static string GetFileName(string entitiesNamespace)
        {
            return EntitiesAssemblyNamePrefix + entitiesNamespace + DllExtension;
        }

        private string GetRootFolder(string localDataFolder)
        {
            return _fileSystem.Path.Combine(localDataFolder, ".entities");
        }

        private string GetTempRootFolder()
        {
            // The temp root does not depend on the configured local data folder.
            return _fileSystem.Path.Combine(
                _fileSystem.Path.GetTempPath(),
                UiPathTempFolderName,
                ".entities");
        }
    }
}
