// Stand-in for Xamarin.Essentials Permissions (every permission is granted), Vibration and
// HapticFeedback (no motor here: they do nothing).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePermission { }
        public class Camera : BasePermission { }
        public class Photos : BasePermission { }
        public class StorageRead : BasePermission { }
        public class StorageWrite : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Granted);

        /// <summary>
        /// No prompt is shown: Xamarin.Essentials asks the user and reports the answer, while this
        /// stub returns Granted at once.
        /// </summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Granted);
    }

    public static class Vibration
    {
        public static void Vibrate(TimeSpan duration) { }
    }

    public enum HapticFeedbackType { Click, LongPress }

    public static class HapticFeedback
    {
        public static void Perform(HapticFeedbackType type = HapticFeedbackType.Click) { }
    }
}
