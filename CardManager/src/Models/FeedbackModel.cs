/*
 * Holds one feedback entry: user identity and contact fields, app and device details, a free-text
 * comment, a rating and a date, plus flags saying whether the user fields are client-encrypted.
 * Every setter returns early when the value is unchanged and otherwise stores it and calls
 * OnPropertyChanged with the property name. DecryptFeedback is the only operation: it reads the
 * passphrase, decrypts four text fields in place through those setters, then clears the encryption
 * flags so a later call returns at once.
 */
using CardManager.Models.Base;
using CardManager.Security;
using System;
using System.Threading.Tasks;

namespace CardManager.Models
{
    public class FeedbackModel : BaseModel
    {
        int? feedbackId;
        Guid b2cId;
        string userName;
        string emailAddress;
        string phoneNumber;
        string cmDeviceVersion;
        string cmServerVersion;
        string deviceOsVersion;
        string devicePlatform;
        string deviceModel;
        string comments;
        double rating;
        DateTime feedbackDate;

        /// <summary>
        /// Together these mark the user fields as ciphertext; DecryptFeedback resets them to false
        /// and 0 once the fields are plain.
        /// </summary>
        bool isClientEncrypted;
        int clientEncryptionVersion;

        /// <summary>
        /// Nullable, so an entry can exist without an id; the lifted comparison treats null to null
        /// as no change.
        /// </summary>
        public int? FeedbackId
        {
            get => feedbackId;
            set
            {
                if (feedbackId == value)
                    return;

                feedbackId = value;
                OnPropertyChanged<int?>(nameof(FeedbackId));
            }
        }

        public Guid B2CId
        {
            get => b2cId;
            set
            {
                if (b2cId == value)
                    return;

                b2cId = value;
                OnPropertyChanged<Guid>(nameof(B2CId));
            }
        }

        public string UserName
        {
            get => userName;
            set
            {
                // Culture-sensitive comparison: strings the current culture treats as equal leave
                // the field and its notification untouched; two nulls are equal, null and empty
                // are not.
                if (string.Equals(userName, value, StringComparison.CurrentCulture))
                    return;

                userName = value;
                OnPropertyChanged<string>(nameof(UserName));
            }
        }

        public string EmailAddress
        {
            get => emailAddress;
            set
            {
                if (string.Equals(emailAddress, value, StringComparison.CurrentCulture))
                    return;

                emailAddress = value;
                OnPropertyChanged<string>(nameof(EmailAddress));
            }
        }
        public string PhoneNumber
        {
            get => phoneNumber;
            set
            {
                if (string.Equals(phoneNumber, value, StringComparison.CurrentCulture))
                    return;

                phoneNumber = value;
                OnPropertyChanged<string>(nameof(PhoneNumber));
            }
        }

        public string CmDeviceVersion
        {
            get => cmDeviceVersion;
            set
            {
                if (string.Equals(cmDeviceVersion, value, StringComparison.CurrentCulture))
                    return;

                cmDeviceVersion = value;
                OnPropertyChanged<string>(nameof(CmDeviceVersion));
            }
        }
        public string CmServerVersion
        {
            get => cmServerVersion;
            set
            {
                if (string.Equals(cmServerVersion, value, StringComparison.CurrentCulture))
                    return;

                cmServerVersion = value;
                OnPropertyChanged<string>(nameof(CmServerVersion));
            }
        }

        public string DeviceOsVersion
        {
            get => deviceOsVersion;
            set
            {
                if (string.Equals(deviceOsVersion, value, StringComparison.CurrentCulture))
                    return;

                deviceOsVersion = value;
                OnPropertyChanged<string>(nameof(DeviceOsVersion));
            }
        }

        public string DevicePlatform
        {
            get => devicePlatform;
            set
            {
                if (string.Equals(devicePlatform, value, StringComparison.CurrentCulture))
                    return;

                devicePlatform = value;
                OnPropertyChanged<string>(nameof(DevicePlatform));
            }
        }

        public string DeviceModel
        {
            get => deviceModel;
            set
            {
                if (string.Equals(deviceModel, value, StringComparison.CurrentCulture))
                    return;

                deviceModel = value;
                OnPropertyChanged<string>(nameof(DeviceModel));
            }
        }

        public string Comments
        {
            get => comments;
            set
            {
                if (string.Equals(comments, value, StringComparison.CurrentCulture))
                    return;

                comments = value;
                OnPropertyChanged<string>(nameof(Comments));
            }
        }
        public double Rating
        {
            get => rating;
            set
            {
                // Exact double comparison: setting 3.5 over 3.5 raises nothing, but NaN never
                // equals itself, so assigning NaN always notifies.
                if (rating == value)
                    return;

                rating = value;
                OnPropertyChanged<double>(nameof(Rating));
            }
        }

        public DateTime FeedbackDate
        {
            get => feedbackDate;
            set
            {
                // DateTime.Equals compares ticks only, so two values with the same ticks but a
                // different Kind count as equal and raise no notification.
                if (DateTime.Equals(feedbackDate, value))
                    return;

                feedbackDate = value;
                OnPropertyChanged<DateTime>(nameof(FeedbackDate));
            }
        }

        public bool IsClientEncrypted
        {
            get => isClientEncrypted;
            set
            {
                if (isClientEncrypted == value)
                    return;

                isClientEncrypted = value;
                OnPropertyChanged<bool>(nameof(IsClientEncrypted));
            }
        }

        public int ClientEncryptionVersion
        {
            get => clientEncryptionVersion;
            set
            {
                if (clientEncryptionVersion == value)
                    return;

                clientEncryptionVersion = value;
                OnPropertyChanged<int>(nameof(ClientEncryptionVersion));
            }
        }

        /// <summary>
        /// A client-encrypted entry has its user fields decrypted in place under the stored
        /// passphrase; a plain entry is returned as it is.
        /// </summary>
        public async Task<FeedbackModel> DecryptFeedback()
        {
            // Plain entries come back as the same instance without the passphrase ever being read.
            if (!IsClientEncrypted)
                return this;
            // Fetched once and reused for all four fields.
            var passPhrase = await SystemServices.GetPassPhrase();
            // The using block disposes the Crypto instance even if a decrypt call throws.
            using (var crypto = new Crypto())
            {
                // Only these four fields are decrypted; device, version, rating and date fields
                // are left as they are. Assigning through the setters raises a change notification
                // for each field whose text changes.
                UserName = crypto.DecryptString(UserName, passPhrase);
                EmailAddress = crypto.DecryptString(EmailAddress, passPhrase);
                PhoneNumber = crypto.DecryptString(PhoneNumber, passPhrase);
                Comments = crypto.DecryptString(Comments, passPhrase);
            }
            // Cleared only after all four fields are replaced, so an exception above leaves
            // IsClientEncrypted true; clearing it stops a second call from decrypting plain text
            // again.
            IsClientEncrypted = false;
            ClientEncryptionVersion = 0;
            // Returns the same, now mutated instance rather than a copy.
            return this;
        }
    }
}
