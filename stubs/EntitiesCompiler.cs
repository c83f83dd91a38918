// Stand-in for the data-service library's entities compiler, which no package registry serves:
// generates one class per selected entity and compiles it with Roslyn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Newtonsoft.Json;
using UiPath.DataService.Core.Models;
using UiPath.DataService.Definition;

namespace UiPath.DataService.Core.Services
{
    public sealed class EntitiesCompiler : IEntitiesCompiler
    {
        private static readonly Dictionary<string, string> TypeNames = new Dictionary<string, string>
        {
            ["INT"] = "int",
            ["BIGINT"] = "long",
            ["FLOAT"] = "double",
            ["DECIMAL"] = "decimal",
            ["BIT"] = "bool",
            ["DATE"] = "global::System.DateTime",
            ["DATETIMEOFFSET"] = "global::System.DateTimeOffset",
            ["UNIQUEIDENTIFIER"] = "global::System.Guid",
            ["NVARCHAR"] = "string",
        };

        /// <summary>
        /// The running framework's assemblies and the contract assembly, read once.
        /// </summary>
        private static readonly MetadataReference[] References = GetReferences().ToArray();

        private readonly IEntitiesCompilerLogger _logger;

        public EntitiesCompiler(IEntitiesCompilerLogger logger)
        {
            _logger = logger;
        }

        public Task<byte[]> CompileAsync(IEntitiesCompilerParams compilerParams)
        {
            return Task.Run(() => Compile(compilerParams));
        }

        private byte[] Compile(IEntitiesCompilerParams compilerParams)
        {
            var container = JsonConvert.DeserializeObject<EntitiesContainer>(compilerParams.EntitiesJson);
            var selected = compilerParams.SelectedEntitiesNames ?? Array.Empty<string>();
            var entities = (container?.Entities ?? Array.Empty<Entity>()).Where(e => selected.Contains(e.Name)).ToList();

            var assemblyName = string.IsNullOrEmpty(compilerParams.AssemblyName)
                ? "DataService." + compilerParams.Namespace
                : compilerParams.AssemblyName;
            var compilation = CSharpCompilation.Create(
                assemblyName,
                new[] { CSharpSyntaxTree.ParseText(GenerateCode(compilerParams.Namespace, entities)) },
                References,
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

            using (var stream = new MemoryStream())
            {
                var result = compilation.Emit(stream);
                if (result.Success)
                {
                    return stream.ToArray();
                }

                foreach (var error in result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error))
                {
                    _logger.LogError(error.ToString());
                }

                return null;
            }
        }

        private string GenerateCode(string entitiesNamespace, IReadOnlyCollection<Entity> entities)
        {
            var code = new StringBuilder();
            code.AppendLine($"namespace {entitiesNamespace}").AppendLine("{");
            foreach (var entity in entities)
            {
                code.AppendLine($"    public class {entity.Name} : global::{typeof(IEntity).FullName}").AppendLine("    {");
                foreach (var field in entity.Fields ?? Array.Empty<EntityField>())
                {
                    var typeName = GetTypeName(field, entities);
                    if (typeName == null)
                    {
                        _logger.LogWarning($"{entity.Name}.{field.Name}: unknown SQL type {field.SqlType?.Name}, field left out");
                        continue;
                    }

                    code.AppendLine($"        public {typeName} {field.Name} {{ get; set; }}");
                }

                code.AppendLine("    }");
            }

            return code.AppendLine("}").ToString();
        }

        private static string GetTypeName(EntityField field, IReadOnlyCollection<Entity> entities)
        {
            var referenceName = field.ReferenceEntity?.Name;
            if (!string.IsNullOrEmpty(referenceName))
            {
                return entities.Any(e => e.Name == referenceName) ? referenceName : TypeNames["UNIQUEIDENTIFIER"];
            }

            return field.SqlType?.Name != null && TypeNames.TryGetValue(field.SqlType.Name, out var typeName) ? typeName : null;
        }

        private static IEnumerable<MetadataReference> GetReferences()
        {
            var frameworkFolder = Path.GetDirectoryName(typeof(object).Assembly.Location);
            return Directory.GetFiles(frameworkFolder, "System.*.dll")
                .Append(typeof(object).Assembly.Location)
                .Append(typeof(IEntity).Assembly.Location)
                .Distinct()
                .Select(path => MetadataReference.CreateFromFile(path));
        }
    }
}
