/*
 * iOS push handler in which only storeRegisteredData does anything: it keeps the response in
 * PlayerPrefs under the same key the Android handler uses.
 */
using UnityEngine;

public class PushNotificationHandlerIOS : Singleton<PushNotificationHandlerIOS>, BasePushNotificationInterface
{
    // Use this for initialization
    public void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void registerPushService()
    {

    }

    public void unregisterPushService()
    {

    }

    public void storeRegisteredData(string responseString)
    {
        PlayerPrefs.SetString(Constraint.PrefKey.PushNotification_push_data, responseString);
    }
    
	public void sendPushDataToServer(string data)
    {

    }
}
