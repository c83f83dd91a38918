/*
 * Saves compiled entities assembly bytes for the given project install parameters.
 */
using System.Threading.Tasks;

namespace UiPath.Studio.Entities.Services.Interfaces
{
    public interface IEntitiesAssemblyService
    {
        Task SaveEntitiesAssembly(IEntitiesProjectInstallParams installParams, byte[] assemblyBytes);
    }
}
