using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CardManager.Models.Base;
using SQLite;
using Xamarin.Essentials;
using static CardManager.Config.AppData;

// The tests drive DbManager through its internal members.
[assembly: InternalsVisibleTo("CardManager.Tests")]

namespace CardManager.Database.Base
{
    /// <summary>
    /// The app's SQLite store: the encrypted working database (cmEnc.db) in the app data folder,
    /// the sync copy in its "syncDb" subfolder, and the generic reads and writes of the DbManager
    /// pieces. Rows are BaseModel records keyed by InternalID; SoftDeleted rows are hidden unless
    /// asked for. The key is the serial number the app keeps in SecureStorage.
    /// </summary>
    public abstract class DbBase : INotifyPropertyChanged
    {
        static readonly object providerLock = new object();
        static bool cipherProviderSet;
        SQLiteAsyncConnection connection;

        public event PropertyChangedEventHandler PropertyChanged;

        public static string Folder
        {
            get
            {
                var folder = FileSystem.AppDataDirectory;
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static string PathNameEnc => Path.Combine(Folder, Strings.databaseFileNameEnc);

        /// <summary>
        /// The signed-in profile: the account (B2C) id, Guid.Empty when there is none.
        /// </summary>
        public static string CurrentProfile => SystemServices.GetB2CId().Result.ToString();

        public SQLiteAsyncConnection Connection => connection ?? (connection = Open(PathNameEnc));

        public SQLiteAsyncConnection SyncConnection { get; private set; }

        /// <summary>
        /// Opens the database that WriteDatabaseToSyncPath put into the sync folder.
        /// </summary>
        public void InitSyncConnection()
        {
            SyncConnection = Open(Path.Combine(GetSyncFolder(), Strings.databaseFileNameEnc));
        }

        /// <summary>
        /// Closes the connection and drops it, so the next use opens the file anew.
        /// </summary>
        public async Task CloseConnectionAsync(SQLiteAsyncConnection conn)
        {
            if (conn == null)
                return;
            if (conn == connection)
                connection = null;
            if (conn == SyncConnection)
                SyncConnection = null;
            await conn.CloseAsync();
        }

        /// <summary>
        /// Null when the folder cannot be made.
        /// </summary>
        public static string GetSyncFolder()
        {
            try
            {
                var folder = Path.Combine(Folder, Strings.databaseSycFolder);
                Directory.CreateDirectory(folder);
                return folder;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public virtual Task<bool> Init()
        {
            return Task.FromResult(true);
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Queries

        public async Task CreateTableAsync<T>(SQLiteAsyncConnection conn = null) where T : BaseModel, new()
        {
            await (conn ?? Connection).CreateTableAsync<T>();
        }

        public async Task<List<T>> GetAll<T>(SQLiteAsyncConnection conn = null, bool includeDeleted = false) where T : BaseModel, new()
        {
            var query = (conn ?? Connection).Table<T>();
            if (!includeDeleted)
                query = query.Where(NotSoftDeleted<T>());
            return await query.ToListAsync();
        }

        /// <summary>
        /// enableChildren false leaves soft-deleted rows out.
        /// </summary>
        public async Task<List<T>> GetByQuery<T>(Expression<Func<T, bool>> exp, SQLiteAsyncConnection conn = null, bool enableChildren = true) where T : BaseModel, new()
        {
            var query = (conn ?? Connection).Table<T>().Where(exp);
            if (!enableChildren)
                query = query.Where(NotSoftDeleted<T>());
            return await query.ToListAsync();
        }

        /// <summary>
        /// True when at least one row was deleted, or marked SoftDeleted when softDelete is set.
        /// </summary>
        public async Task<bool> DeleteByQuery<T>(Expression<Func<T, bool>> exp, SQLiteAsyncConnection conn = null, bool softDelete = false) where T : BaseModel, new()
        {
            var db = conn ?? Connection;
            if (!softDelete)
                return await db.Table<T>().DeleteAsync(exp) > 0;

            var rows = await db.Table<T>().Where(exp).ToListAsync();
            foreach (var row in rows)
            {
                row.SoftDeleted = true;
                await db.UpdateAsync(row);
            }
            return rows.Count > 0;
        }

        public async Task<int> TruncateAsync<T>(SQLiteAsyncConnection conn = null) where T : BaseModel, new()
        {
            return await (conn ?? Connection).DeleteAllAsync<T>();
        }

        /// <summary>
        /// Updates the row whose key equals the item's (the item takes over its InternalID), or
        /// inserts the item with a new InternalID.
        /// </summary>
        public async Task<bool> AddOrUpdate<T, TKey>(T item, Expression<Func<T, TKey>> key, SQLiteAsyncConnection conn = null) where T : BaseModel, new()
        {
            if (item == null)
                return false;
            var db = conn ?? Connection;
            var sameKey = Expression.Lambda<Func<T, bool>>(
                Expression.Equal(key.Body, Expression.Constant(key.Compile()(item), typeof(TKey))), key.Parameters);
            var existing = await db.Table<T>().Where(sameKey).FirstOrDefaultAsync();
            if (existing != null)
            {
                item.InternalID = existing.InternalID;
                return await db.UpdateAsync(item) > 0;
            }
            if (item.InternalID == Guid.Empty)
                item.InternalID = Guid.NewGuid();
            return await db.InsertAsync(item) > 0;
        }

        /// <summary>
        /// Keyed by InternalID; an item without one is added as a new row.
        /// </summary>
        public async Task<bool> AddOrUpdate<T>(T item, SQLiteAsyncConnection conn = null) where T : BaseModel, new()
        {
            if (item == null)
                return false;
            if (item.InternalID == Guid.Empty)
                item.InternalID = Guid.NewGuid();
            return await (conn ?? Connection).InsertOrReplaceAsync(item) > 0;
        }

        /// <summary>
        /// Deletes the item's row, or with softDelete keeps it marked SoftDeleted.
        /// </summary>
        public async Task<bool> RemoveAsync<T>(T item, SQLiteAsyncConnection conn, bool softDelete) where T : BaseModel, new()
        {
            if (item == null)
                return false;
            var db = conn ?? Connection;
            if (!softDelete)
                return await db.DeleteAsync(item) > 0;
            item.SoftDeleted = true;
            return await db.UpdateAsync(item) > 0;
        }

        static Expression<Func<T, bool>> NotSoftDeleted<T>()
        {
            var row = Expression.Parameter(typeof(T), "row");
            return Expression.Lambda<Func<T, bool>>(
                Expression.Equal(Expression.Property(row, nameof(BaseModel.SoftDeleted)), Expression.Constant(false)), row);
        }

        #endregion

        #region Encryption

        /// <summary>
        /// Writes an encrypted copy of a plain database (with its WAL, if any) to encryptedPath,
        /// under the app's database key. False, and no file left behind, on any failure.
        /// </summary>
        public static bool PerformEncryptDatabase(string unEncryptedPath, string encryptedPath)
        {
            try
            {
                UseCipherProvider();
                foreach (var suffix in new[] { "-wal", "-shm" })
                    File.Delete(encryptedPath + suffix);
                File.Copy(unEncryptedPath, encryptedPath, true);
                if (File.Exists(unEncryptedPath + "-wal"))
                    File.Copy(unEncryptedPath + "-wal", encryptedPath + "-wal", true);

                var db = new SQLiteConnection(encryptedPath);
                try
                {
                    // A WAL database cannot be rekeyed, so its log is folded in first.
                    db.ExecuteScalar<string>("PRAGMA journal_mode=DELETE");
                    db.ReKey(DatabaseKey());
                }
                finally
                {
                    db.Close();
                }
                return true;
            }
            catch (Exception)
            {
                foreach (var suffix in new[] { "", "-wal", "-shm" })
                    try { File.Delete(encryptedPath + suffix); } catch (Exception) { }
                return false;
            }
        }

        /// <summary>
        /// The serial number the app keeps in SecureStorage. Before one is stored, the app's
        /// older serial number is taken and stored.
        /// </summary>
        static string DatabaseKey()
        {
            var key = SystemServices.GetSerialNumber().Result;
            if (string.IsNullOrEmpty(key))
            {
                key = SystemServices.SerialNumberOld;
                SystemServices.SaveSerialNumber(key).Wait();
            }
            return key;
        }

        static SQLiteAsyncConnection Open(string path)
        {
            UseCipherProvider();
            return new SQLiteAsyncConnection(new SQLiteConnectionString(path,
                SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, true, DatabaseKey()));
        }

        /// <summary>
        /// sqlite-net sets the plain e_sqlite3 build in its static constructor; the SQLite3
        /// Multiple Ciphers build is set after it, so keyed files are really encrypted.
        /// </summary>
        static void UseCipherProvider()
        {
            lock (providerLock)
            {
                if (cipherProviderSet)
                    return;
                RuntimeHelpers.RunClassConstructor(typeof(SQLiteConnection).TypeHandle);
                SQLitePCL.Batteries_V2.Init();
                cipherProviderSet = true;
            }
        }

        #endregion
    }
}
