/*
 * Each frame, while the source player is playing or paused, points this object's material at the
 * player's video texture. It assigns only when the texture has changed, so the mesh shows that
 * video.
 */
using UnityEngine;
using System.Security.Cryptography;
using RSG;
using LitJson;

public class VideoCopyTexture : MonoBehaviour 
{
	public MediaPlayerCtrl m_srcVideo;

	void Start()
	{
	
	}
	
	void Update()
	{
		if(m_srcVideo != null)
		{
			if(m_srcVideo.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED || m_srcVideo.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
			{
				if(m_srcVideo.GetVideoTexture() != null && transform.GetComponent<MeshRenderer>().material.mainTexture != m_srcVideo.GetVideoTexture())
				{
					transform.GetComponent<MeshRenderer>().material.mainTexture = m_srcVideo.GetVideoTexture();
				}
			}
		}
	}
}
