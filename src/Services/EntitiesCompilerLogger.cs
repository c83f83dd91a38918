/*
 * Sends compiler errors and warnings to two sinks, the .NET trace listeners and the Studio output
 * logger, stamping each output entry with the local time at which it was logged.
 */
using System;
using System.Diagnostics;
using UiPath.DataService.Core.Services;
using UiPath.Studio.Contracts;
using UiPath.Studio.Contracts.Logs;
using UiPath.Models;

namespace UiPath.Studio.Entities.Services
{
    public sealed class EntitiesCompilerLogger : IEntitiesCompilerLogger
    {
        private readonly IOutputLoggerService _outputLoggerService;

        public EntitiesCompilerLogger(IOutputLoggerService outputLoggerService)
        {
            _outputLoggerService = outputLoggerService;
        }

        /// <summary>
        /// The message is traced before it is sent to the output logger, so it is still traced if
        /// that logger throws.
        /// </summary>
        public void LogError(string errorMessage)
        {
            Trace.TraceError(errorMessage);
            _outputLoggerService.Log(new LogEventArgs(DateTime.Now, errorMessage, LogLevel.Error));
        }

        public void LogWarning(string warningMessage)
        {
            Trace.TraceWarning(warningMessage);
            _outputLoggerService.Log(new LogEventArgs(DateTime.Now, warningMessage, LogLevel.Warning));
        }
    }
}
