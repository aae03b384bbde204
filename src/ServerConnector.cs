using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#if UNITY_IOS
#endif

public class ServerConnector : Singleton<ServerConnector>
{
    protected bool inRequest = false;
    protected List<RequestObject> requestList = new List<RequestObject>();
    private bool m_isEnabled = false;

    public static string Server
    {
        get 
        {
            if (m_serverURL == string.Empty)
            {
                LogError("Server not setted");
            }
            return m_serverURL;
        }
        
        set
        {
            m_serverURL = value;
        }
    }
    
    public static int requestCount
    {
        get
        {
            return Instance.requestList.Count;
        }
    }

    /// <summary>
    /// Enable or disable server connection
    /// </summary>
    public static bool isEnabled
    {
        get { return Instance.m_isEnabled; }
        set { Instance.m_isEnabled = value; }
    }

    protected void send(RequestObject o, bool first = false)
    {
        addQueue(o, first);
    }

    private void addQueue(RequestObject ro, bool first)
    {
        if (!first)
        {
            requestList.Add(ro);
        }
        else
        {
            requestList.Insert(0, ro);
        }
        notifyChanges();
    }

    public static string DictionaryToParameters(Dictionary<string, string> dict)
    {
        if (dict == null)
        {
            return string.Empty;
        }
        string result = string.Empty;

        foreach (KeyValuePair<string, string> entry in dict)
        {
            result += entry.Key + "=" + entry.Value + "&";
        }
        if (result.Length > 0)
        {
            result = result.Substring(0, result.Length - 1);
        }
        return result;
    }

    protected void notifyChanges()
    {
        if (inRequest)
        {
            return;
        }

        if (requestList.Count > 0)
        {
            inRequest = true;
            SendRequest(requestList.First());
        }
    }

    protected void SendRequest(RequestObject request)
    {
        string url = request.Server + request.UriPath;

        WWW www;

        request.headers = new Dictionary<string, string>();
        if (UserHandler.getAccessToken() != null)
        {
            request.headers.Add("token", UserHandler.getAccessToken());
        }

        switch (request.Method)
        {
            case RequestObject.RequestMode.POST:
                switch (request.ParamMode)
                {
                    case RequestObject.ParameterMode.JSON:
                        request.headers.Add("Content-Type", "raw");
                        break;
                }
                break;
            case RequestObject.RequestMode.PUT:
                request.headers.Add("X-HTTP-Method-Override", "PUT");
                switch (request.ParamMode)
                {
                    case RequestObject.ParameterMode.JSON:
                        request.headers.Add("Content-Type", "raw");
                        break;
                }
                break;
        }

        var wwwForm = new WWWForm();
        
        switch (request.Method)
        {
            case RequestObject.RequestMode.POST:
            case RequestObject.RequestMode.PUT:
     
                switch (request.ParamMode)
                {
                    case RequestObject.ParameterMode.JSON:
                        var bytes = System.Text.Encoding.ASCII.GetBytes(request.payloadStr.ToCharArray());
                        if (bytes.Length > 0)
                        {
                            request.body = System.Text.Encoding.UTF8.GetBytes(request.payloadStr);
                        }
                        else
                        {
                             wwwForm.AddField("test", "test");
                            request.body = wwwForm.data;
                        }
                        break;
                    case RequestObject.ParameterMode.PARAMS:
                        var dict = request.Payload as Dictionary<string, string>;
                        if (dict != null)
                        {
                            foreach (var field in dict)
                            {
                                wwwForm.AddField(field.Key, field.Value);
                            }
                        }

                        if (wwwForm.data.Length < 1)
                        {
                            wwwForm.AddField("test", "test");
                        }
                        request.body = wwwForm.data;

                        break;
                }
                break;
            default:
                request.body = null;
                break;
        }

        request.headers.Add("Content-Length", ((request.body == null) ? 0 : request.body.Length).ToString());
        www = new WWW(url, request.body, request.headers);
        StartCoroutine(ResponseHandler(www, request));
    }

