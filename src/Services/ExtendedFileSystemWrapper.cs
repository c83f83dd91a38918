using System.IO;
using System.IO.Abstractions;
using System.Threading.Tasks;

namespace UiPath.Studio.Entities.Services
{
    /// <summary>
    /// Prepares a file for the write or delete that follows an edit announcement.
    /// </summary>
    public sealed class ExtendedFileSystemWrapper : IExtendedFileSystemWrapper
    {
        public ExtendedFileSystemWrapper(IFileSystem fileSystem)
        {
            FileSystem = fileSystem;
        }

        public IFileSystem FileSystem { get; }

        /// <summary>
        /// Clears the read-only flag of an existing file; a missing file is left alone.
        /// </summary>
        public Task BeginEditAsync(string path)
        {
            if (FileSystem.File.Exists(path))
            {
                FileSystem.File.SetAttributes(path, FileSystem.File.GetAttributes(path) & ~FileAttributes.ReadOnly);
            }

            return Task.CompletedTask;
        }
    }
}
