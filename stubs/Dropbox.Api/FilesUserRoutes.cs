// Stand-in for Dropbox.Api.Files (not served here): the file routes the app calls, doing the real
// work on the local folder that stands in for the Dropbox account.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Dropbox.Api.Files
{
    public abstract class Metadata
    {
        public string Name { get; internal set; }
        public virtual bool IsFile => false;
        public virtual bool IsDeleted => false;
    }

    public class FileMetadata : Metadata
    {
        public override bool IsFile => true;
        public DateTime ServerModified { get; internal set; }
    }

    public class FolderMetadata : Metadata { }

    public class ListFolderResult
    {
        public IList<Metadata> Entries { get; internal set; }
    }

    public class DownloadResponse : IDisposable
    {
        readonly byte[] content;
        internal DownloadResponse(FileMetadata response, byte[] content) { Response = response; this.content = content; }
        public FileMetadata Response { get; }
        public Task<byte[]> GetContentAsByteArrayAsync() => Task.FromResult(content);
        public void Dispose() { }
    }

    public abstract class WriteMode
    {
        public sealed class Overwrite : WriteMode
        {
            public static readonly Overwrite Instance = new Overwrite();
        }
    }

    public class UploadArg
    {
        /// <summary>
        /// Only the path is kept, so mode, autorename, clientModified and mute have no effect here
        /// and every upload overwrites; in the Dropbox API the default mode adds and fails on a
        /// conflict.
        /// </summary>
        public UploadArg(string path, WriteMode mode = null, bool autorename = false, DateTime? clientModified = null, bool mute = false)
        {
            Path = path;
        }
        public string Path { get; }
    }

    public class RelocationPath
    {
        public RelocationPath(string fromPath, string toPath) { FromPath = fromPath; ToPath = toPath; }
        public string FromPath { get; }
        public string ToPath { get; }
    }

    public class FilesUserRoutes
    {
        readonly string token;
        internal FilesUserRoutes(string token) => this.token = token;

        public Task<Metadata> GetMetadataAsync(string path) => Run(() =>
            Describe(Local(path, "path")) ?? throw new ApiException("path/not_found/"));

        public Task<DownloadResponse> DownloadAsync(string path) => Run(() =>
        {
            var local = Local(path, "path");
            if (Directory.Exists(local)) throw new ApiException("path/not_file/");
            if (!File.Exists(local)) throw new ApiException("path/not_found/");
            var bytes = File.ReadAllBytes(local);
            return new DownloadResponse((FileMetadata)Describe(local), bytes);
        });

        public Task<FileMetadata> UploadAsync(UploadArg upload, Stream body) => Run(() =>
        {
            var local = Local(upload.Path, "path");
            if (Directory.Exists(local)) throw new ApiException("path/conflict/folder/");
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            var temp = local + ".~upload";
            using (var file = File.Create(temp)) body.CopyTo(file);
            if (File.Exists(local)) File.Delete(local);
            File.Move(temp, local);
            return (FileMetadata)Describe(local);
        });

        public Task<Metadata> DeleteV2Async(string path) => Run(() =>
        {
            var local = Local(path, "path_lookup");
            var meta = Describe(local) ?? throw new ApiException("path_lookup/not_found/");
            if (meta.IsFile) File.Delete(local); else Directory.Delete(local, true);
            return meta;
        });

        public Task<ListFolderResult> ListFolderAsync(string path) => Run(() =>
        {
            var local = Local(path, "path");
            if (File.Exists(local)) throw new ApiException("path/not_folder/");
            if (!Directory.Exists(local)) throw new ApiException("path/not_found/");
            // The whole folder comes back in one result with no cursor or has-more flag, unlike
            // the Dropbox API, which pages long listings.
            var entries = Directory.GetFileSystemEntries(local).OrderBy(e => e, StringComparer.Ordinal)
                .Where(e => !e.EndsWith(".~upload")).Select(Describe).ToList();
            return new ListFolderResult { Entries = entries };
        });

        public Task MoveBatchV2Async(IEnumerable<RelocationPath> entries) => Run<object>(() =>
        {
            // Entries are moved one at a time, and the first failing entry throws with the earlier
            // moves left done; the Dropbox API instead starts a batch job and reports errors
            // through its status.
            foreach (var entry in entries.ToList())
            {
                var from = Local(entry.FromPath, "from_lookup");
                var to = Local(entry.ToPath, "to");
                if (Describe(from) == null) throw new ApiException("from_lookup/not_found/");
                if (Describe(to) != null) throw new ApiException("to/conflict/");
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                if (File.Exists(from)) File.Move(from, to); else Directory.Move(from, to);
            }
            return null;
        });

        Task<T> Run<T>(Func<T> work) => Task.Run(() =>
        {
            StandIn.CheckToken(token);
            return work();
        });

        // "" is the account root; any other path starts with "/" and stays inside the root.
        static string Local(string path, string tag)
        {
            // Path segments map to local names as they are, so matching follows the local file
            // system's case rules, while Dropbox paths ignore case.
            var parts = (path ?? string.Empty).Split('/');
            if (path != string.Empty && (path == null || !path.StartsWith("/") || parts.Skip(1).Any(p => p == "." || p == "..")))
                throw new ApiException(tag + "/malformed_path/");
            return Path.Combine(new[] { StandIn.Root }.Concat(parts.Where(p => p.Length > 0)).ToArray());
        }

        static Metadata Describe(string local)
        {
            if (File.Exists(local))
                return new FileMetadata { Name = Path.GetFileName(local), ServerModified = File.GetLastWriteTimeUtc(local) };
            if (Directory.Exists(local))
                return new FolderMetadata { Name = Path.GetFileName(local.TrimEnd(Path.DirectorySeparatorChar)) };
            return null;
        }
    }
}
