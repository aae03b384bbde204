/*
 * Two static helpers: a device identifier built once and kept in PlayerPrefs, and a check for
 * network reachability.
 */
using UnityEngine;
using System;

public static class UtilTools {
    /// <summary>
    /// General unique ID
    /// Make UUID for players and clients
    /// </summary>
    /// <returns></returns>
    public static string GetUniqueID()
    {
        // A fresh ID is composed on every call, but it is stored and returned only when
        // PlayerPrefs holds none under the key. After that, every call returns the stored value.
        try
        {
            System.Random rng = new System.Random();
            DateTime epochStart = new System.DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc);
            double timestamp = (DateTime.UtcNow - epochStart).TotalSeconds;

            // Five dash-joined parts: the first three letters of the system language and platform
            // names, upper-cased. Then seconds since the offset epoch, game time in microseconds
            // and a random number, each in hex. A name under three letters makes Substring throw,
            // and the catch returns an empty string.
            string uniqueID =
                Application.systemLanguage.ToString().Substring(0, 3).ToUpper() + "-" +
                Application.platform.ToString().Substring(0, 3).ToUpper() + "-" +
                String.Format("{0:X}", Convert.ToInt32(timestamp)) + "-" +
                String.Format("{0:X}", Convert.ToInt64(Time.time * 1000000)) + "-" +
                String.Format("{0:X}", rng.Next(1000000000));

            // Pads with '0' to at least 36 characters; a longer ID is left as it is.
            uniqueID = uniqueID.PadRight(36, '0');

            if (PlayerPrefs.GetString(Constraint.PrefKey.Authorization_unique_id).Length > 0)
                uniqueID = PlayerPrefs.GetString(Constraint.PrefKey.Authorization_unique_id);
            else
            {
                Debug.Log("Generated Unique ID: " + uniqueID);
                PlayerPrefs.SetString(Constraint.PrefKey.Authorization_unique_id, uniqueID);
            }
            return uniqueID;
        }
        catch (Exception ex)
        {
            Debug.LogError("[UtilTools] GetUniqueID() error, ex:" + ex);
            return String.Empty;
        }
    }

    static public bool CheckNetworkConnection()
    {
        // True for any reachability other than NotReachable; this reflects only the device's
        // connection type, not whether a server answers.
        return !(NetworkReachability.NotReachable == Application.internetReachability);
    }
}
