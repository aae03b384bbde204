/*
 * Receives Vuforia cloud recognition events and turns a match into tracking. Start registers this
 * object with the CloudRecoBehaviour on the same GameObject. A search result is attached to the
 * ImageTargetBehaviour given through SetImageTarget, its metadata is passed to SimpleCloudService,
 * and scanning stops. EnabledTrackableState clears what is tracked and restarts scanning, End
 * unregisters the handler, and network and service errors are shown through DialogManager.
 */
using UnityEngine;
using Vuforia;

public class SimpleCloudHandler : Singleton<SimpleCloudHandler>, ICloudRecoEventHandler
{
    #region Private Members

    // ImageTarget Prefab
    private ImageTargetBehaviour m_imageTarget;

    private CloudRecoBehaviour mCloudRecoBehaviour;

    /// <summary>
    /// Metadata of the last result that was tracked; empty until the first successful match.
    /// </summary>
    private string mTargetMetadata = string.Empty;

    #endregion // PRIVATE_MEMBER_VARIABLES

    #region ICloudRecoEventHandler

	/// <summary>
	///     Called when TargetFinder has been initialized successfully
	/// </summary>
	public void OnInitialized()
	{
        Log("Cloud Reco initialized");
    }

    /// <summary>
    ///     Called when cloud reco initialization has error
    /// </summary>
    public void OnInitError(TargetFinder.InitState initError)
    {
        // Only the no-network and service-unavailable states show a dialog; any other init state
        // is ignored here.
        switch (initError)
        {
            case TargetFinder.InitState.INIT_ERROR_NO_NETWORK_CONNECTION:
                Singleton<DialogManager>.Instance.ShowSystemDialog(Constraint.ErrorMsg.Title.NetworkErrorTitle, Constraint.ErrorMsg.Vuforia.CloudReco_Network);
                break;
            case TargetFinder.InitState.INIT_ERROR_SERVICE_NOT_AVAILABLE:
                Singleton<DialogManager>.Instance.ShowSystemDialog(Constraint.ErrorMsg.Title.ServiceErrorTitle, Constraint.ErrorMsg.Vuforia.CloudReco_Service);
                break;
        }
    }

    /// <summary>
    ///     Called when cloud reco update has error
    /// </summary>
    public void OnUpdateError(TargetFinder.UpdateState updateError)
    {
        // Network and service errors show a dialog, an SDK version error is only logged, and any
        // other state is ignored.
        switch (updateError)
        {
            case TargetFinder.UpdateState.UPDATE_ERROR_NO_NETWORK_CONNECTION:
                Singleton<DialogManager>.Instance.ShowSystemDialog(Constraint.ErrorMsg.Title.NetworkErrorTitle, Constraint.ErrorMsg.Vuforia.Network);
                break;
            case TargetFinder.UpdateState.UPDATE_ERROR_SERVICE_NOT_AVAILABLE:
                Singleton<DialogManager>.Instance.ShowSystemDialog(Constraint.ErrorMsg.Title.ServiceErrorTitle, Constraint.ErrorMsg.Vuforia.Service);
                break;
            case TargetFinder.UpdateState.UPDATE_ERROR_UPDATE_SDK:
                LogError("Unsupported Version - The application is using an unsupported version of Vuforia.");
                break;
        }
    }

    /// <summary>
    ///     Called when TargetFinder state changes
    /// </summary>
    public void OnStateChanged(bool scanning)
    {
		Log("is Scanning : " + scanning);
    }

    /// <summary>
    ///     Called when a new search result is available
    /// </summary>
    public void OnNewSearchResult(TargetFinder.TargetSearchResult targetSearchResult)
    {
        // Results that arrive before SetImageTarget has been called are dropped.
        if (this.m_imageTarget)
        {
			var objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();

			// EnableTracking attaches the result to the template's GameObject; a null return
			// leaves cloud reco enabled, so scanning goes on.
			var imageTargetBehaviour = objectTracker.TargetFinder.EnableTracking(targetSearchResult, m_imageTarget.gameObject);
			
			if (imageTargetBehaviour != null)
			{
				mTargetMetadata = targetSearchResult.MetaData;

				// The raw metadata string is forwarded before scanning is turned off.
				Singleton<SimpleCloudService>.Instance.OnTargetDetected(mTargetMetadata);

                // Stop the target finder (i.e. stop scanning for new targets)
                mCloudRecoBehaviour.CloudRecoEnabled = false;
			}
		}
    }
    #endregion //ICloudRecoEventHandler

    #region MonoBehaviour Methods

    void Start()
    {
        // Register Cloud Callback
        mCloudRecoBehaviour = GetComponent<CloudRecoBehaviour>();
        // Without a CloudRecoBehaviour on this GameObject nothing is registered, no events arrive
        // and EnabledTrackableState only logs failure.
        if (mCloudRecoBehaviour)
        {
            mCloudRecoBehaviour.RegisterEventHandler(this);
        }
    }

    /// <summary>
    /// Not a Unity message, so callers must invoke it themselves to unregister the handler.
    /// </summary>
    public void End()
    {
        // Unregister Cloud Callback
        if (mCloudRecoBehaviour)
        {
            mCloudRecoBehaviour.UnregisterEventHandler(this);
        }

    }

    #endregion // MONOBEHAVIOUR_METHODS

    #region PUBLIC_METHODS

    /// <summary>
    /// Restarts scanning after a match and relies on the CloudRecoBehaviour found in Start.
    /// </summary>
    public void EnabledTrackableState()
    {
        if(this.mCloudRecoBehaviour != null)
        {
            Log("EnabledTrackableState Success");
            // Start tracking target when detect finish
            var objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
            // Passing false to Vuforia's ClearTrackables removes the found trackables while
            // keeping their GameObjects.
            objectTracker.TargetFinder.ClearTrackables(false);
            mCloudRecoBehaviour.CloudRecoEnabled = true;
        }
        else
        {
            Log("EnabledTrackableState Fail");
        }
    }

    public void SetImageTarget(ImageTargetBehaviour _imageTargetBehaviour)
	{
        // The name is read before assignment, so a null argument fails here and the field keeps
        // its previous value.
        Log("SetImageTarget - "+ _imageTargetBehaviour.name);
        this.m_imageTarget = _imageTargetBehaviour;
	}

    #endregion // PUBLIC_METHODS

    #region Log Method

    void Log (string msg)
    {
		Debug.LogFormat("[SimpleCloudHandler] {0}", msg);
    }

    void LogWarning (string msg)
    {
		Debug.LogWarningFormat("[SimpleCloudHandler] {0}", msg);
    }

    void LogError (string msg)
    {
		Debug.LogErrorFormat("[SimpleCloudHandler] {0}", msg);
    }

    #endregion
}
