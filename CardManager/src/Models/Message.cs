/*
 * Holds a message row: two integer ids, the message text, a deleted flag, and who last changed it
 * and when, with change notification on each setter.
 */
using CardManager.Models.Base;
using System;

namespace CardManager.Models
{
    public class Message : BaseModel
    {
        /// <summary>
        /// Ident and MsgID are separate ints; neither setter links or checks one against the other.
        /// </summary>
        int ident;
        int msgID;
        string messageText;
        bool isDeleted;
        string lastModifiedBy;
        DateTime? lastModifiedDate;

        public int Ident
        {
            get => ident;
            set
            {
                if (ident == value)
                    return;

                ident = value;
                OnPropertyChanged<int>(nameof(Ident));
            }
        }

        public int MsgID
        {
            get => msgID;
            set
            {
                if (msgID == value)
                    return;

                msgID = value;
                OnPropertyChanged<int>(nameof(MsgID));
            }
        }

        /// <summary>
        /// The public name MsgText differs from its field messageText; the notification uses
        /// nameof(MsgText), so bindings must use MsgText.
        /// </summary>
        public string MsgText
        {
            get => messageText;
            set
            {
                if (string.Equals(messageText, value, StringComparison.CurrentCulture))
                    return;

                messageText = value;
                OnPropertyChanged<string>(nameof(MsgText));
            }
        }

        public bool IsDeleted
        {
            get => isDeleted;
            set
            {
                // IsDeleted is a stored flag only; setting it removes nothing.
                if (isDeleted == value)
                    return;

                isDeleted = value;
                OnPropertyChanged<bool>(nameof(IsDeleted));
            }
        }

        public string LastModifiedBy
        {
            get => lastModifiedBy;
            set
            {
                if (string.Equals(lastModifiedBy, value, StringComparison.CurrentCulture))
                    return;

                lastModifiedBy = value;
                OnPropertyChanged<string>(nameof(LastModifiedBy));
            }
        }
        public DateTime? LastModifiedDate
        {
            get => lastModifiedDate;
            set
            {
                // Nullable.Equals treats null to null as no change, notifies on null to a date or
                // back, and compares two dates by ticks.
                if (Nullable.Equals(lastModifiedDate, value))
                    return;

                lastModifiedDate = value;
                OnPropertyChanged<DateTime?>(nameof(LastModifiedDate));
            }
        }
    }
}
