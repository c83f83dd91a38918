/*
 * Settable project install parameters. Namespace reads through CompilerParams, so CompilerParams
 * must be set before Namespace is read.
 */
using UiPath.DataService.Core.Models;

namespace UiPath.Studio.Entities.Services
{
    public sealed class EntitiesProjectInstallParams : IEntitiesProjectInstallParams
    {
        public IEntitiesCompilerParams CompilerParams { get; set; }

        public string UniqueReference { get; set; }

        public string Namespace => CompilerParams.Namespace;

        public string LocalDataDirectory { get; set; }
    }
}
