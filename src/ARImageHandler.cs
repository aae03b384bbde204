/*
 * Fetches AR target metadata from the server and hands it back through RSG promises. Each request
 * goes through ServerConnector.Get with two callbacks. The success callback parses the JSON body
 * with LitJson and resolves, and rejects an empty body with NetworkException before any parsing.
 * The error callback logs the code and message and rejects.
 */
using System;
using System.Collections.Generic;
using LitJson;
using RSG;
using Vuforia;


public class ARImageHandler : Singleton<ARImageHandler>
{
    #region Log Method

    static void Log(string msg)
    {
        UnityEngine.Debug.Log("[ARImageHandler] " + msg);
    }

    static void LogWarning(string msg)
    {
        UnityEngine.Debug.LogWarning("[ARImageHandler] " + msg);
    }

    static void LogError(string msg)
    {
        UnityEngine.Debug.LogError("[ARImageHandler] " + msg);
    }

    #endregion

	[Obsolete]
    public static Promise<BaseARMetadataModel> getMetadata (string _trackerId)
    {
        var promise = new Promise<BaseARMetadataModel>();

        ServerConnector.Get($"getMetadata/{_trackerId}",
							(msg) =>
							{
                if (string.IsNullOrEmpty(msg))
                {
                    LogError("Empty response!");
                    promise.Reject(new NetworkException());
                    return;
                }

								var data = JsonMapper.ToObject<BaseARMetadataModel>(msg);

                promise.Resolve(data);
            },
            (errorCode, errorMsg) =>
            {
                LogError("error[" + errorCode + "] : " + errorMsg);

                promise.Reject(new Exception(errorMsg));
            });

        return promise;
    }

	/// <summary>
	/// Sends all ids in one request and resolves with the datas list of the parsed
	/// BaseARMetadataModel, not with the wrapper object itself.
	/// </summary>
	public static Promise<List<ARMetedataModel>> getMetadata(string[] _trackerIds)
	{
		var promise = new Promise<List<ARMetedataModel>>();

		// Each id is wrapped in double quotes and joined with commas, so {"a","b"} gives
		// id=["a","b"] and an empty array gives id=[]. The result is passed as the second argument
		// to Get.
		var IdsString = "id=[";
		for (int c = 0; c < _trackerIds.Length; ++c)
		{
			IdsString += $"\"{_trackerIds[c]}\"";
			if (c != _trackerIds.Length - 1)
			{
				IdsString += ",";
			}
		}
		IdsString += "]";

		ServerConnector.Get("getMetadataArr",
			IdsString,
			(msg) =>
			{
				if (string.IsNullOrEmpty(msg))
				{
					LogError("Empty response!");
					promise.Reject(new NetworkException());
					return;
				}

				var data = JsonMapper.ToObject<BaseARMetadataModel>(msg);

				promise.Resolve(data.datas);
			},
			(errorCode, errorMsg) =>
			{
				LogError("error[" + errorCode + "] : " + errorMsg);

				promise.Reject(new Exception(errorMsg));
			});

		return promise;
	}
}
