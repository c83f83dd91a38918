// Stand-in for what the host designer supplies at run time: its service locator (handing on to
// Autofac), an open project, the project reloader and the output log.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UiPath.Models;
using UiPath.Project.ProjectData;
using UiPath.Studio.App.ServiceLocator;
using UiPath.Studio.Contracts;
using UiPath.Studio.Contracts.Logs;
using UiPath.Studio.Contracts.Project;

namespace Stubs
{
    /// <summary>
    /// One registration is one shared instance behind all of its interfaces. The container is
    /// built on the first Resolve.
    /// </summary>
    public sealed class ServiceLocator : IServiceLocator
    {
        private readonly ContainerBuilder _builder = new ContainerBuilder();
        private IContainer _container;

        public void RegisterType<TInterface, TImplementation>()
            where TImplementation : TInterface
        {
            _builder.RegisterType<TImplementation>().As<TInterface>().SingleInstance();
        }

        public void RegisterType<TInterface1, TInterface2, TImplementation>()
            where TImplementation : TInterface1, TInterface2
        {
            _builder.RegisterType<TImplementation>().As<TInterface1, TInterface2>().SingleInstance();
        }

        public void RegisterType<TInterface1, TInterface2, TInterface3, TImplementation>()
            where TImplementation : TInterface1, TInterface2, TInterface3
        {
            _builder.RegisterType<TImplementation>().As<TInterface1, TInterface2, TInterface3>().SingleInstance();
        }

        public void RegisterInstance<T>(T instance)
            where T : class
        {
            _builder.RegisterInstance(instance).As<T>();
        }

        public T Resolve<T>()
        {
            _container ??= _builder.Build();
            return _container.Resolve<T>();
        }
    }

    /// <summary>
    /// A project on a folder; its entities stores are kept in project.json there.
    /// </summary>
    public sealed class Project : IProject
    {
        private readonly List<ProjectEntitiesStoreData> _entitiesStores = new List<ProjectEntitiesStoreData>();

        public Project(string directory)
        {
            Directory = directory;
            LocalDataDirectory = Path.Combine(directory, ".local");
            if (File.Exists(ProjectFilePath))
            {
                _entitiesStores = JObject.Parse(File.ReadAllText(ProjectFilePath))[nameof(EntitiesStores)]
                    .ToObject<List<ProjectEntitiesStoreData>>();
            }
        }

        public string Directory { get; }

        public string LocalDataDirectory { get; }

        public IReadOnlyCollection<ProjectEntitiesStoreData> EntitiesStores => _entitiesStores;

        public TargetFramework TargetFramework => TargetFramework.Net;

        private string ProjectFilePath => Path.Combine(Directory, "project.json");

        public void AddEntitiesStore(ProjectEntitiesStoreData store)
        {
            var index = _entitiesStores.FindIndex(s => s.ServiceDocument == store.ServiceDocument);
            if (index < 0)
            {
                _entitiesStores.Add(store);
            }
            else
            {
                _entitiesStores[index] = store;
            }

            Save();
        }

        public IEntitiesStoreData RemoveEntitiesStore(string serviceDocument)
        {
            var store = _entitiesStores.FirstOrDefault(s => s.ServiceDocument == serviceDocument);
            if (store != null)
            {
                _entitiesStores.Remove(store);
                Save();
            }

            return store;
        }

        private void Save()
        {
            File.WriteAllText(ProjectFilePath, JsonConvert.SerializeObject(new { EntitiesStores = _entitiesStores }, Formatting.Indented));
        }
    }

    /// <summary>
    /// Has no documents to save; a reload prints one line.
    /// </summary>
    public sealed class ProjectReloader : IProjectReloader
    {
        private readonly TextWriter _output;

        public ProjectReloader(TextWriter output)
        {
            _output = output;
        }

        public Task SaveDocumentsAsync()
        {
            return Task.CompletedTask;
        }

        public Task ReloadAsync(bool saveDocuments, bool askUser)
        {
            _output.WriteLine("project reloaded");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Prints each entry with its level.
    /// </summary>
    public sealed class OutputLogger : IOutputLoggerService
    {
        private readonly TextWriter _output;

        public OutputLogger(TextWriter output)
        {
            _output = output;
        }

        public void Log(LogEventArgs logEvent)
        {
            _output.WriteLine($"[{logEvent.Level}] {logEvent.Message}");
        }
    }
}
