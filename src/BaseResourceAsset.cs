using UnityEngine;

/// <summary>
/// An asset under a Resources folder, found by its path and kept once loaded until Unload.
/// </summary>
[System.Serializable]
public class BaseResourceAsset
{
    public string path;

    private Object m_asset;

    public T Get<T>() where T : Object
    {
        if (m_asset == null)
        {
            m_asset = Resources.Load<T>(path);
        }
        return m_asset as T;
    }

    public ResourceRequest LoadAsync<T>() where T : Object
    {
        return Resources.LoadAsync<T>(path);
    }

    public void Unload()
    {
        m_asset = null;
    }
}
