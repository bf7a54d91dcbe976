/*
 * Records separately whether the local database sync and the server sync succeeded.
 */
namespace CardManager.Models
{
    public class SyncModel
    {
        public bool LocalDbSyncSuccess { get; set; }
        public bool ServerSyncSuccess { get; set; }
    }
}
