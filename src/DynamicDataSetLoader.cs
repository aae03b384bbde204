/*
 * Loads a Vuforia data set by name at runtime, prepares its image targets and reports found and
 * lost targets to a registered handler. RegisterDynamicDataSetLoader must be called first: it
 * resets state, sets tracking hints and, once Vuforia runs, starts LoadDataSet. LoadDataSet
 * activates the data set, configures each trackable and subscribes OnTrackablesUpdated to
 * Vuforia's update event. State callbacks only raise flags, which OnTrackablesUpdated consumes by
 * creating or reusing an AROperationController on the found target. UnregisterDynamicDataSetLoader
 * removes the subscriptions and destroys the data set.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vuforia;
using RSG;

public class DynamicDataSetLoader : Singleton<DynamicDataSetLoader>, ITrackableEventHandler
{
    private IDataSetLoaderHandler m_handler;

    [SerializeField]
    private GameObject m_arCamera = null;

    /// <summary>
    /// Set when loading waits on StartEvent, so that unregistering knows to remove that handler.
    /// </summary>
    private bool isStartEvent;
    private DataSet m_dataSet;

    [SerializeField]
    private string m_dataSetName;
    private IEnumerable<TrackableBehaviour> m_trackableBehaviour;
    /// <summary>
    /// Targets whose detection has already been handled; a target that is lost and found again
    /// counts as new.
    /// </summary>
    private HashSet<TrackableBehaviour> m_detectedTrackables;

    private AROperationController m_selectedActiveCode;
    /// <summary>
    /// Every operation controller created here, which SetActiveCode and SetDeactiveCode hide and
    /// show.
    /// </summary>
    private List<AROperationController> m_allCodeOperation;

    /// <summary>
    /// Raised by OnTrackableStateChanged and cleared once OnTrackablesUpdated handles them.
    /// </summary>
    private bool isCodeDetected;
    private bool isCodeLost;

    [Header("Augmentation Object")]
    private float m_augmentationObjectSize;

    private List<ARMetedataModel> m_currentModel = new List<ARMetedataModel>();
    private List<string> m_needDestroyObj = new List<string>();

    public void RegisterDynamicDataSetLoader(IDataSetLoaderHandler _handler)
    {
        m_handler = _handler;
        m_dataSetName = Singleton<GeneralManager>.Instance.currentBundleConfig.dataset;
        Init();
        // Allows 1 simultaneous target for a single-type data set and 6 otherwise; the same cap
        // applies to object targets.
        int maxSimultaneousImageTargetHint = Singleton<GeneralManager>.Instance.arDataSet.type == ARServiceDataSet.Type.single ? 1 : 6;
        VuforiaUnity.SetHint(VuforiaUnity.VuforiaHint.HINT_MAX_SIMULTANEOUS_IMAGE_TARGETS, maxSimultaneousImageTargetHint);
        VuforiaUnity.SetHint(VuforiaUnity.VuforiaHint.HINT_MAX_SIMULTANEOUS_OBJECT_TARGETS, maxSimultaneousImageTargetHint);

        // If Vuforia is already running, loading starts now; otherwise it waits for StartEvent.
        if (VuforiaBehaviour.Instance.isActiveAndEnabled)
        {
            RegisterVuforiaStartedCallback();
        }
        else
        {
            isStartEvent = true;
            VuforiaBehaviour.Instance.StartEvent += RegisterVuforiaStartedCallback;
        }
    }

    public RSG.Promise UnregisterDynamicDataSetLoader()
    {
        RSG.Promise promise = new RSG.Promise();
        m_handler = null;
        // Init resets the flags and lists, and stopping coroutines keeps a load in progress from
        // finishing afterwards.
        Init();
        StopAllCoroutines();

        if (isStartEvent)
        {
            VuforiaBehaviour.Instance.StartEvent -= RegisterVuforiaStartedCallback;
        }

        VuforiaBehaviour.Instance.UpdateEvent -= OnTrackablesUpdated;

        // The data set is deactivated before it is destroyed, and the field is cleared so that a
        // second call skips this block.
        if (m_dataSet != null)
        {
            var objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
            objectTracker.DeactivateDataSet(m_dataSet);
            objectTracker.DestroyDataSet(m_dataSet, false);
            m_dataSet = null;
        }

        if (m_trackableBehaviour != null)
        {
            foreach (TrackableBehaviour trackableBehaviour in m_trackableBehaviour)
            {
                trackableBehaviour.UnregisterTrackableEventHandler(this);
            }
        }

        // The promise is already resolved when it is returned.
        promise.Resolve();
        return promise;
    }

    private void Init()
    {
        isCodeDetected = false;
        isCodeLost = false;

        m_allCodeOperation = new List<AROperationController>();
        m_detectedTrackables = new HashSet<TrackableBehaviour>();
        m_augmentationObjectSize = Singleton<GeneralManager>.Instance.arDataSet.type == ARServiceDataSet.Type.single ? 155f : 60f;
    }

    private void RegisterVuforiaStartedCallback()
    {
        StartCoroutine(LoadDataSet());
    }

    private IEnumerator LoadDataSet()
    {
        Debug.Log("LoadDataSet");

        bool isLoadDataSet = false;
        var objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();

        if (VuforiaRuntimeUtilities.IsVuforiaEnabled())
        {
            m_dataSet = objectTracker.CreateDataSet();
            // When Vuforia isn't enabled, no data set is made and activation is skipped, but the
            // tracker is still started below.
            isLoadDataSet = m_dataSet.Load(m_dataSetName);
        }

        yield return null;

        if (isLoadDataSet)
        {
            // The tracker is stopped while the data set is activated and started again below.
            objectTracker.Stop();

            if (!objectTracker.ActivateDataSet(m_dataSet))
                Debug.Log("<color=yellow>Failed to Activate DataSet: " + m_dataSetName + "</color>");
        }

        yield return new WaitUntil(() => FindObjectsOfType<ImageTargetBehaviour>() != null);

        if (!objectTracker.Start())
            Debug.Log("<color=yellow>Tracker Failed to Start.</color>");

        m_trackableBehaviour = TrackerManager.Instance.GetStateManager().GetTrackableBehaviours();

        // With no trackables, the handler is told of the failure and everything registered so far
        // is undone.
        if (m_trackableBehaviour.Count() > 0)
        {
            foreach (TrackableBehaviour trackableBehaviour in m_trackableBehaviour)
            {
                SetTrackableData(trackableBehaviour);
            }

            VuforiaBehaviour.Instance.UpdateEvent += OnTrackablesUpdated;
            m_handler.LoadDataSetFinish();
        }
        else
        {
            m_handler.LoadDataSetFail(new ArgumentException("No Trackable Data"));
            UnregisterDynamicDataSetLoader();
        }
    }

    public void LoadResources()
    {
        // Vuforia is disabled while the AR library loads. Afterwards the trackables found by
        // LoadDataSet are set up again, so LoadDataSet must have finished first.
        VuforiaBehaviour.Instance.enabled = false;
        Singleton<ARLibrary>.Instance.LoadAllResources().Done(() =>
        {
            if (!TrackerManager.Instance.GetTracker<ObjectTracker>().Start())
                Debug.Log("<color=yellow>Tracker Failed to Start.</color>");

            foreach (TrackableBehaviour trackableBehaviour in m_trackableBehaviour)
            {
                SetTrackableData(trackableBehaviour);
            }
            VuforiaBehaviour.Instance.UpdateEvent += OnTrackablesUpdated;
            m_handler.LoadDataSetFinish();
        });
    }

    public void SetTrackableData(TrackableBehaviour _trackable)
    {
        // Only trackables that still carry Unity's default GameObject name are set up, and the
        // renamed ones are skipped on later calls.
        if (_trackable.name.Equals("New Game Object"))
        {
            //change target size
            ImageTargetBehaviour _itb = _trackable.GetComponent<ImageTargetBehaviour>();
            Vector2 size = _itb.GetSize();
            // The longer side is set to m_augmentationObjectSize, so a 300 by 200 target in a
            // non-single data set gets width 60.
            if (size.x > size.y)
            {
                _itb.SetWidth(m_augmentationObjectSize);
            }
            else
            {
                _itb.SetHeight(m_augmentationObjectSize);
            }

            _trackable.RegisterTrackableEventHandler(this);
            // Listed names are deactivated instead of receiving the default components, though
            // this loader still listens to them.
            if (m_needDestroyObj.Contains(_trackable.TrackableName))
            {
                _trackable.gameObject.SetActive(false);
            }
            else
            {
                _trackable.gameObject.name = "DynamicImageTarget-" + _trackable.TrackableName;
                _trackable.gameObject.AddComponent<DefaultTrackableEventHandler>();
                _trackable.gameObject.AddComponent<TurnOffBehaviour>();
            }
        }
    }

    public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
    {
        // Detected code.
        if (newStatus == TrackableBehaviour.Status.DETECTED || newStatus == TrackableBehaviour.Status.TRACKED || newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
        {
            // The callback doesn't say which target changed, so it only raises a flag and
            // OnTrackablesUpdated finds the target.
            Debug.Log("Code Detected");
            isCodeDetected = true;
        }
        else if (previousStatus == TrackableBehaviour.Status.DETECTED || previousStatus == TrackableBehaviour.Status.TRACKED || previousStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
        {
            // Loss counts only when a target that was seen drops to NO_POSE.
            if (newStatus == TrackableBehaviour.Status.NO_POSE)
            {
                Debug.Log("Code Lost");
                isCodeLost = true;
            }
        }
    }

    public void OnTrackablesUpdated()
    {
        // Loss is checked first, so if both flags are set, the detection waits until the next
        // update.
        if (isCodeLost)
        {
            Debug.Log("OnTrackablesUpdated - isCodeLost");

            isCodeLost = false;
            var _trackables = TrackerManager.Instance.GetStateManager().GetActiveTrackableBehaviours();
            // Handled targets that are no longer active are forgotten, and the handler receives
            // the ones still active.
            m_detectedTrackables.RemoveWhere(t => !_trackables.Contains(t));

            m_handler.TrackerLost(_trackables);
        }
        else if (isCodeDetected)
        {
            Debug.Log("OnTrackablesUpdated - isCodeDetected");

            isCodeDetected = false;
            var _trackables = TrackerManager.Instance.GetStateManager().GetActiveTrackableBehaviours();
            // The detected target is the first active one whose detection is not handled yet, else
            // the first active one; none is left when it was lost again before this update.
            var _trackable = _trackables.Except(m_detectedTrackables).FirstOrDefault() ?? _trackables.FirstOrDefault();
            if (_trackable == null)
            {
                return;
            }
            m_detectedTrackables.Add(_trackable);

            // A target without children gets a new AROperation prefab at its origin, which is
            // registered and filled from ARLibrary by the target's name; otherwise the existing
            // controller is reused.
            if (_trackable.transform.childCount <= 0)
            {
                //AR Operation Object
                ResourceGameObject _operation = new ResourceGameObject();
                _operation.path = AssetPath.Prefabs.AROperation;
                GameObject _operationObj = GameObject.Instantiate(_operation.Get());
                _operation.Unload();

                _operationObj.transform.parent = _trackable.transform;
                _operationObj.transform.localPosition = new Vector3(0f, 0f, 0f);
                _operationObj.transform.localRotation = Quaternion.identity;
                _operationObj.transform.localScale = Vector3.one;
                _operationObj.gameObject.SetActive(true);

                var _opController = _operationObj.GetComponent<AROperationController>();
                m_allCodeOperation.Add(_opController);

                ARLibraryIndex _ARIndex = Singleton<ARLibrary>.Instance.GetIndexById(_trackable.TrackableName);
                _opController.SetData(_ARIndex);

                m_handler.TrackerDetected(_opController);
            }
            else
            {
                var _opController = _trackable.gameObject.GetComponentInChildren<AROperationController>();
                m_handler.TrackerDetected(_opController);
            }

            // Each handled detection is reported to analytics by target name.
            Singleton<UMAnalyticsManager>.Instance.onTargetRegonition(_trackable.TrackableName);
        }
    }

    public void SetActiveCode(AROperationController code)
    {
        m_selectedActiveCode = code;

        // Controllers whose data id differs from the chosen one are hidden.
        foreach (var codeOperation in m_allCodeOperation)
        {
            if (!codeOperation.m_data.id.Equals(m_selectedActiveCode.m_data.id))
            {
                codeOperation.gameObject.SetActive(false);
            }
        }
    }

    public void SetDeactiveCode()
    {
        // Shows every created controller again, undoing SetActiveCode.
        foreach (var codeOperation in m_allCodeOperation)
        {
            codeOperation.gameObject.SetActive(true);
        }
    }
}
