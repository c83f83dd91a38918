/*
 * Combines the store view and the entity identifier with the owning project, a settable unique
 * reference, and conversions to project store data and compiler parameters.
 */
using UiPath.DataService.Core.Models;
using UiPath.Project.ProjectData;
using UiPath.Studio.Contracts;

namespace UiPath.Studio.Entities.Models
{
    public interface IEntitiesInstallParams : IEntitiesStore, IEntitiesIdentifier
    {
        IProject Project { get; }

        string UniqueReference { get; set; }

        ProjectEntitiesStoreData AsProjectEntitiesStoreData();

        IEntitiesCompilerParams GetCompilerParams();
    }
}
