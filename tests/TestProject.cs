/*
 * Creates a unique temporary folder holding an entities.json with Customer and Order, where
 * Order's Buyer field references Customer. The folder is opened through Host, and everything the
 * host writes goes into one shared StringWriter. OpenAsync must run before RunAsync or the install
 * helpers, since they use Host. Calling it again replaces Host while the output keeps growing, and
 * Dispose deletes the whole folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Example;

namespace Entities.Tests
{
    /// <summary>
    /// A temporary project folder opened through the example's host wiring.
    /// </summary>
    internal sealed class TestProject : IDisposable
    {
        public const string EntitiesJson = @"{ ""Entities"": [
  { ""Name"": ""Customer"", ""UpdateTime"": ""2026-01-01T00:00:00Z"", ""Fields"": [
    { ""Name"": ""Id"", ""SqlType"": { ""Name"": ""UNIQUEIDENTIFIER"" } },
    { ""Name"": ""FullName"", ""SqlType"": { ""Name"": ""NVARCHAR"" } } ] },
  { ""Name"": ""Order"", ""UpdateTime"": ""2026-01-01T00:00:00Z"", ""Fields"": [
    { ""Name"": ""Buyer"", ""SqlType"": { ""Name"": ""UNIQUEIDENTIFIER"" }, ""ReferenceEntity"": { ""Name"": ""Customer"" } },
    { ""Name"": ""Total"", ""SqlType"": { ""Name"": ""DECIMAL"" } } ] } ] }";

        private readonly StringWriter _output = new StringWriter();

        public TestProject(bool remote = false)
        {
            // The N format gives 32 hex digits without hyphens, so each instance gets its own
            // folder.
            Folder = Path.Combine(Path.GetTempPath(), "entities-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // A folder written in UNC form, //tmp/..., reaches the same folder here.
            ProjectPath = remote ? "/" + Folder : Folder;
            EntitiesFile = Path.Combine(Folder, "entities.json");
            File.WriteAllText(EntitiesFile, EntitiesJson);
        }

        public string Folder { get; }

        public string ProjectPath { get; }

        public string EntitiesFile { get; }

        public Host Host { get; private set; }

        public string Output => _output.ToString();

        public string StoreJson => Path.Combine(Folder, ".entities", "EntitiesStore.json");

        /// <summary>
        /// Returns an empty array, rather than throwing, while no install has created the local
        /// assembly root.
        /// </summary>
        public string[] AssemblyFolders => Directory.Exists(Path.Combine(Folder, ".local", ".entities"))
            ? Directory.GetDirectories(Path.Combine(Folder, ".local", ".entities"))
            : Array.Empty<string>();

        public async Task<TestProject> OpenAsync()
        {
            Host = await Host.OpenAsync(ProjectPath, _output);
            return this;
        }

        public async Task<string> RunAsync(string line)
        {
            // Recording the buffer length before the command lets the result hold only the text
            // this line produced.
            var start = _output.GetStringBuilder().Length;
            await Host.RunAsync(line);
            return Output.Substring(start);
        }

        public Task<string> InstallAsync(string entitiesNamespace = "Shop", string entities = "Customer Order")
        {
            return RunAsync($"install {EntitiesFile} {entitiesNamespace} {entities}");
        }

        /// <summary>
        /// Installs, then deletes the assembly folder; returns the path the DLL had.
        /// </summary>
        public async Task<string> InstallWithoutAssemblyAsync()
        {
            await InstallAsync();
            // Single throws unless the install left exactly one assembly folder.
            var folder = AssemblyFolders.Single();
            Directory.Delete(folder, true);
            return Path.Combine(folder, "DataService.Shop.dll");
        }

        public static int Count(string text, string part)
        {
            // Splitting gives one more piece than there are matches: Count("a,b,c", ",") splits
            // into three pieces and returns 2.
            return text.Split(part).Length - 1;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
