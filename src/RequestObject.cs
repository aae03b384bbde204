/*
 * Describes one HTTP request: method, path, target server, parameter mode, payload, headers,
 * callbacks and a trial count. The constructor defaults to PARAMS mode and to
 * BuildSettings.CMS_SERVER when no server is given. payloadStr builds the payload text on first
 * read and caches it: JSON mode serializes with LitJson unless the payload is already a string,
 * while any other mode formats it as a string dictionary through ServerConnector.
 */
using System.Collections.Generic;
using LitJson;

public class RequestObject {
    public delegate void Callback (string msg);

    public delegate void ErrorCallback (int errorCode, string errorMsg);
    #region Enumrations
    public enum RequestMode {
        PUT,
        POST,
        GET,
        PATCH
    }

    public enum ParameterMode {
        JSON,
        PARAMS,
    }

    public enum APIType {
        MembershipAPI,
        GameAPI
    }
    #endregion


    /// <summary>
    /// Set to 0 in the constructor; nothing in this class raises it.
    /// </summary>
    public int trial;
    private string m_UriPath;
    private string m_Server;
    private object m_Payload;
    /// <summary>
    /// Cache behind payloadStr; an empty value means it is built on the next read.
    /// </summary>
    private string m_payloadStr = string.Empty;
    public APIType APIMode;
    public byte[] body;

    public Dictionary<string, string> headers = new Dictionary<string, string> ();

    public RequestObject (RequestMode _requestMode, string _uriPath, string server = null) {
        Method = _requestMode;
        // Defaults to PARAMS; switch to JSON before payloadStr is first read, or the cached text
        // keeps the old format.
        ParamMode = ParameterMode.PARAMS;
        UriPath = _uriPath;
        Method = _requestMode;
        trial = 0;
        // A null server falls back to the build's CMS server, while an empty string is kept as
        // given.
        Server = server == null ? BuildSettings.CMS_SERVER : server;
        ignoreNetwork = false;
    }

    public Callback onSuccess {
        get;
        set;
    }

    public ErrorCallback onFail {
        get;
        set;
    }
    /// <summary>
    /// Gets or sets the method.
    /// put or post or get or patch
    /// </summary>
    /// <value>The method.</value>
    public RequestMode Method {
        get;
        set;
    }
    /// <summary>
    /// Gets or sets the parameterMode.
    /// params or JSON
    /// </summary>
    /// <value>The paramMode.</value>
    public ParameterMode ParamMode {
        get;
        set;
    }

    public string UriPath {
        get {
            return m_UriPath;
        }
        set {
            m_UriPath = value;
        }
    }

    public string Server {
        get {
            return m_Server;
        }
        set {
            m_Server = value;
        }
    }

    public object Payload {
        get {
            return m_Payload;
        }
        set {
            m_Payload = value;
        }
    }

    /// <summary>
    /// The cache is rebuilt only while it is empty, so changing Payload or ParamMode after a
    /// non-empty result has no effect, and an empty result is recomputed on each read. Example: a
    /// string dictionary in PARAMS mode goes through DictionaryToParameters, while the same object
    /// in JSON mode becomes a JSON object.
    /// </summary>
    public string payloadStr
    {
        get
        {
            if (string.IsNullOrEmpty(m_payloadStr))
            {
                if (Payload == null)
                {
                    m_payloadStr = string.Empty;
                }
                else if (ParamMode == ParameterMode.JSON)
                {
                    if (Payload is string)
                    {
                        m_payloadStr = Payload as string;
                    }
                    else
                    {
                        m_payloadStr = JsonMapper.ToJson(Payload);
                    }
                }
                else
                {
                    // The as-cast gives null for any payload that is not a string dictionary, and
                    // that null is what DictionaryToParameters receives.
                    m_payloadStr = ServerConnector.DictionaryToParameters(Payload as Dictionary<string, string>);
                }
            }
            return m_payloadStr;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the request ignore network.
    /// </summary>
    /// <value><c>true</c> if ignore network the request; otherwise, <c>false</c>.</value>
    public bool ignoreNetwork {
        get;
        set;
    }
}
