/*
 * Compiles entities for a project and saves the resulting assembly, reporting success as a
 * boolean.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UiPath.DataService.Core.Services;
using UiPath.Studio.Entities.Services.Interfaces;

namespace UiPath.Studio.Entities.Services
{
     public sealed class EntitiesInstallerProjectService : IEntitiesInstallerProjectService
     {
          /// <summary>
          /// The factory is invoked on each install, so a compiler is obtained per call rather than
          /// held by this service.
          /// </summary>
          private readonly Func<IEntitiesCompiler> _compiler;
          private readonly IEntitiesAssemblyService _assemblyService;
          public EntitiesInstallerProjectService(Func<IEntitiesCompiler> compiler, IEntitiesAssemblyService assemblyService)
          {
               _compiler = compiler;
               _assemblyService = assemblyService;
          }

          public async Task<bool> InstallAsync(IEntitiesProjectInstallParams installParams, CancellationToken ct = default)
          {
               var assemblyBytes = await _compiler().CompileAsync(installParams.CompilerParams);

               // Cancellation is checked only after compiling finishes. A cancelled compile, or a
               // failed one that returns null bytes, returns false and nothing is saved.
               if (ct.IsCancellationRequested)
               {
                    return false;
               }

               if (assemblyBytes == null)
               {
                    return false;
               }
               // Returns true even when the assembly service skips writing because the file
               // already exists or the path is null.
               await _assemblyService.SaveEntitiesAssembly(installParams, assemblyBytes);
               return true;
          }
     }
}