    protected void LogNetworkData(WWW httpRequest, RequestObject ro)
    {
        string responseBody = httpRequest.text != null ? httpRequest.text : "N/A";
        string requestHeaders = string.Empty;
        foreach (KeyValuePair<string, string> entry in ro.headers )
        {
            requestHeaders += "\n" + entry.Key + ": " + (entry.Key == "token" ? "***" : entry.Value);
        }
        string responseHeaders = string.Empty;
        foreach (KeyValuePair<string, string> entry in httpRequest.responseHeaders)
        {
             responseHeaders += "\n" + entry.Key + ": " + entry.Value;
        }
        string requestBody = string.Empty;
        if (ro.body != null && ro.body.Length > 0)
        {
            requestBody = System.Text.Encoding.Default.GetString(ro.body);
        }

        Debug.LogFormat(
            "==== Network Logging Start ====\n" +
            "Uri: {0}\n" +
            "Actual Uri: {1}\n" +
            "Method: {2}\n" +
            "\n=== Request Header ===" +
            "{3}\n" +
            "=== Request Body ===\n" +
            "{4}\n" +
            "\n=== Response Header ===" +
            "{5}\n" +
            "=== Response Body ===\n" +
            "{6})\n" +
            "\n==== Network Logging End====",
            WWW.UnEscapeURL(httpRequest.url), httpRequest.url, ro.Method.ToString(), requestHeaders, requestBody,
            responseHeaders, responseBody);

        if (httpRequest.error != null)
        {
            LogError("www.error=" + httpRequest.error);
            Singleton<DialogManager>.Instance.CloseLoadingCanvas();
            Singleton<DialogManager>.Instance.ShowSystemDialog(Constraint.ErrorMsg.ErrorTitle, Constraint.ErrorMsg.InternetConnectionFail,
                    (CustomDialogAction cda) => 
                    {   
                        Singleton<SceneHelper>.Instance.ReloadScene(); 
                    }
                );
        }
    }

    public static int getStatusCode(WWW request)
    {
        int statusCode = 0;
        if (request.responseHeaders == null)
        {
            Debug.LogError("no response headers.");
        }
        else
        {
            if (!request.responseHeaders.ContainsKey("STATUS"))
            {
                Debug.LogError("response headers has no STATUS.");
            }
            else
            {
                statusCode = parseResponseCode(request.responseHeaders["STATUS"]);
            }
        }
        return statusCode;
    }

    public static int parseResponseCode(string statusLine)
    {
        int code = 0;
        string[] components = statusLine.Split(' ');
        if (components.Length < 3)
        {
            Debug.LogError("invalid response status: " + statusLine);
        }
        else
        {
            if (!int.TryParse(components[1], out code))
            {
                Debug.LogError("invalid response code: " + components[1]);
            }
        }
        return code;
    }

