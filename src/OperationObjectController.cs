/*
 * Holds the serialized references of one operation object (its detect object, sprite renderer,
 * audio source and video manager) and exposes them through getters; Reset stops its audio and
 * video playback.
 */
using UnityEngine;

public class OperationObjectController : MonoBehaviour {

    [SerializeField]
    GameObject m_mainDetectObj;

    [SerializeField]
    SpriteRenderer m_image;
    public SpriteRenderer GetImage { get { return m_image; } }

    [SerializeField]
    AudioSource m_audioSource;
    public AudioSource GetAudioSource { get { return m_audioSource; } }

    [SerializeField]
    GameObject m_videoManager;
    public GameObject GetVideoManager { get { return m_videoManager; } }
    /// <summary>
    /// Looks up the player on every access and, without the includeInactive flag, finds it only on
    /// active objects.
    /// </summary>
    public MediaPlayerCtrl GetMediaPlaterCtrl { get { return m_videoManager.GetComponentInChildren<MediaPlayerCtrl>(); } }

    public GameObject GetDetectObj { get { return m_mainDetectObj; } }

    public void Reset() {
        GetAudioSource.Stop();
        GetMediaPlaterCtrl.Stop();
    }
}
