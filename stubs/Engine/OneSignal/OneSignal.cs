// Stand-in for the OneSignal push SDK (Unity SDK 2.x): plain, no push service; the player id comes from ONESIGNAL_PLAYER_ID.
using System;

public class OSNotification
{
}

public class OneSignal
{
    public delegate void IdsAvailableCallback(string playerID, string pushToken);
    public delegate void NotificationReceived(OSNotification notification);

    public enum OSInFocusDisplayOption
    {
        None
    }

    public class UnityBuilder
    {
        NotificationReceived notificationReceivedDelegate;

        public UnityBuilder HandleNotificationReceived(NotificationReceived inNotificationReceivedDelegate)
        {
            // The handler is kept but never called here.
            notificationReceivedDelegate = inNotificationReceivedDelegate;
            return this;
        }

        public void EndInit()
        {
            builder = this;
        }
    }

    static UnityBuilder builder;

    public static OSInFocusDisplayOption inFocusDisplayType { get; set; }

    public static UnityBuilder StartInit(string appID)
    {
        // appID is ignored; the SDK registers with it.
        return new UnityBuilder();
    }

    public static void IdsAvailable(IdsAvailableCallback inIdsAvailableDelegate)
    {
        inIdsAvailableDelegate(Environment.GetEnvironmentVariable("ONESIGNAL_PLAYER_ID") ?? "local-test-player", null);
    }
}
