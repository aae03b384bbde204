/// <summary>
/// A platform's push service registration.
/// </summary>
public interface BasePushNotificationInterface
{
    void registerPushService();
    void unregisterPushService();
    void storeRegisteredData(string responseString);
}
