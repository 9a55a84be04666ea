// Stand-in for Prime31 Etcetera for Android (notifications, store review): records what it was asked to do.
using System.Collections.Generic;

namespace Prime31 {
    public class AndroidNotificationConfiguration {
        public string title;
        public string largeIcon, smallIcon, groupKey;
        public int color;

        public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText) {
            this.title = title;
        }
    }

    public static class EtceteraAndroid {
        /// <summary>Host-side record: every notification scheduled, by id (ids count from 1).</summary>
        public static readonly Dictionary<int, AndroidNotificationConfiguration> ScheduledNotifications = new Dictionary<int, AndroidNotificationConfiguration>();
        /// <summary>Host-side record: the ids cancelled, in order.</summary>
        public static readonly List<int> CancelledNotifications = new List<int>();
        /// <summary>Host-side record: review prompts shown (title) and review-state resets.</summary>
        public static readonly List<string> ReviewPromptsShown = new List<string>();
        public static int ReviewResets;

        static int _nextId = 1;

        public static int scheduleNotification(AndroidNotificationConfiguration config) {
            ScheduledNotifications[_nextId] = config;
            return _nextId++;
        }

        public static void cancelNotification(int notificationId) { CancelledNotifications.Add(notificationId); }

        public static void resetAskForReview() { ReviewResets++; }

        public static void askForReviewNow(string title, string message, bool isAmazonAppStore) { ReviewPromptsShown.Add(title); }

        /// <summary>Host hook: clears the records and the id counter.</summary>
        public static void ResetStandIn() {
            ScheduledNotifications.Clear(); CancelledNotifications.Clear(); ReviewPromptsShown.Clear(); ReviewResets = 0; _nextId = 1;
        }
    }
}
