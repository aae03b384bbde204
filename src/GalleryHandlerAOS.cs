/*
 * Opens the Android photo picker or camera through a Java helper object and turns its string
 * replies into texture callbacks. CallGallery and CallCamera store the success and fail callbacks
 * and set isGalleryActive. onError, onGalleryResult, onGalleryCancel and OnApplicationFocus each
 * end the request and clear that flag. A null texture passed to the success callback means no
 * picture was chosen.
 */
using System;
using UnityEngine;
using WanzyeeStudio;

public class GalleryHandlerAOS : Singleton<GalleryHandlerAOS>, BaseGalleryInterface
{
    AndroidJavaObject m_activity = new AndroidJavaObject("com.evdelix.unityutils.UnityUtils");

    private Action<Texture2D> m_onSuccess; // sucess callback
    private Action<Exception> m_onFail; // fail callback
    private bool isGalleryActive = false; // gallery is running


    public void CallGallery(string gameObjectName, Action<Texture2D> _onSuccess, Action<Exception> _onFail)
    {
        // The gameObjectName argument is not used; the Java side receives this object's own name,
        // a title and the persistent data path.
        m_activity.Call("OpenGallery", new object[] { this.gameObject.name, "相片选择", Application.persistentDataPath });

        isGalleryActive = true;
        m_onSuccess = _onSuccess;
        m_onFail = _onFail;
    }

	public void CallCamera(string gameObjectName, Action<Texture2D> _onSuccess, Action<Exception> _onFail)
	{
		m_activity.Call("OpenCamera", new object[] { this.gameObject.name, string.Empty, Application.persistentDataPath});

		isGalleryActive = true;
		m_onSuccess = _onSuccess;
		m_onFail = _onFail;
	}

    public void onError(string exceptionErrorMsg)
    {
		if (m_onFail != null)
			m_onFail(new Exception(exceptionErrorMsg));

		isGalleryActive = false;
    }

    // 获取选取图片后的路径，若失败返回 null
    public void onGalleryResult(string path)
    {
        Debug.Log("onGalleryResult - path = " + path);

        WwwOption wwwOption = new WwwOption(path);
        // The picked file is read through WwwLoader, and its cache entry is deleted after either
        // callback has run.
        WwwLoader.LoadImage(wwwOption, null, (WwwLoader loader, Texture2D texture2D) =>
        {
            if (loader.error != null)
            {
                if (m_onFail != null)
                    m_onFail(new Exception(loader.error));
            }
            else
            {
                if (m_onSuccess != null)
                    m_onSuccess(texture2D);
            }

            isGalleryActive = false;
            WanzyeeStudio.WwwLoader.DeleteCache(wwwOption);
        });
    }

    // When users cancel the picked photo.
    public void onGalleryCancel(string none)
    {
		if (m_onSuccess != null)
			m_onSuccess(null); // null -> jump to the next step

		isGalleryActive = false;
    }

    // 处理因权限不足而未响应回调的情况 - 使用Gallery主界面上修改的返回按键导致
    void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            return; // 以上方法有效则不会到达此处
        }

		// If focus comes back while a request is still active, no reply has arrived, so the
		// request is reported as a cancel with a null texture.
		if (isGalleryActive && m_onSuccess != null)
			m_onSuccess(null);

		isGalleryActive = false;
    }

}
