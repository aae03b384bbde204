using UnityEngine;

/// <summary>
/// One component of type T per scene, reached through Instance: the scene's component when there is
/// one, else a new object made to hold it. An object that must outlive its scene calls
/// DontDestroyOnLoad itself, as GeneralManager does for the managers below it.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T m_instance;

    public static T Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = FindObjectOfType<T>();
                if (m_instance == null)
                {
                    m_instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
            }
            return m_instance;
        }
    }
}
