/*
 * Downloads one fixed resource with WWW when the component starts, then logs the progress and
 * every response header.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestingController : MonoBehaviour
{
    WWW www = new WWW("http://www.evdelix.com/download/chinamap/thFTwG15Ii/image/oQFBp7v2VL/image");

    System.Collections.IEnumerator Start()
    {
        yield return www;
        while(!www.isDone)
        {
            Debug.Log(www.progress);
        }
        foreach(KeyValuePair<string,string> pair in www.responseHeaders)
        {
            // Logs the value first, then the key.
            Debug.Log(pair.Value + "=" + pair.Key);
        }
    }
}
