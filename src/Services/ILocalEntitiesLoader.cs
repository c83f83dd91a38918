/*
 * Reads local entities data: it loads a store from its service document, checks the selected
 * entities against a context's update times, and builds the paths of the stores folder and the
 * JSON files.
 */
using UiPath.Studio.Contracts;
using UiPath.Studio.Entities.Models;

namespace UiPath.Studio.Entities.Services
{
    public interface ILocalEntitiesLoader
    {
        IEntitiesStore LoadEntitiesStore(IProject project, string serviceDocument);

        bool AreLocalEntitiesUpToDate(IProject project, IEntitiesContext entitiesContext);

        string GetEntitiesStoresFolderPath(string projectDirectory);

        string GetJsonPath(IProject project, string serviceDocument);
    }
}
