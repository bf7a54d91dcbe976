using CardManager.Models.Base;
using Cm.Common;
using System;

namespace CardManager.Models
{
    /// <summary>
    /// A Model that is placed into certain Encrypted Wrapper [Models] that that are used to store them completely outside of the normal SQLite Database.
    /// </summary>
    [Serializable]
    public class SecureNonDbProfileModel : BaseModel, IProfileListModel
    {
        Guid b2cId;
        /// <summary>
        /// If you use any BaseModel or Child of DataBaseUpdateModelContract Child, make sure you provide the asoociated KeyValue for the MobileApp User record
        /// </summary>
        public Guid B2CId
        {
            get => b2cId;
            set
            {
                // Guid is compared by value, so assigning an equal value raises no notification.
                if (b2cId == value)
                    return;

                b2cId = value;
                OnPropertyChanged<Guid>(nameof(B2CId));
            }
        }

        /// <summary>
        /// Starts with a fixed non-null value, so Pin never returns null on a new instance. Setting
        /// a string the current culture treats as equal raises nothing.
        /// </summary>
        string pin = "DEFAULT_PIN_PLACEHOLDER";
        /// <summary>
        /// This is the [PIN] & if using Encryption, the default Encryption Key === THIS VALUE OF [X]
        /// </summary>
        public string Pin
        {
            get => pin;
            set
            {
                if (string.Equals(pin, value, StringComparison.CurrentCulture))
                    return;

                pin = value;
                OnPropertyChanged<string>(nameof(Pin));
            }
        }

        /// <summary>
        /// Every settable property goes back to the value of a new profile.
        /// </summary>
        public void ResetDefaultValues()
        {
            new SecureNonDbProfileModel().CopyAll(this);
        }
    }
}
