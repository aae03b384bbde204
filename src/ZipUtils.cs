/*
 * Extracts a zip archive through lzip and reports success to a callback. Decompress allocates the
 * two progress arrays, sized by the caller's file count, and checks both paths. It then constructs
 * an instance whose constructor calls lzip and the callback before returning. The arrays are
 * static, so every instance's Progress and Progress2 point at those of the latest Decompress call.
 */
using UnityEngine;
using System;

public class ZipUtils 
{
    private int zres;
    private float t1, t;

    static int[] progress;
    static int[] progress2;

    /// <summary>
    /// With unZip false nothing runs and the callback is never called; Decompress always passes
    /// true.
    /// </summary>
    ZipUtils (string zipfilePath, string exportLocation, bool unZip, Action<bool> callback)
	{
        if (unZip)
        {
            Log("Start Decompress file :\n" + zipfilePath + "\nto :\n" + exportLocation);

            int res = lzip.decompress_File(zipfilePath, exportLocation, progress, (byte[])null, progress2);
            Log(res == 1 ? "multithreaded ok" : "multithreaded error: " + res);
            // Tells the callback whether lzip returned 1 (success).
            callback(res == 1);
        }
    }

    public int[] Progress { get { return progress; } }
    public int[] Progress2 { get { return progress2; } }

    public static ZipUtils Decompress(int fileCount, string zipfilePath, string exportLocation, Action<bool> callback)
	{
        // The arrays are replaced before the path checks, so even a call that throws resets them.
        progress = new int[fileCount];
        progress2 = new int[fileCount];

        if (string.IsNullOrEmpty (zipfilePath)) {
			// Both checks throw ArgumentNullException for an empty string as well as for null.
			throw new ArgumentNullException ("zipfilePath");
		}

		if (string.IsNullOrEmpty (exportLocation)) {
			throw new ArgumentNullException ("exportLocation");
		}

		return new ZipUtils (zipfilePath, exportLocation, true, callback);
    }

	#region Helper
	void Log(string msg)
	{
		Debug.LogFormat("[ZipUtils] - {0}", msg);
	}
	void LogWarning(string msg)
	{
		Debug.LogWarningFormat("[ZipUtils] - {0}", msg);
	}
	void LogError(string msg)
	{
		Debug.LogErrorFormat("[ZipUtils] - {0}", msg);
	}
	#endregion
}
