/*
 * Settable implementation of IEntitiesCompilerParams: the target namespace, the entities JSON, the
 * names of the selected entities and the assembly name.
 */
using System.Collections.Generic;
using UiPath.DataService.Core.Models;

namespace UiPath.Studio.Entities.Models
{
    public sealed class EntitiesCompilerParams : IEntitiesCompilerParams
    {
        public string Namespace { get; set; }
        public string EntitiesJson { get; set; }
        public IReadOnlyCollection<string> SelectedEntitiesNames { get; set; }
        public string AssemblyName { get; set; }
    }
}
