/*
 * Keeps the AR metadata of the latest recognised image target and notifies listeners when a target
 * is found or lost. OnTargetDetected parses the JSON, in plain or wrapped form, and calls the
 * detected callbacks with true for a new target id and false for the same one. Registered as the
 * target's trackable event handler, it watches for tracking dropping to NO_POSE, re-enables the
 * cloud handler's trackable state and fires the lost callbacks.
 */
using Vuforia;
using Promise = RSG.Promise;
using System;
using LitJson;
using UnityEngine;

public class SimpleCloudService : Singleton<SimpleCloudService>, ITrackableEventHandler
{
    #region Params
    /// <summary>
    /// Null until the first detection and after ClearCurrentData; while it is null, any detection
    /// counts as new.
    /// </summary>
    ARMetedataModel m_currentTargetData = null;

    Action<bool> OnTrackerDetectedCallback;
    Action OnTrackerLostCallback;
    GameObject m_imageTarget;
    #endregion

    public ARMetedataModel currentTargetData{
        get{
            return m_currentTargetData;
        }
    }
    public void OnTargetDetected(string metadata)
    {
        Log("Data :\n" + metadata);
        ARMetedataModel data;
        // Any "code" substring, even one inside a value, selects the wrapped form, whose payload
        // sits under data.
        if(!metadata.Contains("code"))
        {
            data = JsonMapper.ToObject<ARMetedataModel>(metadata);
        }else{
            BaseARMetadataModel oper = JsonMapper.ToObject<BaseARMetadataModel>(metadata);
            data = oper.data;
        }
        // Only the id is compared: seeing id 7 after id 7 gives false, and id 8 after id 7
        // replaces the data and gives true.
        if (m_currentTargetData == null || data.id != m_currentTargetData.id)
        {
            Log("Current data updated!!");
            m_currentTargetData = data;
            if (OnTrackerDetectedCallback != null)
                OnTrackerDetectedCallback(true);
        }
        else
        {
            if (OnTrackerDetectedCallback != null)
                OnTrackerDetectedCallback(false);
        }
    }

    public Promise RegisterTrackableEventHandler(GameObject _imageTarget)
    {
        Promise promise = new Promise();
        m_imageTarget = _imageTarget;
        // Expects a TrackableBehaviour in the children and an ImageTargetBehaviour on the object
        // itself.
        m_imageTarget.GetComponentInChildren<TrackableBehaviour>().RegisterTrackableEventHandler(this);

        ImageTargetBehaviour imageTarget = m_imageTarget.GetComponent<ImageTargetBehaviour>();
        Singleton<SimpleCloudHandler>.Instance.SetImageTarget(imageTarget);
        promise.Resolve();
        return promise;
    }

    public void UnregisterTrackableEventHandler(GameObject _imageTarget)
    {
        // The check uses the stored target, but the handler is removed from the object passed in;
        // End runs in either case.
        if (m_imageTarget != null)
        {
            _imageTarget.GetComponentInChildren<TrackableBehaviour>().UnregisterTrackableEventHandler(this);
        }
        Singleton<SimpleCloudHandler>.Instance.End();
    }

    #region ITrackableEventHandler implementation

    public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
    {
        // Only a change from DETECTED, TRACKED or EXTENDED_TRACKED to NO_POSE counts as lost.
        if (previousStatus == TrackableBehaviour.Status.DETECTED ||
            previousStatus == TrackableBehaviour.Status.TRACKED ||
            previousStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
        {
            if (newStatus == TrackableBehaviour.Status.NO_POSE)
            {
                if (Singleton<SimpleCloudHandler>.Instance)
                    Singleton<SimpleCloudHandler>.Instance.EnabledTrackableState();
                if (OnTrackerLostCallback != null)
                    OnTrackerLostCallback();
            }
        }
    }

    #endregion
    public void AddTrackerDetectedCallback(Action<bool> _callback)
    {
        Log("AddTrackerDetectedCallback");
        // Delegate addition allows duplicates: the same callback added twice fires twice, and each
        // removal takes away one copy.
        OnTrackerDetectedCallback += _callback;
    }

    public void RemoveTrackerDetectedCallback(Action<bool> _callback)
    {
        Log("RemoveTrackerDetectedCallback");
        OnTrackerDetectedCallback -= _callback;
    }

    public void AddTrackerLostCallback(Action _callback)
    {
        Log("AddTrackerLostCallback");
        OnTrackerLostCallback += _callback;
    }

    public void RemoveTrackerLostCallback(Action _callback)
    {
        Log("RemoveTrackerLostCallback");
        OnTrackerLostCallback -= _callback;
    }

    public void ClearCurrentData()
    {
        m_currentTargetData = null;
    }

    void Log(string msg)
    {
        Debug.LogFormat("[SimpleCloudService] {0}", msg);
    }
    void LogWarning(string msg)
    {
        Debug.LogWarningFormat("[SimpleCloudService] {0}", msg);
    }
    void LogError(string msg)
    {
        Debug.LogErrorFormat("[SimpleCloudService] {0}", msg);
    }
}
