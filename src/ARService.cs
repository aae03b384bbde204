/*
 * StartService returns a promise that is already resolved and reads neither the two inspector-set
 * Vuforia camera fields nor the data set type.
 */
using Vuforia;
using RSG;

public class ARServiceDataSet 
{
    public enum Type
    {
        multi,
        single
    }

    public ARServiceDataSet.Type type;
}
public class ARService : Singleton<ARService>
{
    [UnityEngine.SerializeField]
    private VuforiaBehaviour multiTargetCam;

    [UnityEngine.SerializeField]
    private VuforiaBehaviour singleTargetCam;

    public Promise StartService()
    {
        Promise promise = new Promise();
        promise.Resolve();
        return promise;
    }
}
