// Stand-in for the host designer's contracts (project, reloader, output log, service locator,
// project data and localized strings), which no package registry serves. Only the members that
// the module calls are here.
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Threading.Tasks;
using UiPath.Models;
using UiPath.Project.ProjectData;
using UiPath.Studio.Contracts;

namespace UiPath.Project.ProjectData
{
    public interface IEntitiesIdentifier
    {
        string UniqueReference { get; }

        string Namespace { get; }
    }

    public interface IEntitiesStoreData
    {
        string ServiceDocument { get; }

        string UniqueReference { get; }
    }

    /// <summary>
    /// What the project keeps of one installed entities store.
    /// </summary>
    public sealed class ProjectEntitiesStoreData : IEntitiesIdentifier, IEntitiesStoreData
    {
        public string TenantName { get; set; }

        public string Namespace { get; set; }

        public string ServiceDocument { get; set; }

        public string UniqueReference { get; set; }
    }
}

namespace UiPath.Studio.Contracts
{
    public enum TargetFramework
    {
        Net
    }

    public interface IProject
    {
        string Directory { get; }

        string LocalDataDirectory { get; }

        IReadOnlyCollection<ProjectEntitiesStoreData> EntitiesStores { get; }

        TargetFramework TargetFramework { get; }

        /// <summary>
        /// Replaces the store of the same service document, or adds it.
        /// </summary>
        void AddEntitiesStore(ProjectEntitiesStoreData store);

        /// <summary>
        /// Returns the removed store, or null when the project has none for the document.
        /// </summary>
        IEntitiesStoreData RemoveEntitiesStore(string serviceDocument);
    }
}

namespace UiPath.Studio.Contracts.Entities
{
    public interface ILocalEntitiesService
    {
        /// <summary>
        /// The paths of the assemblies that the project's entities need.
        /// </summary>
        IReadOnlyCollection<string> GetAssemblies(IProject project);
    }
}

namespace UiPath.Studio.Contracts.Project
{
    public interface IProjectReloader
    {
        Task SaveDocumentsAsync();

        Task ReloadAsync(bool saveDocuments, bool askUser);
    }
}

namespace UiPath.Studio.Contracts.Logs
{
    public interface IOutputLoggerService
    {
        void Log(LogEventArgs logEvent);
    }
}

namespace UiPath.Studio.Contracts.LocalizationResources
{
    /// <summary>
    /// Localized strings of the host.
    /// </summary>
    public static class strings
    {
        public static string Entities_Attachment => "Attachment";
    }
}

namespace UiPath.Models
{
    public enum LogLevel
    {
        Information,
        Warning,
        Error
    }

    public sealed class LogEventArgs : EventArgs
    {
        public LogEventArgs(DateTime time, string message, LogLevel level)
        {
            Time = time;
            Message = message;
            Level = level;
        }

        public DateTime Time { get; }

        public string Message { get; }

        public LogLevel Level { get; }
    }
}

namespace UiPath.Studio.App.ServiceLocator
{
    public interface IServiceLocator
    {
        void RegisterType<TInterface, TImplementation>()
            where TImplementation : TInterface;

        void RegisterType<TInterface1, TInterface2, TImplementation>()
            where TImplementation : TInterface1, TInterface2;

        void RegisterType<TInterface1, TInterface2, TInterface3, TImplementation>()
            where TImplementation : TInterface1, TInterface2, TInterface3;
    }
}

namespace UiPath.Studio.App.Project
{
    public static class TargetFrameworkExtensions
    {
        /// <summary>
        /// The folder that the project's build output and its referenced assemblies go to: here,
        /// the folder of the running program.
        /// </summary>
        public static string GetTargetBinDirectory(this TargetFramework targetFramework, IFileSystem fileSystem)
        {
            return fileSystem.Path.GetFullPath(AppContext.BaseDirectory);
        }
    }
}
