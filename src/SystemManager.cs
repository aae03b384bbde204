/*
 * On Start, applies the inspector sleep timeout to the screen; the default keeps the screen from
 * dimming.
 */
using UnityEngine;

public class SystemManager : Singleton<SystemManager> {
	[Header("System Config")] 
	[SerializeField]private int m_sleepTimeout = SleepTimeout.NeverSleep;
	
	#region MonoBehaviour Functions
	void Start() {
		SystemConfig();
	}
	#endregion

	
	private void SystemConfig() {
		Screen.sleepTimeout = m_sleepTimeout;
	}
}
