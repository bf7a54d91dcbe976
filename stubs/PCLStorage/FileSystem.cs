// Stand-in for PCLStorage (not served here): the real local file system.
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum FileAccess { Read, ReadAndWrite }

    public interface IFile
    {
        Task<Stream> OpenAsync(FileAccess fileAccess);
    }

    public interface IFolder
    {
        Task<IFile> GetFileAsync(string name);
    }

    public interface IFileSystem
    {
        Task<IFolder> GetFolderFromPathAsync(string path);
        Task<IFile> GetFileFromPathAsync(string path);
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new LocalFileSystem();
    }

    // Missing paths give null, as the library does; a missing file in a folder throws.
    class LocalFileSystem : IFileSystem
    {
        public Task<IFolder> GetFolderFromPathAsync(string path) =>
            Task.FromResult<IFolder>(Directory.Exists(path) ? new LocalFolder(path) : null);

        public Task<IFile> GetFileFromPathAsync(string path) =>
            Task.FromResult<IFile>(File.Exists(path) ? new LocalFile(path) : null);
    }

    class LocalFolder : IFolder
    {
        public LocalFolder(string path) => Path = path;
        public string Path { get; }

        public Task<IFile> GetFileAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            if (!File.Exists(path)) throw new FileNotFoundException("File not found: " + path, path);
            return Task.FromResult<IFile>(new LocalFile(path));
        }
    }

    class LocalFile : IFile
    {
        public LocalFile(string path) => Path = path;
        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess) => Task.FromResult<Stream>(fileAccess == FileAccess.Read
            ? File.Open(Path, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite)
            : File.Open(Path, FileMode.Open, System.IO.FileAccess.ReadWrite, FileShare.Read));
    }
}
