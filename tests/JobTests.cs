/*
 * Runs each job of the module end to end through a TestProject helper, which exposes a Host on a
 * project folder and returns what a command prints. Each test checks that output and what the job
 * left on disk: project.json, the store JSON and the assembly folders. Most tests install first.
 * Then they uninstall, repair, compile, publish or query status, or change files behind the
 * module's back, such as deleting an assembly or moving it into a flat layout, and check how the
 * next command reacts. The output lines checked come from the example's event handlers, the
 * reloader and the output logger.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UiPath.DataService.Core.Services;
using UiPath.Studio.Contracts.Entities;
using UiPath.Studio.Entities.Services;
using UiPath.Studio.Entities.Services.Interfaces;
using Xunit;

namespace Entities.Tests
{
    /// <summary>
    /// One test a job of the module, started as the example starts it.
    /// </summary>
    public sealed class JobTests
    {
        /// <summary>
        /// The Same checks show that one instance serves the serializer, the local entities service
        /// and the loader, and another serves the installer and the restore service. State held
        /// through one of these interfaces is therefore seen through the others.
        /// </summary>
        [Fact]
        public async Task Opening_a_project_resolves_every_registered_service()
        {
            using var project = await new TestProject().OpenAsync();
            var locator = project.Host.Locator;

            Assert.Same(locator.Resolve<IEntitiesSerializer>(), locator.Resolve<ILocalEntitiesService>());
            Assert.Same(locator.Resolve<IEntitiesSerializer>(), locator.Resolve<ILocalEntitiesLoader>());
            Assert.Same(locator.Resolve<IEntitiesInstaller>(), locator.Resolve<IEntitiesRestoreService>());
            Assert.NotNull(locator.Resolve<IExtendedFileSystemWrapper>());
            Assert.NotNull(locator.Resolve<IEntitiesCompiler>());
            Assert.NotNull(locator.Resolve<IEntitiesAssemblyService>());
            Assert.NotNull(locator.Resolve<IEntitiesInstallerProjectService>());
            // A fresh project has no stores, so status reports that instead of any store line.
            Assert.Contains("no entities store", await project.RunAsync("status"));
        }

        [Fact]
        public async Task Install_writes_the_store_registers_it_compiles_and_reloads_once()
        {
            using var project = await new TestProject().OpenAsync();

            var output = await project.InstallAsync();

            // One install must raise exactly one installed event and one reload. It must also
            // record a single store in project.json, whose service document is
            // .entities/EntitiesStore.json.
            Assert.Contains("install: True", output);
            Assert.Equal(1, TestProject.Count(output, "event: installed Shop"));
            Assert.Equal(1, TestProject.Count(output, "project reloaded"));
            Assert.True(File.Exists(project.StoreJson));
            var store = JObject.Parse(File.ReadAllText(Path.Combine(project.Folder, "project.json")))["EntitiesStores"].Single();
            Assert.Equal(".entities/EntitiesStore.json", (string)store["ServiceDocument"]);
            var dll = Path.Combine(project.AssemblyFolders.Single(), "DataService.Shop.dll");
            // A collectible load context keeps the generated assembly out of the test process's
            // default context and lets Unload release it at the end.
            var context = new AssemblyLoadContext(null, true);
            var types = context.LoadFromAssemblyPath(dll).GetTypes();
            Assert.Equal(new[] { "Shop.Customer", "Shop.Order" }, types.Select(t => t.FullName).OrderBy(n => n));
            // Order's Buyer field references Customer. Customer is also selected, so the compiler
            // types the property as the generated Shop.Customer class instead of a Guid.
            var buyer = types.Single(t => t.Name == "Order").GetProperty("Buyer");
            Assert.Equal("Shop.Customer", buyer.PropertyType.FullName);
            context.Unload();
        }

        [Fact]
        public async Task Reinstall_with_another_selection_replaces_the_old_install_and_the_same_selection_changes_nothing()
        {
            using var project = await new TestProject().OpenAsync();
            await project.InstallAsync();
            var oldFolder = project.AssemblyFolders.Single();

            // Selecting only Customer differs from the first install, so the module reloads, and
            // the single assembly folder is a new one that replaces the old.
            var output = await project.InstallAsync(entities: "Customer");

            Assert.Contains("project reloaded", output);
            var newFolder = project.AssemblyFolders.Single();
            Assert.NotEqual(oldFolder, newFolder);
            var written = File.GetLastWriteTimeUtc(project.StoreJson);

            // Repeating the same selection still succeeds. It must not reload, rewrite the store
            // JSON (its last write time stays the same) or replace the assembly folder.
            output = await project.InstallAsync(entities: "Customer");

            Assert.Contains("install: True", output);
            Assert.DoesNotContain("project reloaded", output);
            Assert.Equal(written, File.GetLastWriteTimeUtc(project.StoreJson));
            Assert.Equal(newFolder, project.AssemblyFolders.Single());
        }

        [Fact]
        public async Task Compile_errors_go_to_the_output_log_and_no_assembly_is_written()
        {
            using var project = await new TestProject().OpenAsync();

            // Bad!Name is not a valid C# namespace, so compiling the generated code fails. The
            // compiler's errors reach the output log as [Error] lines, install reports False, no
            // event fires and no dll is left anywhere under the project folder.
            var output = await project.InstallAsync("Bad!Name", "Customer");

            Assert.Contains("[Error]", output);
            Assert.Contains("install: False", output);
            Assert.DoesNotContain("event: installed", output);
            Assert.Empty(Directory.GetFiles(project.Folder, "*.dll", SearchOption.AllDirectories));
        }

        [Fact]
        public async Task Uninstall_removes_the_store_its_json_and_its_assembly_folder()
        {
            using var project = await new TestProject().OpenAsync();
            await project.InstallAsync();

            // Uninstall must report the service document in its event and remove the project's
            // store entry, the store JSON and the assembly folder.
            var output = await project.RunAsync("uninstall");

            Assert.Contains("event: uninstalled .entities/EntitiesStore.json", output);
            Assert.Empty(project.Host.Project.EntitiesStores);
            Assert.False(File.Exists(project.StoreJson));
            Assert.Empty(project.AssemblyFolders);
        }

        /// <summary>
        /// Runs once per command. Each run must rebuild the assembly that
        /// InstallWithoutAssemblyAsync left missing, with exactly one install event and a reload.
        /// </summary>
        [Theory]
        [InlineData("repair")]
        [InlineData("repair-all")]
        public async Task Repair_rebuilds_a_missing_assembly(string command)
        {
            using var project = await new TestProject().OpenAsync();
            var dll = await project.InstallWithoutAssemblyAsync();

            var output = await project.RunAsync(command);

            Assert.Equal(1, TestProject.Count(output, "event: installed Shop"));
            Assert.Contains("project reloaded", output);
            Assert.True(File.Exists(dll));
        }

        [Fact]
        public async Task Opening_a_project_restores_a_missing_assembly()
        {
            using var project = await new TestProject().OpenAsync();
            var dll = await project.InstallWithoutAssemblyAsync();

            // Opening the project again runs the restore, which must rebuild the missing assembly
            // without any command.
            await project.OpenAsync();

            Assert.True(File.Exists(dll));
        }

        [Fact]
        public async Task Compile_builds_only_the_stores_that_lack_an_assembly()
        {
            using var project = await new TestProject().OpenAsync();
            var dll = await project.InstallWithoutAssemblyAsync();

            Assert.Contains("compile Shop", await project.RunAsync("compile"));
            Assert.True(File.Exists(dll));
            // The second compile finds the assembly present, so nothing is compiled or printed for
            // Shop.
            Assert.DoesNotContain("compile Shop", await project.RunAsync("compile"));
        }

        [Fact]
        public async Task Status_shows_the_store_its_assembly_entities_and_assembly_paths()
        {
            using var project = await new TestProject().OpenAsync();
            await project.InstallAsync();

            var output = await project.RunAsync("status");

            Assert.Contains("has assembly: True", output);
            // The generated assembly sets no version, so its name shows Version=0.0.0.0. The
            // assembly paths list both the store's assembly and the contract assembly, Stubs.dll,
            // in the program's folder.
            Assert.Contains("assembly: DataService.Shop, Version=0.0.0.0", output);
            Assert.Contains("Order (Buyer: Customer, Total: decimal)", output);
            Assert.Contains("matching service document: .entities/EntitiesStore.json", output);
            Assert.Contains($"assembly path: {Path.Combine(project.AssemblyFolders.Single(), "DataService.Shop.dll")}", output);
            Assert.Contains($"assembly path: {Path.Combine(AppContext.BaseDirectory, "Stubs.dll")}", output);
        }

        [Fact]
        public async Task Up_to_date_until_an_installed_entity_changes_at_the_service()
        {
            using var project = await new TestProject().OpenAsync();
            await project.InstallAsync();

            Assert.Contains("up to date: True", await project.RunAsync($"status {project.EntitiesFile}"));

            // Changing only the update time in the entities file is enough to make the installed
            // entities out of date.
            File.WriteAllText(project.EntitiesFile, TestProject.EntitiesJson.Replace("2026-01-01T00:00:00Z", "2026-02-01T00:00:00Z"));
            Assert.Contains("up to date: False", await project.RunAsync($"status {project.EntitiesFile}"));
        }

        [Fact]
        public async Task Publish_copies_the_assembly_and_the_contract_assembly_to_the_project_root()
        {
            using var project = await new TestProject().OpenAsync();
            await project.InstallAsync();

            await project.RunAsync("publish");

            // Publish copies both the entities assembly and the contract assembly next to the
            // project files.
            Assert.True(File.Exists(Path.Combine(project.Folder, "DataService.Shop.dll")));
            Assert.True(File.Exists(Path.Combine(project.Folder, "Stubs.dll")));
        }

        [Fact]
        public async Task A_remote_project_reads_assemblies_through_temp_copies_that_cleanup_and_uninstall_remove()
        {
            // A remote project has its assemblies read through copies in the system temp folder,
            // under UiPath/.entities and then the store's unique reference, which the assembly
            // folder's name gives.
            using var project = await new TestProject(remote: true).OpenAsync();
            await project.InstallAsync("Remote", "Customer");
            var reference = Path.GetFileName(project.AssemblyFolders.Single());
            var tempFolder = Path.Combine(Path.GetTempPath(), "UiPath", ".entities", reference);

            Assert.Contains($"assembly path: {Path.Combine(tempFolder, "DataService.Remote.dll")}", await project.RunAsync("status"));
            Assert.True(Directory.Exists(tempFolder));

            // The shared serializer last served a local project.
            project.Host.Locator.Resolve<IEntitiesSerializer>().DeleteInstallation(new Stubs.Project(Path.Combine(project.Folder, "local")), "other");
            // The temp copies may be removed after the command returns. The loop therefore polls
            // every 100 ms for up to 50 tries, about 5 seconds, before asserting they are gone.
            await project.RunAsync("cleanup");
            for (var i = 0; i < 50 && Directory.Exists(tempFolder); i++)
            {
                await Task.Delay(100);
            }
            Assert.False(Directory.Exists(tempFolder));

            // Going by the first status, status makes the temp copy again, so the uninstall that
            // follows has to remove it along with the assembly folder.
            await project.RunAsync("status");
            await project.RunAsync("uninstall");
            Assert.False(Directory.Exists(tempFolder));
            Assert.Empty(project.AssemblyFolders);
        }

        [Fact]
        public async Task An_assembly_in_the_old_flat_layout_is_moved_on_lookup()
        {
            using var project = await new TestProject().OpenAsync();
            await project.InstallAsync();
            var folder = project.AssemblyFolders.Single();
            var dll = Path.Combine(folder, "DataService.Shop.dll");
            // Moving the dll to folder + .dll and deleting the folder recreates the flat layout.
            // Status must then find the assembly and move it back into its folder without
            // reinstalling.
            File.Move(dll, folder + ".dll");
            Directory.Delete(folder);

            var output = await project.RunAsync("status");

            Assert.Contains("has assembly: True", output);
            Assert.DoesNotContain("event: installed", output);
            Assert.True(File.Exists(dll));
            Assert.False(File.Exists(folder + ".dll"));

            // A copy that fails for another reason keeps the only assembly.
            File.Move(dll, folder + ".dll");
            // A folder at the assembly's own path blocks the move back, so the flat file must
            // remain as the only copy.
            Directory.CreateDirectory(dll);
            await project.RunAsync("status");
            Assert.True(File.Exists(folder + ".dll"));
        }
    }
}
