/*
 * Reads and writes entities install parameters as project JSON files and manages the compiled
 * entities assemblies tied to them. DeleteAsync removes both a store's assembly installation and
 * its JSON. DeleteInstallation removes only the assembly folders found by unique reference. The
 * copy methods place assemblies in the project root and return their paths.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UiPath.Project.ProjectData;
using UiPath.Studio.Contracts;
using UiPath.Studio.Entities.Models;

namespace UiPath.Studio.Entities.Services
{
    public interface IEntitiesSerializer
    {
        void Setup(string projectDirectory);

        Task SaveEntitiesJson(IEntitiesInstallParams installParams);

        Task<IEntitiesInstallParams> LoadInstallParamsAsync(IProject project, string serviceDocument);

        Task DeleteAsync(IProject project, IEntitiesStoreData store);

        void DeleteInstallation(IProject project, string uniqueReference);

        bool HasAssembly(IProject project, IEntitiesInstallParams installParams);

        string CopyAssemblyToProjectRoot(IProject project, ProjectEntitiesStoreData storeData);

        IReadOnlyCollection<string> CopyAssemblyReferencesToProjectRoot(IProject project);

        void Cleanup(IProject project);
    }
}