    protected IEnumerator ResponseHandler(WWW httpRequest, RequestObject ro)
    {
        ro.trial++;
        yield return httpRequest;

        LogNetworkData(httpRequest, ro);

        var status = 0;
        string msg = null;

        if (httpRequest.text != null)
        {
            status = getStatusCode(httpRequest);
            msg = httpRequest.text;
        }

        if (httpRequest.text != null && status == 200)
        {
            if (m_isEnabled)
            {
                if (ro.onSuccess != null)
                {
                    ro.onSuccess(msg);
                }
                this.requestList.Remove(ro);
            }
        }
        else if (httpRequest.text != null && status != 200)
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                if (m_isEnabled)
                {
                    APIStandardError err = JsonUtility.FromJson<APIStandardError>(msg);
                    if (err != null)
                    {
                        LogError(string.Format("[HTTP Server Error] [{0}] - {1}\n{2}", err.code, ro.UriPath, err.msg));
                    }
                        
                    if (err != null && err.code == 601)
                    {
                        UserHandler.logout().Catch((System.Exception ex) => 
                        {                           
                            Singleton<DialogManager>.Instance.ShowSystemDialog(Constraint.ErrorMsg.ErrorTitle, ex.Message);
                        }).Done((bool isLogout) => 
                        {
                            if (!Singleton<SceneHelper>.Instance.CurrentScene.Equals(Constraint.Scene.Splash)
                            && !Singleton<SceneHelper>.Instance.CurrentScene.Equals(Constraint.Scene.Login)
                            && !Singleton<SceneHelper>.Instance.CurrentScene.Equals(Constraint.Scene.Loader))
                            {
                                Singleton<DialogManager>.Instance.ShowSystemDialog( Constraint.ErrorMsg.ErrorTitle, Constraint.ErrorMsg.InvalidLogin, 
                                (CustomDialogAction cda) => 
                                {   
                                    Singleton<SceneHelper>.Instance.LoadSceneAsync(Constraint.Scene.Splash, true); 
                                });
                            }
                        });
                    }

                    if (ro.onFail != null)
                    {
                        if (err != null)
                        {
                            ro.onFail(err.code, err.msg);
                        }
                        else
                        {
                            ro.onFail(status, msg);
                        }
                    }
                    this.requestList.Remove(ro);
                }
            }
            else
            {
                this.requestList.Remove(ro);
            }
        }
        else if (ro.trial >= 3)
        {
            LogError(string.Format("[HTTP Connect Error2] [{0}] - {1} - {2}", status, ro.UriPath, httpRequest.text));
            if (!ro.ignoreNetwork)
            {
                m_isEnabled = false;
            }
            else
            {
                // remove the request and call onFail
                this.requestList.Remove(ro);
                if (ro.onFail != null)
                {
                    ro.onFail(status, msg);
                }
            }
        }

        inRequest = false;

        if (m_isEnabled)
        {
            notifyChanges();
        }
    }

    public static void Get(string url, RequestObject.Callback _onSuccess, RequestObject.ErrorCallback _onFail, string server = null, bool ignoreNetwork = false)
    {
        RequestObject ro = new RequestObject(RequestObject.RequestMode.GET, url, null);
        ro.onSuccess = _onSuccess;
        ro.onFail = _onFail;
        ro.UriPath = url;
        ro.Server = server == null ? BuildSettings.CMS_SERVER : server;
        ro.ignoreNetwork = ignoreNetwork;
        ro.APIMode = RequestObject.APIType.GameAPI;
        ServerConnector.Instance.send(ro,false);
    }

    public static void Get(string url, string payload, RequestObject.Callback _onSuccess, RequestObject.ErrorCallback _onFail, string server = null, bool ignoreNetwork = false)
    {
        RequestObject ro = new RequestObject(RequestObject.RequestMode.GET, url + "?" + payload, null);
        ro.onSuccess = _onSuccess;
        ro.onFail = _onFail;
        ro.Server = server == null ? BuildSettings.CMS_SERVER : server;
        ro.ignoreNetwork = ignoreNetwork;
        ro.APIMode = RequestObject.APIType.GameAPI;
        ServerConnector.Instance.send(ro,false);
    }

    public static void Post(string url, object payload, RequestObject.Callback _onSuccess, RequestObject.ErrorCallback _onFail, string server = null, bool ignoreNetwork = false)
    {
        RequestObject ro = new RequestObject(RequestObject.RequestMode.POST, url, null);
        ro.onSuccess = _onSuccess;
        ro.onFail = _onFail;
        ro.UriPath = url;
        ro.Server = server == null ? BuildSettings.CMS_SERVER : server;
        ro.ignoreNetwork = ignoreNetwork;
        ro.ParamMode = RequestObject.ParameterMode.PARAMS;
        ro.Payload = payload;
        ro.APIMode = RequestObject.APIType.GameAPI;
        ServerConnector.Instance.send(ro,false);
    }

    public static void Put(string url, object payload, RequestObject.Callback _onSuccess, RequestObject.ErrorCallback _onFail, string server = null, bool ignoreNetwork = false)
    {
        RequestObject ro = new RequestObject(RequestObject.RequestMode.PUT, url, null);
        ro.onSuccess = _onSuccess;
        ro.onFail = _onFail;
        ro.UriPath = url;
        ro.Server = server == null ? BuildSettings.CMS_SERVER : server;
        ro.ignoreNetwork = ignoreNetwork;
        ro.ParamMode = RequestObject.ParameterMode.PARAMS;
        ro.Payload = payload;
        ro.APIMode = RequestObject.APIType.GameAPI;
        ServerConnector.Instance.send(ro,false);
    }

    public void GetAccessTokenByRefreshToken()
    {
    }

    public static void Reset()
    {
        Instance.requestList.Clear();
        Instance.m_isEnabled = true;
    }

    private static string m_serverURL = string.Empty;
    private static void Log(string msg)
    {
        Debug.Log("[ServerConnector] " + msg);
    }
    private void LogWarning(string msg)
    {
        Debug.LogWarning("[ServerConnector] " + msg);
    }
    private static void LogError(string msg)
    {
        Debug.LogError("[ServerConnector] " + msg);
    }
}
