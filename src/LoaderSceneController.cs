/*
 * Starts async loading of the Splash scene when this object starts.
 */
using UnityEngine;

public class LoaderSceneController : Singleton<LoaderSceneController>
{
    void Start()
    {
		Singleton<SceneHelper>.Instance.LoadSceneAsync (Constraint.Scene.Splash, false, false);
    }
}
