// Stand-in for Plugin.LocalNotification (not served here): written from the app's callers. Show
// keeps the scheduled request (one per NotificationId, a later one replaces it); nothing is shown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.LocalNotification
{
    public class NotificationRequestSchedule
    {
        public DateTime? NotifyTime { get; set; }
    }

    public class NotificationRequest
    {
        public int NotificationId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public NotificationRequestSchedule Schedule { get; set; } = new NotificationRequestSchedule();
    }

    public class NotificationCenter
    {
        readonly List<NotificationRequest> scheduled = new List<NotificationRequest>();

        public static NotificationCenter Current { get; } = new NotificationCenter();

        /// <summary>The requests scheduled so far.</summary>
        public IReadOnlyList<NotificationRequest> ScheduledRequests { get { lock (scheduled) return scheduled.ToList(); } }

        public Task<bool> Show(NotificationRequest request)
        {
            lock (scheduled)
            {
                scheduled.RemoveAll(r => r.NotificationId == request.NotificationId);
                scheduled.Add(request);
            }
            return Task.FromResult(true);
        }
    }
}
