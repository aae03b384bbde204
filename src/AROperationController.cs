/*
 * Shows one AR target's content. SetData looks up the metadata whose id matches the given index in
 * the current bundle config, shows the index's sprite, sizes that renderer's BoxCollider from the
 * index, and sets isDataSet. SetAudio separately replaces the clip.
 */
using UnityEngine;
using UnityEngine.UI;
using Vuforia;


public class AROperationController : MonoBehaviour 
{
	[SerializeField]
	SpriteRenderer m_sprRenderer;
	[SerializeField]
	AudioClip m_clip;

	public ARMetedataModel m_data;

	public AudioClip audioClip{ get
		{
			return m_clip;
		}
	}

	public TrackableBehaviour trackableBehaviour{ get
		{
			return transform.GetComponentInParent<TrackableBehaviour> ();
		}
	}

	public bool isDataSet{ get;  private set;}
		
	void Start () 
	{
		isDataSet = false;
	}

	public void SetData(ARLibraryIndex index)
    {
		foreach (ARMetedataModel data in Singleton<GeneralManager>.Instance.currentBundleConfig.metadatas) 
		{
			// The first id match wins. If nothing matches, m_data keeps its earlier value, but
			// isDataSet still becomes true.
			if (data.id.Equals (index.id)) 
			{
				m_data = data;
				break;
			}
		}
		m_sprRenderer.sprite = index.spr;
		m_sprRenderer.GetComponent<BoxCollider> ().size = index.spriteColliderSize;
		isDataSet = true;
	}

	public void SetAudio(AudioClip clip)
    {
		m_clip = clip;
    }
}
