/*
 * Exposes an abstracted file system plus an awaitable operation taking a path.
 */
using System.IO.Abstractions;
using System.Threading.Tasks;

namespace UiPath.Studio.Entities.Services
{
    public interface IExtendedFileSystemWrapper
    {
        IFileSystem FileSystem { get; }

        Task BeginEditAsync(string path);
    }
}
