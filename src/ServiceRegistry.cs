/*
 * Registers the entities services with a service locator in two groups. Register maps the
 * file-system wrapper, the serializer and the installer. RegisterProjectServices maps the
 * compiler, its logger, the assembly service and the installer project service.
 */
using UiPath.Studio.Contracts;
using UiPath.Studio.Contracts.Entities;
using UiPath.Studio.App.ServiceLocator;
using UiPath.Studio.Entities.Services;
using UiPath.DataService.Core.Services;
using UiPath.Studio.Entities.Services.Interfaces;

namespace UiPath.Studio.Entities
{
    public static class ServiceRegistry
    {
        public static void Register(IServiceLocator serviceLocator)
        {
            serviceLocator.RegisterType<IExtendedFileSystemWrapper, ExtendedFileSystemWrapper>();
            // EntitiesSerializer is registered under three interfaces, so it is what callers get
            // for serializing, for the local entities service and for loading.
            serviceLocator.RegisterType<IEntitiesSerializer, ILocalEntitiesService, ILocalEntitiesLoader, EntitiesSerializer>();
            serviceLocator.RegisterType<IEntitiesInstaller, IEntitiesRestoreService, EntitiesInstaller>();
        }

        public static void RegisterProjectServices(IServiceLocator serviceLocator)
        {
            serviceLocator.RegisterType<IEntitiesCompiler, EntitiesCompiler>();
            serviceLocator.RegisterType<IEntitiesCompilerLogger, EntitiesCompilerLogger>();
            serviceLocator.RegisterType<IEntitiesAssemblyService, EntitiesAssemblyService>();
            serviceLocator.RegisterType<IEntitiesInstallerProjectService, EntitiesInstallerProjectService>();
        }
    }
}
