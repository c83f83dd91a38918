// Stand-in for the data-service library (models, compiler contracts and the entity contract),
// which no package registry serves. Only the members that the module calls are here.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UiPath.DataService.Core.Models;

namespace UiPath.DataService.Core.Models
{
    /// <summary>
    /// An entity as the data service describes it.
    /// </summary>
    public sealed class Entity
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public DateTime UpdateTime { get; set; }

        public IReadOnlyCollection<EntityField> Fields { get; set; }
    }

    public sealed class EntityField
    {
        public string Name { get; set; }

        public SqlType SqlType { get; set; }

        /// <summary>
        /// Set on a reference field: the entity that the field points at.
        /// </summary>
        public Entity ReferenceEntity { get; set; }

        public bool IsAttachment { get; set; }
    }

    public sealed class SqlType
    {
        public string Name { get; set; }
    }

    public sealed class ChoiceSet
    {
    }

    /// <summary>
    /// The entities and choice sets of one data service, as its JSON holds them.
    /// </summary>
    public sealed class EntitiesContainer
    {
        public IReadOnlyCollection<Entity> Entities { get; set; }

        public IReadOnlyCollection<ChoiceSet> ChoiceSets { get; set; }
    }

    public interface IEntitiesCompilerParams
    {
        string Namespace { get; }

        string EntitiesJson { get; }

        IReadOnlyCollection<string> SelectedEntitiesNames { get; }

        string AssemblyName { get; }
    }
}

namespace UiPath.DataService.Core.Services
{
    public interface IEntitiesCompiler
    {
        /// <summary>
        /// Returns the assembly bytes, or null when compiling failed.
        /// </summary>
        Task<byte[]> CompileAsync(IEntitiesCompilerParams compilerParams);
    }

    public interface IEntitiesCompilerLogger
    {
        void LogError(string errorMessage);

        void LogWarning(string warningMessage);
    }
}

namespace UiPath.DataService.Definition
{
    /// <summary>
    /// The contract that generated entity classes implement; its assembly is the contract
    /// assembly that a project references.
    /// </summary>
    public interface IEntity
    {
    }
}
