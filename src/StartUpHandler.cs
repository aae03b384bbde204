/*
 * Loads startup data and the list of zip versions from the server. The list is kept in a static
 * field that GetZipVersionDataById and CheckBundleUpdate read. Both fetches resolve three seconds
 * after a successful response and parse the body without an empty check.
 */
using System;
using LitJson;
using RSG;
using System.Collections.Generic;

public static class StartUpHandler
{
    static List<ZipVersion> m_zipVersions;
    public static List<ZipVersion> ZipVersions { get { return m_zipVersions; } }

    public static Promise<string> startUp ()
    {
        var promise = new Promise<string>();

        ServerConnector.Get("startup",
            (msg) =>
            {
                var data = JsonMapper.ToObject<BaseStartUpDataModel>(msg);
                Singleton<GeneralManager>.Instance.startUpData = data.data;

                // The startup data is stored at once, but the promise resolves with the raw JSON
                // only after a 3-second LeanTween delay.
                LeanTween.delayedCall(3.0f, () => 
                {
                    promise.Resolve(msg);
                });
                    
            },
            (errorCode, errorMsg) =>
            {
                promise.Reject(new Exception(errorMsg));
            });

        return promise;
    }

    public static Promise checkZipVersion()
    {
        var promise = new Promise();
        ServerConnector.Get("checkZipVersion",
            (msg) =>
            {
                var data = JsonMapper.ToObject<BaseZipVersionResponDataModel>(msg);
                m_zipVersions = data.data;

                LeanTween.delayedCall(3.0f, promise.Resolve);
            },
            (errorCode, errorMsg) =>
            {
                promise.Reject(new Exception(errorMsg));
            });

        return promise;
    }

    public static Promise<ZipVersion> GetZipVersionDataById(string _id)
    {
        Promise<ZipVersion> promise = new Promise<ZipVersion>();

        // Throws while checkZipVersion has not yet succeeded, since the list is still null; an
        // unknown id resolves with null.
        ZipVersion data = m_zipVersions.Find(d => d._id.Equals(_id));
        promise.Resolve(data);

        return promise;
    }

    /// <summary>
    /// Returns the entry's zipLink when the server's zipVersion is higher than the given one, else
    /// empty. For example, with an entry of zipVersion 3, version 2 gives the link and version 3
    /// gives empty.
    /// </summary>
    public static string CheckBundleUpdate(string _id, int version)
	{
        if (ZipVersions.Count <= 0)
        {
            return string.Empty;
        }

        ZipVersion data = m_zipVersions.Find(d => d._id.Equals(_id));

        // An id missing from the list gives null from Find, which means no update.
        if (data != null && data.zipVersion > version)
        {
            return data.zipLink;
        }
         
		return string.Empty;
	}
}
