/*
 * Checks entity rules and the error paths behind install jobs. Type-name mapping and searchable
 * text are tested directly on model objects. The remaining tests open a temporary TestProject,
 * drive it through host command lines or services resolved from its locator, and then inspect
 * files on disk. Each async test disposes its project through a using declaration, so its folder
 * is deleted when the test ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UiPath.DataService.Core.Models;
using UiPath.Studio.Entities.Models;
using UiPath.Studio.Entities.Services;
using UiPath.Studio.Entities.Services.Interfaces;
using Xunit;

namespace Entities.Tests
{
    /// <summary>
    /// The rules and error paths that the jobs rest on.
    /// </summary>
    public sealed class RuleTests
    {
        /// <summary>
        /// Each row gives a SQL type, an optional referenced entity and the attachment flag. A
        /// reference overrides UNIQUEIDENTIFIER's Guid, the attachment flag overrides NVARCHAR's
        /// string, and an unmapped type such as GEOGRAPHY yields null.
        /// </summary>
        [Theory]
        [InlineData("INT", null, false, "int")]
        [InlineData("BIGINT", null, false, "long")]
        [InlineData("FLOAT", null, false, "double")]
        [InlineData("DECIMAL", null, false, "decimal")]
        [InlineData("BIT", null, false, "bool")]
        [InlineData("DATE", null, false, "DateTime")]
        [InlineData("DATETIMEOFFSET", null, false, "DateTimeOffset")]
        [InlineData("UNIQUEIDENTIFIER", null, false, "Guid")]
        [InlineData("UNIQUEIDENTIFIER", "Customer", false, "Customer")]
        [InlineData("NVARCHAR", null, false, "string")]
        [InlineData("NVARCHAR", null, true, "Attachment")]
        [InlineData("GEOGRAPHY", null, false, null)]
        public void Field_type_names_follow_the_sql_type(string sqlType, string referenceEntity, bool isAttachment, string expected)
        {
            // The reference entity is built only when a name is given, so the null rows test a
            // field with no reference.
            var field = new EntityField
            {
                SqlType = new SqlType { Name = sqlType },
                ReferenceEntity = referenceEntity == null ? null : new Entity { Name = referenceEntity },
                IsAttachment = isAttachment
            };

            Assert.Equal(expected, field.GetDotNetTypeName());
        }

        [Fact]
        public void Searchable_text_joins_name_display_name_and_description()
        {
            Assert.Equal("Customer Client A buyer", new Entity { Name = "Customer", DisplayName = "Client", Description = "A buyer" }.GetSearchableText());
            // A null entity does not throw: it yields two spaces, one between each pair of empty
            // parts.
            Assert.Equal("  ", ((Entity)null).GetSearchableText());
        }

        [Fact]
        public async Task An_assembly_is_saved_once_under_the_letters_and_digits_of_its_reference_and_empty_bytes_are_refused()
        {
            using var project = await new TestProject().OpenAsync();
            var service = project.Host.Locator.Resolve<IEntitiesAssemblyService>();
            var localData = Path.Combine(project.Folder, "data");
            // The reference holds a slash, a plus and an equals sign, and the asserted path keeps
            // only its letters and digits, ab1c.
            var installParams = new EntitiesProjectInstallParams
            {
                CompilerParams = new EntitiesCompilerParams { Namespace = "Shop" },
                UniqueReference = "ab/1+c=",
                LocalDataDirectory = localData
            };

            await Assert.ThrowsAsync<ArgumentException>(() => service.SaveEntitiesAssembly(installParams, Array.Empty<byte>()));
            // Empty bytes throw before anything is written, so the data directory is never
            // created.
            Assert.False(Directory.Exists(localData));

            await service.SaveEntitiesAssembly(installParams, new byte[] { 1 });
            // The second save, with different bytes, must leave the first file untouched, which
            // the read below proves by finding byte 1.
            await service.SaveEntitiesAssembly(installParams, new byte[] { 2 });
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Path.Combine(localData, ".entities", "ab1c", "DataService.Shop.dll")));
        }

        [Fact]
        public async Task A_cancelled_compile_saves_no_assembly()
        {
            using var project = await new TestProject().OpenAsync();
            var dll = await project.InstallWithoutAssemblyAsync();
            var locator = project.Host.Locator;
            // Single requires the restore service to return exactly one set of install parameters
            // for the project.
            var installParams = (await locator.Resolve<IEntitiesRestoreService>().FixProjectEntitiesAsync(project.Host.Project)).Single();

            // A token that is already cancelled makes the install return false, and the DLL
            // deleted by the helper must not reappear.
            Assert.False(await locator.Resolve<IEntitiesInstallerProjectService>().InstallAsync(installParams, new CancellationToken(true)));
            Assert.False(File.Exists(dll));
        }

        [Fact]
        public async Task The_store_reference_does_not_depend_on_line_endings()
        {
            using var project = await new TestProject().OpenAsync();
            await project.InstallAsync();
            // Rewriting each line feed as a carriage return plus line feed changes the file bytes
            // but not its JSON content.
            File.WriteAllText(project.StoreJson, File.ReadAllText(project.StoreJson).Replace("\n", "\r\n"));

            await project.OpenAsync();

            // Only the output after the last install: True, which comes from the reopen, is
            // searched, so this checks the reopen raised no installed event.
            Assert.DoesNotContain("event: installed", project.Output.Split("install: True").Last());
            Assert.Contains("has assembly: True", await project.RunAsync("status"));
        }

        [Fact]
        public async Task A_read_only_store_json_is_made_writable_before_it_is_rewritten()
        {
            using var project = await new TestProject().OpenAsync();
            await project.InstallAsync();
            File.SetAttributes(project.StoreJson, FileAttributes.ReadOnly);

            // Installing again with only Customer must succeed although the file is read-only.
            Assert.Contains("install: True", await project.InstallAsync(entities: "Customer"));

            Assert.False(File.GetAttributes(project.StoreJson).HasFlag(FileAttributes.ReadOnly));
            Assert.Equal(new[] { "Customer" }, JObject.Parse(File.ReadAllText(project.StoreJson))["SelectedEntitiesNames"].ToObject<string[]>());
        }

        [Fact]
        public async Task A_broken_store_json_neither_loads_nor_stops_the_project_from_opening()
        {
            using var project = await new TestProject().OpenAsync();
            await project.InstallAsync();
            File.WriteAllText(project.StoreJson, "{ not json");

            await project.OpenAsync();
            var loader = project.Host.Locator.Resolve<ILocalEntitiesLoader>();

            // Unparsable JSON makes the loader return null instead of throwing, yet with an empty
            // context the local entities still count as up to date.
            Assert.Null(loader.LoadEntitiesStore(project.Host.Project, ".entities/EntitiesStore.json"));
            Assert.True(loader.AreLocalEntitiesUpToDate(project.Host.Project, new EntitiesContext()));
            Assert.Contains("has assembly: False", await project.RunAsync("status"));
        }
    }
}
