/*
 * Writes a compiled entities assembly to disk, at most once per target path. SaveEntitiesAssembly
 * rejects a null or empty byte array. It then points its own EntitiesPathService at the project's
 * local data directory, asks it for the target path and writes the bytes there. An existing file
 * at that path is left untouched, so a later save with different bytes for the same reference and
 * namespace does not replace it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Abstractions;
using System.Threading.Tasks;
using UiPath.Studio.Contracts;
using UiPath.Studio.Entities.Services.Interfaces;
using UiPath.Studio.Shared;

namespace UiPath.Studio.Entities.Services
{
    public sealed class EntitiesAssemblyService : IEntitiesAssemblyService
    {
        private readonly EntitiesPathService _entitiesPathService;
        private readonly IFileSystem _fileSystem;

        public EntitiesAssemblyService(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
            _entitiesPathService = new EntitiesPathService(_fileSystem);
        }

        public async Task SaveEntitiesAssembly(IEntitiesProjectInstallParams installParams, byte[] assemblyBytes)
        {
            AssertSaveAssembly(assemblyBytes);
            await SaveAssemblyInternal(installParams, assemblyBytes);
        }

        private static void AssertSaveAssembly(byte[] assemblyBytes)
        {
            if (assemblyBytes == null || assemblyBytes.Length == 0)
            {
                throw new ArgumentException(nameof(assemblyBytes));
            }
        }

        private async Task SaveAssemblyInternal(IEntitiesProjectInstallParams installParams, byte[] assemblyBytes)
        {
            // Configure must run before GetAssemblyPath, because the path is built under the
            // configured local data folder; the path service is reconfigured on every save.
            _entitiesPathService.Configure(installParams.LocalDataDirectory);
            var filePath = _entitiesPathService.GetAssemblyPath(installParams);

            if (filePath == null)
            {
                // Trace error silently ignored
                // Compilation errors will be handled
                Trace.TraceError("SaveAssemblyInternal: null assembly path");
                return;
            }

            if (_fileSystem.File.Exists(filePath))
            {
                return;
            }

            // Creates the missing parent directory so that FileStream.Create has somewhere to
            // write.
            _fileSystem.EnforcePathDirectory(filePath);

            using (var stream = _fileSystem.FileStream.Create(filePath, FileMode.Create))
            {
                await stream.WriteAsync(assemblyBytes, 0, assemblyBytes.Length);
                stream.Flush();
            }
        }
    }
}
