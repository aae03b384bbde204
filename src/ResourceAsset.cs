/*
 * Typed wrappers over BaseResourceAsset whose methods forward to its generic Get<T> and
 * LoadAsync<T> with a fixed asset type. A serialized field can then hold a handle for one kind of
 * asset and hand back that type without a cast at the call site. ResourceAsset<T> and
 * OndemandResource<T> take the type as a parameter. The other classes pin it to GameObject,
 * AudioClip, TextAsset, Texture, Sprite, RuntimeAnimatorController or ScriptableObject.
 */
using UnityEngine;

/// <summary>
/// Offers only Get; unlike OndemandResource&lt;T&gt;, it has no LoadAsync or AssetType.
/// </summary>
[System.Serializable]
public class ResourceAsset<T> : BaseResourceAsset where T : UnityEngine.Object {
	public T Get() {
		return base.Get<T>();
	}
}

[System.Serializable]
public class OndemandResource<T> : BaseResourceAsset where T : UnityEngine.Object {
	public T Get() {
		return base.Get<T>();
	}
	/// <summary>
	/// Returns Unity's ResourceRequest; once it is done, its asset property holds the result as a
	/// plain Object that still needs a cast to T.
	/// </summary>
	public ResourceRequest LoadAsync() {
		return base.LoadAsync<T>();
	}
	/// <summary>
	/// Static, so the handled type can be read from the class alone, with no instance or loaded
	/// asset.
	/// </summary>
	public static System.Type AssetType() {
		return typeof(T);
	}
}

///
/// Specialized handle for various asset types
///
[System.Serializable]
public class ResourceGameObject : BaseResourceAsset {
	public GameObject Get() {
		return base.Get<GameObject>();
	}
	public ResourceRequest LoadAsync() {
		return base.LoadAsync<GameObject>();
	}
	/// <summary>
	/// Each specialized handle reports the same type its Get returns, so AssetType and Get stay in
	/// step.
	/// </summary>
	public static System.Type AssetType() {
		return typeof(GameObject);
	}
}

[System.Serializable]
public class ResourceAudioClip : BaseResourceAsset {
	public AudioClip Get() {
		return base.Get<AudioClip>();
	}
	public ResourceRequest LoadAsync() {
		return base.LoadAsync<AudioClip>();
	}
	public static System.Type AssetType() {
		return typeof(AudioClip);
	}
}

[System.Serializable]
public class ResourceTextAsset : BaseResourceAsset {
	public TextAsset Get() {
		return base.Get<TextAsset>();
	}
	public ResourceRequest LoadAsync() {
		return base.LoadAsync<TextAsset>();
	}
	public static System.Type AssetType() {
		return typeof(TextAsset);
	}
}

[System.Serializable]
public class ResourceTexture : BaseResourceAsset {
	public Texture Get() {
		return base.Get<Texture>();
	}
	public ResourceRequest LoadAsync() {
		return base.LoadAsync<Texture>();
	}
	public static System.Type AssetType() {
		return typeof(Texture);
	}
}

[System.Serializable]
public class ResourceSprite : BaseResourceAsset {
	public Sprite Get() {
		return base.Get<Sprite>();
	}
	public ResourceRequest LoadAsync() {
		return base.LoadAsync<Sprite>();
	}
	public static System.Type AssetType() {
		return typeof(Sprite);
	}
}

[System.Serializable]
public class ResourceRuntimeAnimatorController : BaseResourceAsset {
	public RuntimeAnimatorController Get() {
		return base.Get<RuntimeAnimatorController>();
	}
	public ResourceRequest LoadAsync() {
		return base.LoadAsync<RuntimeAnimatorController>();
	}
	public static System.Type AssetType() {
		return typeof(RuntimeAnimatorController);
	}
}

[System.Serializable]
public class ResourceScriptableObject : BaseResourceAsset {
	/// <summary>
	/// Returns the base ScriptableObject type; callers cast to the concrete subclass themselves.
	/// </summary>
	public ScriptableObject Get() {
		return base.Get<ScriptableObject>();
	}
	public ResourceRequest LoadAsync() {
		return base.LoadAsync<ScriptableObject>();
	}
	public static System.Type AssetType() {
		return typeof(ScriptableObject);
	}
}
