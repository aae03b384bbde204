/*
 * Loads a picture for each metadata entry of the current bundle config into Index, one entry at a
 * time. LoadAllResources resets the counters and lists, queues every entry and returns a promise.
 * addQueue and notifyChanges start the head of the queue whenever no load is pending, and
 * GetResourcesFromBundle removes the head and calls notifyChanges again after each LoadSprite
 * success. The promise resolves and the loading canvas closes once the queue is empty, or it
 * rejects on the first failure. The inRequest flag keeps only one load running.
 */
using System.Collections.Generic;
using UnityEngine;
using RSG;
using System;
using System.Linq;


[Serializable]
public class ARLibraryIndex 
{
    /// <summary>
    /// Metadata id; GetIndexById compares against it with Equals and returns the first match, or
    /// null when none matches.
    /// </summary>
    public string id;
    public Sprite spr;
    public Vector3 spriteColliderSize;
    public AudioClip audioClip;
}
public class ARLibrary : Singleton<ARLibrary>
{
    public List<ARLibraryIndex> Index { get; private set;}
    /// <summary>
    /// Set while a LoadSprite call is pending and cleared by either of its outcomes.
    /// </summary>
    private bool inRequest = false;
    private uList<ARMetedataModel> m_requestList;
    private int m_currentLoading = 0;
    private int m_totalLoading = 0;

    private Action m_preloadFinishCallback;
    private Action<Exception> m_preloadFailCallback;

    public ARLibraryIndex GetIndexById(string id)
    {
        return Index.Find(i => i.id.Equals(id));
    }

    public Promise LoadAllResources()
    {
        Promise promise = new Promise();
        
        // When the bundle id matches the previous one, the existing Index is kept and the promise
        // resolves without loading anything or showing the canvas.
        if (Singleton<GeneralManager>.Instance.currentBundleConfig.id.Equals(Singleton<GeneralManager>.Instance.previousBundleId))
        {
            promise.Resolve();
            return promise;
        }
        
        m_currentLoading = 0;
        m_totalLoading = 0;
        Singleton<DialogManager>.Instance.ShowLoadingCanvas();

        if (Index != null)
        {
            Index.Clear();
        }
            
        Index = new List<ARLibraryIndex>();
        m_requestList = new uList<ARMetedataModel>();
        List<ARMetedataModel> assetArr = Singleton<GeneralManager>.Instance.currentBundleConfig.metadatas;

        // Runs when the queue becomes empty; a bundle with no metadata gets one progress update
        // after the loop below, which finds nothing queued.
        m_preloadFinishCallback = ()=>
        { 
            promise.Resolve();
            Singleton<DialogManager>.Instance.CloseLoadingCanvas();
        };
        // Runs when a picture fails to load; the rest of the queue is not loaded.
        m_preloadFailCallback = ex =>
        {
            promise.Reject(ex);
            Singleton<DialogManager>.Instance.CloseLoadingCanvas();
        };
    
        // Each addQueue call runs notifyChanges, so the first entry starts loading inside this
        // loop and later entries only queue while that load is pending. The total is counted after
        // each enqueue, so the first progress text reads 0/0.
        for (var i = 0; i < assetArr.Count; i++)
        {
            addQueue(assetArr[i]);
            m_totalLoading++;
        }

        if (assetArr.Count == 0)
        {
            notifyChanges();
        }

        return promise;
    }

    private void addQueue(ARMetedataModel index, bool first = false)
    {
        if (!first)
        {
            m_requestList.Add(index);
        }
        else
        {
            m_requestList.Insert(0, index);
        }
        notifyChanges();
    }

    private void notifyChanges()
    {
        // The text is shown only when a new load can start; after two of five pictures it reads
        // 2/5.
        string progress = string.Format("{0}/{1}", m_currentLoading, m_totalLoading);

        if (inRequest)
        {
            return;
        }

        Singleton<DialogManager>.Instance.SetLoadingProgress(progress);

        if (m_requestList.Count > 0)
        {
            inRequest = true;
            // The head stays in the list while it loads and is removed only in the success
            // handler.
            GetResourcesFromBundle(m_requestList.First());
        }
        else
        {
            m_preloadFinishCallback();
        }
    }

    void GetResourcesFromBundle(ARMetedataModel arMetadata)
    {
        // The queue advances only when a picture loads; a failure ends the preload.
        LoadSprite(arMetadata).Catch(ex =>
        {
            inRequest = false;
            m_preloadFailCallback(ex);
        }).Done(index => 
        {
            Index.Add(index);
            m_requestList.RemoveAt(0);
            inRequest = false;
            m_currentLoading++;
            notifyChanges();
        });
    }

    public Promise<ARLibraryIndex> LoadSprite(ARMetedataModel arMetadata)
    {
        Promise<ARLibraryIndex> promise = new Promise<ARLibraryIndex>();
        
        // Only the first step of the sequence is searched, and the first image operation in it is
        // loaded.
        Operations operations = arMetadata.sequence.First().operations.Find(d => d.OperationsType.Equals(OperationsType.image));
        Singleton<OperationsHelper>.Instance.LoadImages(operations).Catch(ex => 
        {
            promise.Reject(ex);
        }).Done(spr => 
        {
            ARLibraryIndex index = new ARLibraryIndex();
            index.id = arMetadata.id;
            index.spr = spr;
            // Texture pixel size divided by 100, with depth 1; a 512x256 texture gives (5.12,
            // 2.56, 1).
            index.spriteColliderSize = new Vector3(spr.texture.width / 100.0f, spr.texture.height / 100.0f, 1.0f);
            promise.Resolve(index);
        });

        return promise;
    }

    public Promise<AudioClip> LoadAudio(ARMetedataModel arMetadata)
    {
        Promise<AudioClip> promise = new Promise<AudioClip>();

        // Same lookup as LoadSprite, but for the audio operation; the loaded clip is passed on as
        // it is.
        Operations operations = arMetadata.sequence.First().operations.Find(d => d.OperationsType.Equals(OperationsType.audio));
        Singleton<OperationsHelper>.Instance.LoadAudios(operations).Catch(ex => 
        {
            promise.Reject(ex);
        }).Done(audio => 
        {
            promise.Resolve(audio);
        });

        return promise;
    }
}
