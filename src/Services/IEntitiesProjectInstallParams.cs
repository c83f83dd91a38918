/*
 * Identifies an entities store for project installation, carrying its compiler parameters and the
 * local data directory.
 */
using UiPath.DataService.Core.Models;
using UiPath.Project.ProjectData;

namespace UiPath.Studio.Entities.Services
{
    public interface IEntitiesProjectInstallParams : IEntitiesIdentifier
    {
        IEntitiesCompilerParams CompilerParams { get; }

        string LocalDataDirectory { get; }
    }
}
