using UnityEngine;

public class PushNotificationManager : Singleton<PushNotificationManager>
{
    public delegate void onMessageCallback();

    public delegate void onBindCallback();
    public delegate void onUnbindCallback();

    public BasePushNotificationInterface notificationHandler;

    public void Start()
    {
#if (UNITY_EDITOR || UNITY_ANDROID)
        notificationHandler = gameObject.AddComponent<PushNotificationHandlerAOS>();
#elif(UNITY_IOS)
        notificationHandler = gameObject.AddComponent<PushNotificationHandlerIOS>();
#endif

        if (notificationHandler != null)
        {
            notificationHandler.registerPushService();
        }
    }


    public void onRegisteredDataReceived(string str)
    {
        if (notificationHandler != null)
        {
            notificationHandler.storeRegisteredData(str);
        }
    }

    public void RegisterPushNotification()
    {
        if (notificationHandler != null)
        {
            notificationHandler.registerPushService();
        }
    }

    public void UnregisterPushNotification()
    {
        if (notificationHandler != null)
        {
            notificationHandler.unregisterPushService();
        }
    }

    /// <summary>
    /// Android only
    /// </summary>
    public void onPushMessageReceived(string str)
    {
    }

    private void onBind(string jsonData) { }

    private void onUnbind(string jsonData) { }

    private void onMessage(string jsonData) { }

}
