/*
 * Each gallery interface method here has an empty body and calls no callback; only setWebGlLogo
 * does any work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GalleryHandlerIOS : Singleton<GalleryHandlerIOS>, BaseGalleryInterface
{
    // 接收图库回调
    Action<Texture2D> m_onSuccess;
    Action<Exception> m_onFail;


    public void CallGallery(string gameObjectName, Action<Texture2D> _onSuccess, Action<Exception> _onFail)
    {

    }


	public void CallCamera(string gameObjectName, Action<Texture2D> _onSuccess, Action<Exception> _onFail)
	{

	}


    public void onError(string exceptionErrorMsg)
    {
    }

    public void onGalleryResult(string imageBase64String)
    {
    }

    // When users cancel the picked photo.
    public void onGalleryCancel(string none)
    {

    }

    /// <summary>
    /// Coroutine that waits for the WWW download of imgPath, then passes its texture to m_onSuccess
    /// if that field is set.
    /// </summary>
    public IEnumerator setWebGlLogo(string imgPath)
    {
        WWW www = new WWW(imgPath);
        yield return www;

        if (m_onSuccess != null)
            m_onSuccess(www.texture);
    }
}
