/*
 * Exposes purchase counts, unlimited-use flags, the current backup version number, the biometric
 * sign-in switch and the lists of one-time purchases and entitlements as typed properties kept in
 * Xamarin.Essentials SecureStorage. Every property turns its value into a string under a fixed key
 * and parses it back, always going through the private helpers GetStorageItem and SetStorageItem.
 * One shared instance is created lazily the first time Instance is read.
 */
using System;
using System.Collections.Generic;
using CardManager.Models;
using Xamarin.Essentials;
using Cm.Common;
using CardManager.Extensions;

namespace CardManager.Services
{
    public class AppSecureStorage
    {
        #region SingleTone Implementation
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode runs the factory only once, even when several threads
        /// read Instance at the same moment.
        /// </summary>
        private static readonly Lazy<AppSecureStorage> instance = new Lazy<AppSecureStorage>(() => { return new AppSecureStorage(); });

        public static AppSecureStorage Instance
        {
            get { return instance.Value; }
        }
        #endregion

        public int PurchasedImageCount
        {
            get
            {
                // A null result is reported as 0. Any other text is parsed by StringToInt.
                var count = GetStorageItem("PurchasedImageCount");

                if (count is null)
                {
                    return 0;
                }

                return count.StringToInt();
            }
            set
            {
                SetStorageItem("PurchasedImageCount", value.ToSafeString());
            }
        }

        public int PurchasedPassCount
        {
            get
            {
                var count = GetStorageItem("PurchasedPassCount");

                if (count is null)
                {
                    return 0;
                }

                return count.StringToInt();
            }
            set
            {
                SetStorageItem("PurchasedPassCount", value.ToSafeString());
            }
        }

        public bool UnlimitedPasses
        {
            get
            {
                // Booleans are stored as the text produced by ToSafeString and read back with
                // StringToBool. A null result reads as false.
                string value = GetStorageItem("UnlimitedPasses");

                if (value is null)
                {
                    return false;
                }

                return value.StringToBool();
            }
            set
            {
                SetStorageItem("UnlimitedPasses", value.ToSafeString());
            }
        }

        public bool UnlimitedImages
        {
            get
            {
                var value = GetStorageItem("UnlimitedImages");

                if (value is null)
                {
                    return false;
                }

                return value.StringToBool();
            }
            set
            {
                SetStorageItem("UnlimitedImages", value.ToSafeString());
            }
        }

        public long CurrentBackupVersionNumber
        {
            get
            {
                // Kept as a long rather than an int. A null result reads as 0.
                var value = GetStorageItem("CurrentBackupVersionNumber");

                if (value is null)
                {
                    return 0;
                }

                return value.StringToLong();
            }
            set
            {
                SetStorageItem("CurrentBackupVersionNumber", value.ToSafeString());
            }
        }

        public bool IsBioMetricAuthEnabled
        {
            get
            {
                var value = GetStorageItem("IsBioMetricAuthEnabled");

                if (value is null)
                {
                    return false;
                }

                return value.StringToBool();
            }
            set
            {
                SetStorageItem("IsBioMetricAuthEnabled", value.ToSafeString());
            }
        }

        public List<string> OneTimePurchases
        {
            get
            {
                // The list is stored as JSON. Each read deserializes a new list, so a change made
                // to the returned list is not persisted until the whole list is assigned back. If
                // deserialization gives null, an empty list is returned instead.
                var value =  GetStorageItem("OneTimePurchases");
                return Helpers.DeserializeToObject<List<string>>(value?.ToSafeString()) ?? new List<string>();
            }
            set
            {
                var strVal = Helpers.SerializeToJson(value);
                SetStorageItem("OneTimePurchases", strVal);
            }
        }

        public List<string> PurchasedEntitlements
        {
            get
            {
                var value =  GetStorageItem("PurchasedEntitlements");
                // The deserialized result is returned as it is, with no empty-list fallback like
                // the one in OneTimePurchases.
                return Helpers.DeserializeToObject<List<string>>(value?.ToSafeString());
            }
            set
            {
                var strVal = Helpers.SerializeToJson(value);
                SetStorageItem("PurchasedEntitlements", strVal);
            }
        }

        /// <summary>
        /// Blocks on the asynchronous SecureStorage read through Result, which lets the property
        /// getters stay synchronous. Any exception thrown during the read is swallowed and returned
        /// as an empty string.
        /// </summary>
        private string GetStorageItem(string storageItem)
        {
            try
            {
                return SecureStorage.GetAsync(storageItem).Result.ToSafeString();
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Starts the SecureStorage write without awaiting it. Exceptions thrown before the task is
        /// returned are logged with DebugIt and go no further.
        /// </summary>
        private void SetStorageItem(string storageItem, string value)
        {
            try
            {
                SecureStorage.SetAsync(storageItem, value);
            }
            catch (Exception ex)
            {
                ex.Message.DebugIt();
            }
        }
    }
}
