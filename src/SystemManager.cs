using UnityEngine;

public class SystemManager : Singleton<SystemManager> {
	[Header("System Config")] 
	[SerializeField]private int m_sleepTimeout = -1;
	
	#region MonoBehaviour Functions
	void Start() {
		SystemConfig();
	}
	#endregion

	
	private void SystemConfig() {
		// -1 keeps the screen from sleeping, which is the value SleepTimeout.NeverSleep uses.
		Screen.sleepTimeout = m_sleepTimeout;
	}
}
