/*
 * Android push handler that calls static methods of a Java push class through AndroidJavaObject to
 * start, stop and resume the service, query whether it is enabled and set a quiet period. It also
 * stores the registration response in PlayerPrefs and reports the device to the server.
 */
using UnityEngine;

public class PushNotificationHandlerAOS : Singleton<PushNotificationHandlerAOS>, BasePushNotificationInterface
{
    AndroidJavaObject m_activity = new AndroidJavaObject("com.evdelix.unityutils.UnityUtils");
    AndroidJavaObject m_baidupush = new AndroidJavaObject("com.evdelix.unityutils.BaiduPush");

    public void registerPushService()
    {
         m_baidupush.CallStatic("startPush", gameObject.name, Constraint.Key.BaiduPushNotificationAppId);
    }

    public void unregisterPushService()
    {
        m_baidupush.CallStatic("stopPush");
    }

    public void resumePushService()
    {
        m_baidupush.CallStatic("resumePush");
    }

    public bool isPushEnabled()
    {
        return m_baidupush.CallStatic<bool>("isPushEnabled");
    }

    //Set the DND time, users won't receive any notification during this period
    public void setNoDisturbMode(int startHour, int startMinute, int endHour, int endMinute)
    {
        // Start and end times are passed through unchecked as hour and minute pairs.
        m_baidupush.CallStatic("setNoDisturbMode", startHour, startMinute, endHour, endMinute);
    }

    public void storeRegisteredData(string responseString)
    {
        // Each response overwrites the one stored before.
        PlayerPrefs.SetString(Constraint.PrefKey.PushNotification_push_data, responseString);
    }

    public void firstRequestPushNotificationRequest(string pushToken, string option) //INIT
    {
        // The device identifier is sent as deviceToken together with option; both outcomes are
        // only logged.
        ServerConnector.Get("setPush?deviceToken=" + SystemInfo.deviceUniqueIdentifier + "&option=" + option, delegate (string msg)
        {
            Debug.Log("Register Push Callback:  " + msg);
        }, delegate (int errorCode, string errorMsg)
        {
            Debug.Log("Register Push Callback:  " + errorMsg);
        });
    }
}
