/*
 * Gathers what is needed to install and persist a set of entities: store connection details,
 * entity definitions and compiler settings. Namespace, EntitiesJson and SelectedEntitiesNames are
 * forwarded to a private EntitiesCompilerParams, and GetCompilerParams returns that same live
 * object, so later edits show through it. The With methods change this instance and return it for
 * chaining. The JsonIgnore properties are left out of the serialized JSON, so they must be set
 * again after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UiPath.DataService.Core.Models;
using UiPath.DataService.Definition;
using UiPath.Project.ProjectData;
using UiPath.Studio.Contracts;

namespace UiPath.Studio.Entities.Models
{
    public sealed class EntitiesInstallParams : IEntitiesInstallParams
    {
        /// <summary>
        /// This backing object is never replaced, so the reference returned by GetCompilerParams
        /// stays current.
        /// </summary>
        private readonly EntitiesCompilerParams _compilerParams = new EntitiesCompilerParams();
        public bool IsCloudStoreUrl { get; set; }

        public string StoreUrl { get; set; }

        public string TenantName { get; set; }

        [JsonIgnore]
        public string AssemblyFullyQualifiedName { get; private set; }

        public string Namespace
        {
            get => _compilerParams.Namespace;
            set => _compilerParams.Namespace = value;
        }

        public string EntitiesJson
        {
            get => _compilerParams.EntitiesJson;
            set => _compilerParams.EntitiesJson = value;
        }

        public IReadOnlyCollection<string> SelectedEntitiesNames
        {
            get => _compilerParams.SelectedEntitiesNames;
            set => _compilerParams.SelectedEntitiesNames = value;
        }

        public IReadOnlyCollection<Entity> Entities { get; set; }

        [JsonIgnore]
        public string ServiceDocument { get; private set; }
        
        [JsonIgnore]
        public string UniqueReference { get; set; }

        [JsonIgnore]
        public IProject Project { get; private set; }

        /// <summary>
        /// Keeps only the entities whose Name appears in SelectedEntitiesNames. When Entities is
        /// null the result is an empty array, and when the names are null every entity is filtered
        /// out.
        /// </summary>
        public IReadOnlyCollection<Entity> GetSelectedEntities() => Entities?
            .Where(e => _compilerParams?.SelectedEntitiesNames?.Contains(e.Name) == true)
            .ToArray() ?? Array.Empty<Entity>();

        public EntitiesInstallParams WithProject(IProject project)
        {
            Project = project;
            return this;
        }

        public EntitiesInstallParams WithAssemblyFullyQualifiedName(string assemblyName)
        {
            AssemblyFullyQualifiedName = assemblyName;
            return this;
        }

        public EntitiesInstallParams WithNamespace(string namespaceIdentifier)
        {
            _compilerParams.Namespace = namespaceIdentifier;
            return this;
        }

        public EntitiesInstallParams WithServiceDocument(string serviceDocument = null)
        {
            // Null, empty or whitespace input falls back to the default store file under
            // .entities.
            ServiceDocument = string.IsNullOrWhiteSpace(serviceDocument) ? ".entities/EntitiesStore.json" : serviceDocument;
            return this;
        }

        public EntitiesInstallParams WithContext(IEntitiesContext context)
        {
            // With a null context, every copied value becomes null and IsCloudStoreUrl becomes
            // false.
            IsCloudStoreUrl = context?.IsCloudStoreUrl ?? false;
            StoreUrl = context?.StoreUrl;
            TenantName = context?.TenantName;
            Entities = context?.Entities;
            _compilerParams.EntitiesJson = context?.EntitiesJson;
            return this;
        }

        public EntitiesInstallParams WithSelectedEntitiesNames(IReadOnlyCollection<string> selectedEntitiesNames)
        {
            _compilerParams.SelectedEntitiesNames = selectedEntitiesNames;
            return this;
        }

        /// <summary>
        /// Only the tenant, namespace, service document and unique reference go into the record
        /// kept on the project; StoreUrl and the entities are not included.
        /// </summary>
        public ProjectEntitiesStoreData AsProjectEntitiesStoreData()
        {
            return new ProjectEntitiesStoreData
            {
                TenantName = TenantName,
                Namespace = _compilerParams.Namespace,
                ServiceDocument = ServiceDocument,
                UniqueReference = UniqueReference
            };
        }

        public IEntitiesCompilerParams GetCompilerParams()
        {
            return _compilerParams;
        }
    }
}
