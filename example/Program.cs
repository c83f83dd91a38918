/*
 * Runs the entities module as a console host. Main takes one project folder. Host.OpenAsync then
 * registers the host services, resolves the installer, subscribes to its install and uninstall
 * events and restores the project's entities. After that, each line read from standard input goes
 * to RunAsync as one command. Every command resolves its services from the one locator, so all
 * registrations happen in the constructor before the first Resolve builds the container. Command
 * results, log entries, reload notices and event lines all go to the single writer passed in.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Stubs;
using UiPath.DataService.Core.Models;
using UiPath.Studio.Contracts.Entities;
using UiPath.Studio.Contracts.Logs;
using UiPath.Studio.Contracts.Project;
using UiPath.Studio.Entities;
using UiPath.Studio.Entities.Models;
using UiPath.Studio.Entities.Services;

namespace Example
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // Exactly one argument, the project folder, is accepted; anything else prints usage
            // and exits with 2, while a normal end returns 0.
            if (args.Length != 1)
            {
                Console.WriteLine("usage: dotnet run --project example -- <project folder>");
                return 2;
            }

            var host = await Host.OpenAsync(args[0], Console.Out);
            string line;
            // Reading stops at end of input, where ReadLine gives null, or at a line that is quit
            // after trimming, so " quit " also ends; every other line, a blank one included, is
            // handed to RunAsync.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                await host.RunAsync(line);
            }

            return 0;
        }
    }

    /// <summary>
    /// Does the host's part: wires the module, opens a project (restoring its entities) and runs
    /// one command a line against the module's registered services.
    /// </summary>
    public sealed class Host
    {
        private const string Usage = "commands: install <entities.json> <Namespace> <Entity>... | uninstall | repair | repair-all | compile | status [<entities.json>] | publish | cleanup | quit";

        private readonly TextWriter _output;

        /// <summary>
        /// The three host services are registered as ready instances before the module's own
        /// registrations. All of this must precede any Resolve, because the locator builds its
        /// container on the first Resolve and registrations made later never reach it. The project
        /// is loaded last, from its folder.
        /// </summary>
        private Host(string projectFolder, TextWriter output)
        {
            _output = output;
            Locator = new ServiceLocator();
            Locator.RegisterInstance<IFileSystem>(new FileSystem());
            Locator.RegisterInstance<IProjectReloader>(new ProjectReloader(output));
            Locator.RegisterInstance<IOutputLoggerService>(new OutputLogger(output));
            ServiceRegistry.Register(Locator);
            ServiceRegistry.RegisterProjectServices(Locator);
            Project = new Project(projectFolder);
        }

        public ServiceLocator Locator { get; }

        public Project Project { get; }

        /// <summary>
        /// The event handlers are attached before Setup and the restore, so any event raised while
        /// opening is already printed. Each handler only writes a line and returns a completed
        /// task.
        /// </summary>
        public static async Task<Host> OpenAsync(string projectFolder, TextWriter output)
        {
            var host = new Host(projectFolder, output);
            var installer = host.Locator.Resolve<IEntitiesInstaller>();
            installer.NewEntityInstalled += (sender, installParams) =>
            {
                output.WriteLine($"event: installed {installParams.Namespace} ({installParams.UniqueReference})");
                return Task.CompletedTask;
            };
            installer.ServiceDocumentUninstalled += (sender, serviceDocument) =>
            {
                output.WriteLine($"event: uninstalled {serviceDocument}");
                return Task.CompletedTask;
            };
            installer.Setup(host.Project.Directory);
            await host.Locator.Resolve<IEntitiesRestoreService>().RestoreAsync(host.Project);
            return host;
        }

        public async Task RunAsync(string line)
        {
            // Empty entries are dropped, so repeated spaces make no empty arguments, but a path
            // containing a space cannot be given. An empty line leaves no arguments;
            // FirstOrDefault then gives null, which falls through to the usage line.
            var args = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var installer = Locator.Resolve<IEntitiesInstaller>();
            var serializer = Locator.Resolve<IEntitiesSerializer>();
            // The matching service document is looked up for every command, whether or not the
            // command uses it; install, uninstall, repair and status pass it on.
            var serviceDocument = installer.GetMatchingServiceDocument(Project);
            switch (args.FirstOrDefault())
            {
                // Install needs an entities file, a namespace and at least one entity name; with
                // fewer arguments this case doesn't match and usage is printed. For install
                // shop.json Shop Customer Order, the context comes from shop.json, the namespace
                // is Shop and the selected names are Customer and Order.
                case "install" when args.Length >= 4:
                    var installParams = new EntitiesInstallParams()
                        .WithContext(ReadContext(args[1]))
                        .WithNamespace(args[2])
                        .WithSelectedEntitiesNames(args.Skip(3).ToArray())
                        .WithServiceDocument(serviceDocument)
                        .WithProject(Project);
                    // The install params saved for the same service document are passed as the
                    // previous install. The reinstall test shows that repeating a selection writes
                    // nothing and causes no reload.
                    var oldInstallParams = await serializer.LoadInstallParamsAsync(Project, serviceDocument);
                    _output.WriteLine($"install: {await installer.InstallAsync(installParams, oldInstallParams)}");
                    break;
                case "uninstall":
                    await installer.UninstallAsync(Project, serviceDocument);
                    break;
                case "repair":
                    await installer.RepairAsync(Project, serviceDocument);
                    break;
                case "repair-all":
                    await installer.RepairAllAsync(Project);
                    break;
                case "compile":
                    // Compile asks the restore service which stores need fixing and installs each
                    // returned set through the project service, printing its result. Going by the
                    // compile test, a store that already has its assembly is not returned, so a
                    // second compile prints nothing.
                    var projectService = Locator.Resolve<IEntitiesInstallerProjectService>();
                    foreach (var projectInstallParams in await Locator.Resolve<IEntitiesRestoreService>().FixProjectEntitiesAsync(Project))
                    {
                        _output.WriteLine($"compile {projectInstallParams.Namespace} ({projectInstallParams.UniqueReference}): {await projectService.InstallAsync(projectInstallParams)}");
                    }
                    break;
                case "status":
                    await StatusAsync(serializer, serviceDocument, args.ElementAtOrDefault(1));
                    break;
                case "publish":
                    // The loop runs over a copy of the store list, so a change to the project's
                    // stores during copying cannot break the enumeration. Each store's assembly is
                    // copied to the project root, then the assembly references, and every
                    // resulting path is printed.
                    foreach (var store in Project.EntitiesStores.ToList())
                    {
                        _output.WriteLine($"published {serializer.CopyAssemblyToProjectRoot(Project, store)}");
                    }
                    foreach (var path in serializer.CopyAssemblyReferencesToProjectRoot(Project))
                    {
                        _output.WriteLine($"published {path}");
                    }
                    break;
                case "cleanup":
                    installer.Cleanup(Project);
                    break;
                default:
                    _output.WriteLine(Usage);
                    break;
            }
        }

        private async Task StatusAsync(IEntitiesSerializer serializer, string serviceDocument, string entitiesFile)
        {
            var loader = Locator.Resolve<ILocalEntitiesLoader>();
            // An empty project only adds this note; the method goes on and still prints the
            // matching service document and the assembly paths.
            if (Project.EntitiesStores.Count == 0)
            {
                _output.WriteLine("no entities store");
            }

            foreach (var store in Project.EntitiesStores.ToList())
            {
                var installParams = await serializer.LoadInstallParamsAsync(Project, store.ServiceDocument);
                _output.WriteLine($"store {store.ServiceDocument} ({store.UniqueReference}), has assembly: {serializer.HasAssembly(Project, installParams)}");
                // The loader may give no store; the null-conditional then prints an empty assembly
                // name, and the entity loop runs over an empty array.
                var entitiesStore = loader.LoadEntitiesStore(Project, store.ServiceDocument);
                _output.WriteLine($"assembly: {entitiesStore?.AssemblyFullyQualifiedName}");
                foreach (var entity in entitiesStore?.GetSelectedEntities() ?? Array.Empty<Entity>())
                {
                    // Each field prints as name: .NET type name, as in Order (Buyer: Customer,
                    // Total: decimal); an entity without fields prints empty parentheses.
                    var fields = (entity.Fields ?? Array.Empty<EntityField>()).Select(f => $"{f.Name}: {f.GetDotNetTypeName()}");
                    _output.WriteLine($"  {entity.Name} ({string.Join(", ", fields)})");
                }
            }

            _output.WriteLine($"matching service document: {serviceDocument}");
            foreach (var path in Locator.Resolve<ILocalEntitiesService>().GetAssemblies(Project))
            {
                _output.WriteLine($"assembly path: {path}");
            }

            // The up-to-date check runs only when status got a second argument: the entities file
            // that the installed entities are compared with.
            if (entitiesFile != null)
            {
                _output.WriteLine($"up to date: {loader.AreLocalEntitiesUpToDate(Project, ReadContext(entitiesFile))}");
            }
        }

        /// <summary>
        /// The file is read once and kept twice in the context, as raw JSON and as its deserialized
        /// container. A missing file throws from File.ReadAllText, and neither RunAsync nor Main
        /// catches it.
        /// </summary>
        private static EntitiesContext ReadContext(string entitiesFile)
        {
            var entitiesJson = File.ReadAllText(entitiesFile);
            return new EntitiesContext
            {
                EntitiesJson = entitiesJson,
                EntitiesContainer = JsonConvert.DeserializeObject<EntitiesContainer>(entitiesJson)
            };
        }
    }
}
