// Stand-in for the host designer's shared helpers (events, retries, tracing, file system and
// string extensions), which no package registry serves. Only the members that the module calls
// are here.
using System;
using System.Diagnostics;
using System.IO.Abstractions;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UiPath.Shared
{
    public delegate Task AsyncEventHandler<TEventArgs>(object sender, TEventArgs e);

    public static class AsyncEventInvoker
    {
        /// <summary>
        /// Awaits each subscriber in turn; a subscriber's exception is traced, not thrown.
        /// </summary>
        public static async Task SafeInvokeAsync<TEventArgs>(AsyncEventHandler<TEventArgs> handler, object sender, TEventArgs e)
        {
            if (handler == null)
            {
                return;
            }

            foreach (AsyncEventHandler<TEventArgs> subscriber in handler.GetInvocationList())
            {
                try
                {
                    await subscriber(sender, e);
                }
                catch (Exception ex)
                {
                    ex.Trace();
                }
            }
        }
    }

    public static class ExceptionExtensions
    {
        public static void Trace(this Exception exception)
        {
            System.Diagnostics.Trace.TraceError(exception.ToString());
        }
    }

    public static class ExceptionMethods
    {
        /// <summary>
        /// Runs the action up to numberOfTries times, waiting retryDelayInMs between tries. A
        /// failed try is traced unless ignoreExceptions; the last failure is rethrown if rethrow.
        /// </summary>
        public static void ExecuteWithRetry(Action action, int numberOfTries, int retryDelayInMs, bool ignoreExceptions, bool rethrow)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (Exception ex)
                {
                    if (!ignoreExceptions)
                    {
                        ex.Trace();
                    }

                    if (attempt >= numberOfTries)
                    {
                        if (rethrow)
                        {
                            throw;
                        }

                        return;
                    }
                }

                Thread.Sleep(retryDelayInMs);
            }
        }
    }
}

namespace UiPath.Studio.Shared
{
    public static class FileSystemExtensions
    {
        public static void EnforceDirectory(this IFileSystem fileSystem, string directory)
        {
            if (!fileSystem.Directory.Exists(directory))
            {
                fileSystem.Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// Creates the parent folder of the file at path.
        /// </summary>
        public static void EnforcePathDirectory(this IFileSystem fileSystem, string path)
        {
            fileSystem.EnforceDirectory(fileSystem.Path.GetDirectoryName(path));
        }

        /// <summary>
        /// True for a path in UNC form, \\server\share or //server/share.
        /// </summary>
        public static bool IsPathRemote(this IFileSystem fileSystem, string path)
        {
            return path != null && (path.StartsWith(@"\\") || path.StartsWith("//"));
        }
    }
}

namespace UiPath.Studio.Contracts.FileSystem
{
    public static class FileSystemDeleteExtensions
    {
        /// <summary>
        /// Deletes the folder and all it holds; false instead of a throw.
        /// </summary>
        public static bool TryDeleteFolder(this IFileSystem fileSystem, string folder)
        {
            try
            {
                if (fileSystem.Directory.Exists(folder))
                {
                    fileSystem.Directory.Delete(folder, true);
                }

                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Deletes the file; false instead of a throw.
        /// </summary>
        public static bool TryDeleteFile(this IFileSystem fileSystem, string path)
        {
            try
            {
                fileSystem.File.Delete(path);
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(ex.Message);
                return false;
            }
        }
    }
}

namespace UiPath.Studio.Shared.Utilities
{
    public static class StringExtensions
    {
        public static string ToWindowsLineEndings(this string text)
        {
            return text.Replace("\r\n", "\n").Replace("\n", "\r\n");
        }

        public static string ComputeSHA256HashBase64Encoded(this string text)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }
}
