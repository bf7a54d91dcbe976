/*
 * Carries per-device sync version numbers and a list of version values.
 */
using System.Collections.Generic;
using CardManager.Models.Base;

namespace CardManager.Models
{
    public class DatabaseSyncModel
    {
        public List<DeviceSyncInfoModel> DeviceSyncInfo { get; set; }
        public List<long> Versions { get; set; }

        /// <summary>
        /// Shallow: both lists are shared, so adding to one copy's list shows in the other.
        /// </summary>
        internal DatabaseSyncModel Clone()
        {
            return (DatabaseSyncModel)MemberwiseClone();
        }
    }

    public class DeviceSyncInfoModel
    {
        public string DeviceId { get; set; }
        public long DeviceVersionNumber { get; set; }
    }
}
