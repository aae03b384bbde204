// Stand-in for the MediaPlayerCtrl video plugin: plays the file named in m_strFileName by the game clock; the
// host ends a video (the Player's "video end"), since nothing here decodes video.
using System.IO;
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
    public enum MEDIAPLAYER_STATE { NOT_READY, READY, END, PLAYING, PAUSED, STOPPED, ERROR }
    public delegate void VideoEnd();

    public string m_strFileName;
    public bool m_bAutoPlay = true;
    public VideoEnd OnEnd;

    string m_loaded;
    MEDIAPLAYER_STATE m_state = MEDIAPLAYER_STATE.NOT_READY;
    Texture2D m_texture;

    public MEDIAPLAYER_STATE GetCurrentState() { return m_state; }
    public Texture2D GetVideoTexture() { return m_state == MEDIAPLAYER_STATE.NOT_READY || m_state == MEDIAPLAYER_STATE.ERROR ? null : m_texture; }
    public string LoadedFile { get { return m_loaded; } }

    void Update()
    {
        if (!string.IsNullOrEmpty(m_strFileName) && m_strFileName != m_loaded) Load(m_strFileName);
    }

    public void Load(string fileName)
    {
        m_strFileName = m_loaded = fileName;
        bool exists = fileName.StartsWith("http") || File.Exists(fileName) || File.Exists(Path.Combine(Application.streamingAssetsPath, fileName));
        m_state = exists ? MEDIAPLAYER_STATE.READY : MEDIAPLAYER_STATE.ERROR;
        if (!exists) return;
        m_texture = new Texture2D(16, 9) { name = Path.GetFileNameWithoutExtension(fileName) };
        if (m_bAutoPlay) Play();
    }

    public void Play() { if (m_state != MEDIAPLAYER_STATE.NOT_READY && m_state != MEDIAPLAYER_STATE.ERROR) m_state = MEDIAPLAYER_STATE.PLAYING; }
    public void Pause() { if (m_state == MEDIAPLAYER_STATE.PLAYING) m_state = MEDIAPLAYER_STATE.PAUSED; }
    public void Stop() { if (m_state != MEDIAPLAYER_STATE.NOT_READY && m_state != MEDIAPLAYER_STATE.ERROR) m_state = MEDIAPLAYER_STATE.STOPPED; }
    /// <summary>
    /// The position argument is ignored and only an ended video changes state, to PAUSED, while the
    /// real plugin seeks the video to that position.
    /// </summary>
    public void SeekTo(int position) { if (m_state == MEDIAPLAYER_STATE.END) m_state = MEDIAPLAYER_STATE.PAUSED; }

    public void UnLoad()
    {
        m_loaded = null;
        m_strFileName = null;
        m_state = MEDIAPLAYER_STATE.NOT_READY;
    }

    /// <summary>The host: the playing video reaches its end.</summary>
    public void End()
    {
        if (m_state != MEDIAPLAYER_STATE.PLAYING) return;
        m_state = MEDIAPLAYER_STATE.END;
        if (OnEnd != null) OnEnd();
    }
}
