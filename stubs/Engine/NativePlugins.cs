// Stand-in for the VoxelBusters NativePlugins push service: registration answers on a later frame
// with a token made on this device, local notifications are kept and delivered when due, the badge
// number is kept and printed. Not the plugin's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    [Flags]
    public enum NotificationType { None = 0, Badge = 1, Sound = 2, Alert = 4 }

    public enum eNotificationRepeatInterval { NONE, MINUTE, HOUR, DAY, WEEK, MONTH, YEAR }

    public class CrossPlatformNotification
    {
        public class iOSSpecificProperties { public string AlertAction; }

        public class AndroidSpecificProperties
        {
            public string ContentTitle;
            public int BadgeCount;
            public string TickerText;
        }

        public string AlertBody;
        public DateTime FireDate;
        public eNotificationRepeatInterval RepeatInterval;
        public IDictionary UserInfo;
        public iOSSpecificProperties iOSProperties;
        public AndroidSpecificProperties AndroidProperties;
        public string ID;
    }

    public static class NPBinding
    {
        public static readonly NotificationService NotificationService = new NotificationService();
        public static readonly Utility Utility = new Utility();
    }

    public class Utility
    {
        public int badgeNumber;

        public void SetApplicationIconBadgeNumber(int badgeNumber)
        {
            this.badgeNumber = badgeNumber;
            Console.WriteLine("[Badge] " + badgeNumber);
        }
    }

    public class NotificationService
    {
        public delegate void RegisterForRemoteNotificationCompletion(string deviceToken, string error);
        public delegate void ReceivedNotificationResponse(CrossPlatformNotification notification);

        public static event RegisterForRemoteNotificationCompletion DidFinishRegisterForRemoteNotificationEvent;
        public static event ReceivedNotificationResponse DidLaunchWithLocalNotificationEvent;
        public static event ReceivedNotificationResponse DidLaunchWithRemoteNotificationEvent;
        public static event ReceivedNotificationResponse DidReceiveLocalNotificationEvent;
        public static event ReceivedNotificationResponse DidReceiveRemoteNotificationEvent;

        public NotificationType registeredTypes;
        public readonly List<CrossPlatformNotification> scheduled = new List<CrossPlatformNotification>();
        public readonly List<CrossPlatformNotification> delivered = new List<CrossPlatformNotification>();

        public void RegisterNotificationTypes(NotificationType types) { registeredTypes = types; }

        public void RegisterForRemoteNotifications()
        {
            // The token is two random GUIDs made here, new on every call, and it is answered on a
            // later frame with a null error, where the real service gets its token from the
            // platform's push service.
            string token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            EngineLoop.EveryFrame(() =>
            {
                DidFinishRegisterForRemoteNotificationEvent?.Invoke(token, null);
                return true;
            });
        }

        /// <summary>
        /// Only prints: no registration state changes here, where the plugin unregisters the app
        /// from remote notifications.
        /// </summary>
        public void UnregisterForRemoteNotifications() { Console.WriteLine("[Push] unregistered"); }

        public string ScheduleLocalNotification(CrossPlatformNotification notification)
        {
            notification.ID = Guid.NewGuid().ToString("N").Substring(0, 8);
            scheduled.Add(notification);
            Console.WriteLine("[Push] scheduled " + notification.ID + ": " + notification.AndroidProperties?.ContentTitle);
            if (scheduled.Count == 1)
                EngineLoop.EveryFrame(DeliverDue);
            return notification.ID;
        }

        bool DeliverDue()
        {
            foreach (CrossPlatformNotification n in scheduled.Where(n => n.FireDate <= DateTime.Now).ToList())
            {
                scheduled.Remove(n);
                if (n.RepeatInterval != eNotificationRepeatInterval.NONE)
                {
                    n.FireDate = Next(n.FireDate, n.RepeatInterval);
                    scheduled.Add(n);
                }
                Deliver(n, false, false);
            }
            return scheduled.Count == 0;
        }

        static DateTime Next(DateTime d, eNotificationRepeatInterval r)
        {
            switch (r)
            {
                case eNotificationRepeatInterval.MINUTE: return d.AddMinutes(1);
                case eNotificationRepeatInterval.HOUR: return d.AddHours(1);
                case eNotificationRepeatInterval.DAY: return d.AddDays(1);
                case eNotificationRepeatInterval.WEEK: return d.AddDays(7);
                case eNotificationRepeatInterval.MONTH: return d.AddMonths(1);
                default: return d.AddYears(1);
            }
        }

        /// <summary>A notification reaching the device: received while running, or the one the app was launched with.</summary>
        public void Deliver(CrossPlatformNotification notification, bool remote, bool launch)
        {
            delivered.Add(notification);
            Console.WriteLine("[Push] " + (launch ? "launched with " : "received ") + (remote ? "remote: " : "local: ") + notification.AlertBody);
            if (remote)
                (launch ? DidLaunchWithRemoteNotificationEvent : DidReceiveRemoteNotificationEvent)?.Invoke(notification);
            else
                (launch ? DidLaunchWithLocalNotificationEvent : DidReceiveLocalNotificationEvent)?.Invoke(notification);
        }

        public void CancelLocalNotification(string notificationID) { scheduled.RemoveAll(n => n.ID == notificationID); }
        public void CancelAllLocalNotification() { scheduled.Clear(); }

        public void ClearNotifications()
        {
            delivered.Clear();
            Console.WriteLine("[Push] notifications cleared");
        }
    }
}
