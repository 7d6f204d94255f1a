/*
 * Wraps the VoxelBusters notification service and re-exposes its callbacks as UnityEvents that can
 * be set in the inspector. Awake stores the singleton, registers alert types with optional badge
 * and sound, and requests remote registration. The device token is kept in PlayerPrefs under
 * push_token, so registration is requested only while no token is stored. Service events are
 * subscribed in OnEnable and removed in OnDisable. Each handler logs the notification in debug
 * builds before forwarding it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using VoxelBusters.NativePlugins;

/// <summary>
/// Concrete subclasses of the generic UnityEvent, marked serializable so that these events can be
/// shown and wired in the inspector.
/// </summary>
[Serializable]
public class NotificationEvent : UnityEvent<CrossPlatformNotification>
{
}

[Serializable]
public class StringEvent : UnityEvent<string>
{
}

public class PushNotifications : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; SetBadgeNumber reads it through the static path, so an instance must have
    /// woken first.
    /// </summary>
    public static PushNotifications INSTANCE;

    //Variables
    public int badgeCount;

    //Remote
    [Header("Settings")] public bool remoteNotificationsEnabled = true;
    public bool badgesEnabled = true;
    public bool soundsEnabled = true;


    [Header("Events")] public StringEvent onError;

    public StringEvent onFinishRegisterForRemoteNotification;
    public StringEvent onUnRegisterFromRemoteNotification;

    public NotificationEvent onLaunchWithLocalNotification;
    public NotificationEvent onLaunchWithRemoteNotification;

    public NotificationEvent onReceiveLocalNotification;
    public NotificationEvent onReceiveRemoteNotification;

    /// <summary>
    /// Backed by PlayerPrefs, so the token persists across restarts; an empty string counts as
    /// having no token.
    /// </summary>
    public string pushToken
    {
        get { return PlayerPrefs.GetString("push_token"); }
        set { PlayerPrefs.SetString("push_token", value); }
    }

    //Built-In Methods

    void Awake()
    {
        INSTANCE = this;

        // Alert is always included, and badges and sounds are OR-ed in; with both enabled the
        // result is Alert|Badge|Sound.
        NotificationType _types = NotificationType.Alert;

        if (badgesEnabled)
            _types = _types | NotificationType.Badge;
        if (soundsEnabled)
            _types = _types | NotificationType.Sound;

        // The types are registered before any remote registration request is made.
        NPBinding.NotificationService.RegisterNotificationTypes(_types);

        if (remoteNotificationsEnabled)
        {
            Register();
        }
    }

    void OnEnable()
    {
        // These are the same handlers that OnDisable removes, so a disable and enable cycle leaves
        // one subscription for each event.
        NotificationService.DidFinishRegisterForRemoteNotificationEvent +=
            DidFinishRegisterForRemoteNotificationEvent;
        NotificationService.DidLaunchWithLocalNotificationEvent += DidLaunchWithLocalNotificationEvent;
        NotificationService.DidLaunchWithRemoteNotificationEvent += DidLaunchWithRemoteNotificationEvent;
        NotificationService.DidReceiveLocalNotificationEvent += DidReceiveLocalNotificationEvent;
        NotificationService.DidReceiveRemoteNotificationEvent += DidReceiveRemoteNotificationEvent;
    }

    void OnDisable()
    {
        NotificationService.DidFinishRegisterForRemoteNotificationEvent -=
            DidFinishRegisterForRemoteNotificationEvent;
        NotificationService.DidLaunchWithLocalNotificationEvent -= DidLaunchWithLocalNotificationEvent;
        NotificationService.DidLaunchWithRemoteNotificationEvent -= DidLaunchWithRemoteNotificationEvent;
        NotificationService.DidReceiveLocalNotificationEvent -= DidReceiveLocalNotificationEvent;
        NotificationService.DidReceiveRemoteNotificationEvent -= DidReceiveRemoteNotificationEvent;
    }

    //Public Methods

    public void Register()
    {
        // When a token is already stored, no request is made and the token is only logged in debug
        // builds.
        if (string.IsNullOrEmpty(pushToken))
        {
            NPBinding.NotificationService.RegisterForRemoteNotifications();
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(pushToken);
        }
    }

    public void UnRegister()
    {
        NPBinding.NotificationService.UnregisterForRemoteNotifications();
        // Listeners receive the old token before it is cleared.
        onUnRegisterFromRemoteNotification.Invoke(pushToken);
        pushToken = null;
    }

    public void ClearNotifications()
    {
        NPBinding.NotificationService.ClearNotifications();
    }

    public void CancelLocalNotification(string _notificationID = null)
    {
        // Passing null cancels every scheduled local notification.
        if (_notificationID != null)
            NPBinding.NotificationService.CancelLocalNotification(_notificationID);
        else
            NPBinding.NotificationService.CancelAllLocalNotification();
    }

    /// <summary>
    /// The title is used as the alert body, the iOS alert action and the Android content title. The
    /// fire time is the local time now plus _fireAfterSec seconds, and _userInfo is attached as
    /// given.
    /// </summary>
    public void CreateLocalNotification(string _title, Dictionary<string, string> _userInfo, long _fireAfterSec,
        eNotificationRepeatInterval _repeatInterval)
    {
        CrossPlatformNotification.iOSSpecificProperties _iOSProperties =
            new CrossPlatformNotification.iOSSpecificProperties();
        _iOSProperties.AlertAction = _title;

        CrossPlatformNotification.AndroidSpecificProperties _androidProperties =
            new CrossPlatformNotification.AndroidSpecificProperties();
        _androidProperties.ContentTitle = _title;

        CrossPlatformNotification _notification = new CrossPlatformNotification();
        _notification.AlertBody = _title;
        _notification.FireDate = DateTime.Now.AddSeconds(_fireAfterSec);
        _notification.RepeatInterval = _repeatInterval;
        _notification.UserInfo = _userInfo;
        _notification.iOSProperties = _iOSProperties;
        _notification.AndroidProperties = _androidProperties;

        NPBinding.NotificationService.ScheduleLocalNotification(_notification);
    }

    public static void SetBadgeNumber(int _badgeNumber)
    {
        // Only a changed count reaches the native badge call; the cached count starts from its
        // serialized value.
        if (INSTANCE.badgeCount != _badgeNumber)
        {
            INSTANCE.badgeCount = _badgeNumber;
            VoxelBusters.NativePlugins.NPBinding.Utility.SetApplicationIconBadgeNumber(_badgeNumber);
        }
    }

    //Private Methods

    private void DidReceiveRemoteNotificationEvent(CrossPlatformNotification _notification)
    {
        PrintNotification(_notification);
        onReceiveRemoteNotification.Invoke(_notification);
    }

    private void DidReceiveLocalNotificationEvent(CrossPlatformNotification _notification)
    {
        PrintNotification(_notification);
        onReceiveLocalNotification.Invoke(_notification);
    }

    private void DidLaunchWithRemoteNotificationEvent(CrossPlatformNotification _notification)
    {
        PrintNotification(_notification);
        onLaunchWithRemoteNotification.Invoke(_notification);
    }

    private void DidLaunchWithLocalNotificationEvent(CrossPlatformNotification _notification)
    {
        PrintNotification(_notification);
        onLaunchWithLocalNotification.Invoke(_notification);
    }

    private void DidFinishRegisterForRemoteNotificationEvent(string _deviceToken, string _error)
    {
        // A null error counts as success even if the token is empty; any non-null error goes to
        // onError and nothing is stored.
        if (_error == null)
        {
            pushToken = _deviceToken;
            onFinishRegisterForRemoteNotification.Invoke(_deviceToken);
            if (Debug.isDebugBuild)
                Debug.Log(pushToken);
        }
        else
        {
            onError.Invoke(_error);
            if (Debug.isDebugBuild)
                Debug.LogWarning("DidFinishRegisterError: " + _error);
        }
    }

    private void PrintNotification(CrossPlatformNotification _notification)
    {
        // Outside debug builds the method returns at once. UserInfo is iterated as non-generic
        // DictionaryEntry pairs and is skipped when null.
        if (!Debug.isDebugBuild) return;

        Debug.Log("AlertBody: " + _notification.AlertBody);
        if (_notification.UserInfo != null)
        {
            foreach (System.Collections.DictionaryEntry _entry in _notification.UserInfo)
                Debug.Log("UserInfo: " + _entry.Key + ":" + _entry.Value);
        }

        Debug.Log("AndroidProperties.ContentTitle: " + _notification.AndroidProperties.ContentTitle);
        Debug.Log("AndroidProperties.BadgeCount: " + _notification.AndroidProperties.BadgeCount);
        Debug.Log("AndroidProperties.TickerText: " + _notification.AndroidProperties.TickerText);
    }
}
