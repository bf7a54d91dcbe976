/*
 * Holds one log entry: the user id, app and device details, the message with its source, method
 * and error type, an inner error's type and message, a log type number, a stack trace and a date.
 * Each setter stores a changed value and calls OnPropertyChanged with the property name, returning
 * early when the value is the same. DecryptLog returns the instance synchronously, unlike the
 * awaited DecryptFeedback.
 */
using CardManager.Models.Base;
using System;

namespace CardManager.Models
{
    public class LogModel : BaseModel
    {
        /// <summary>
        /// Nullable id: null equals null under lifted ==, so resetting an unset id raises nothing,
        /// while 0 and null differ and do notify.
        /// </summary>
        int? logId;
        /// <summary>
        /// Guid compares by value, so assigning an equal Guid built elsewhere raises no
        /// notification.
        /// </summary>
        Guid b2cId;
        string cmDeviceVersion;
        string cmServerVersion;
        string deviceOsVersion;
        string devicePlatform;
        string deviceModel;
        string message;
        DateTime logDate;
        string source;
        string errorType;
        string method;
        /// <summary>
        /// The inner pair is independent of ErrorType and Message; nothing here fills one from the
        /// other.
        /// </summary>
        string innerErrorType;
        string innerMessage;
        int logTypeId;
        string stackTrace;

        public int? LogId
        {
            get => logId;
            set
            {
                if (logId == value)
                    return;

                logId = value;
                OnPropertyChanged<int?>(nameof(LogId));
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

        /// <summary>
        /// These version and device fields match FeedbackModel's set, and each is compared
        /// culture-sensitively like the other strings.
        /// </summary>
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

        public string Message
        {
            get => message;
            set
            {
                // Culture-sensitive check; null and empty strings differ, so changing one to the
                // other notifies.
                if (string.Equals(message, value, StringComparison.CurrentCulture))
                    return;

                message = value;
                OnPropertyChanged<string>(nameof(Message));
            }
        }

        public DateTime LogDate
        {
            get => logDate;
            set
            {
                // Ticks-only comparison: a UTC and a local DateTime with identical ticks count as
                // equal, and the setter returns early.
                if (DateTime.Equals(logDate, value))
                    return;

                logDate = value;
                OnPropertyChanged<DateTime>(nameof(LogDate));
            }
        }

        public string Source
        {
            get => source;
            set
            {
                // Setters store text as given without trimming; the culture comparison is
                // case-sensitive, so "Api" replacing "api" notifies.
                if (string.Equals(source, value, StringComparison.CurrentCulture))
                    return;

                source = value;
                OnPropertyChanged<string>(nameof(Source));
            }
        }

        public string ErrorType
        {
            get => errorType;
            set
            {
                if (string.Equals(errorType, value, StringComparison.CurrentCulture))
                    return;

                errorType = value;
                OnPropertyChanged<string>(nameof(ErrorType));
            }
        }

        public string Method
        {
            get => method;
            set
            {
                if (string.Equals(method, value, StringComparison.CurrentCulture))
                    return;

                method = value;
                OnPropertyChanged<string>(nameof(Method));
            }
        }
        public string InnerErrorType
        {
            get => innerErrorType;
            set
            {
                if (string.Equals(innerErrorType, value, StringComparison.CurrentCulture))
                    return;

                innerErrorType = value;
                OnPropertyChanged<string>(nameof(InnerErrorType));
            }
        }

        public string InnerMessage
        {
            get => innerMessage;
            set
            {
                if (string.Equals(innerMessage, value, StringComparison.CurrentCulture))
                    return;

                innerMessage = value;
                OnPropertyChanged<string>(nameof(InnerMessage));
            }
        }

        public int LogTypeId
        {
            get => logTypeId;
            set
            {
                // Plain int with no range check; any number, including 0 or a negative, is stored.
                if (logTypeId == value)
                    return;

                logTypeId = value;
                OnPropertyChanged<int>(nameof(LogTypeId));
            }
        }

        /// <summary>
        /// Only a stored string; nothing in this class captures a trace.
        /// </summary>
        public string StackTrace
        {
            get => stackTrace;
            set
            {
                if (string.Equals(stackTrace, value, StringComparison.CurrentCulture))
                    return;

                stackTrace = value;
                OnPropertyChanged<string>(nameof(StackTrace));
            }
        }

        /// <summary>
        /// Log rows carry no client encryption, so the entry is already plain.
        /// </summary>
        public LogModel DecryptLog()
        {
            // Returns this rather than a copy, so a caller expecting a separate decrypted object
            // gets the same reference.
            return this;
        }

    }
}
