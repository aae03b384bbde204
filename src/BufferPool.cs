/*
 * Keeps a queue of inactive instances of one prefab under one parent, so objects can be reused
 * instead of created and destroyed. The constructor fills the queue up front. GetObject takes from
 * it and activates the object, and Recycle deactivates an object and puts it back for a later
 * call.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Buffer池
/// </summary>
public class BufferPool
{
    Queue<GameObject> pool;
    GameObject prefab;
    Transform prefabParent;

    /// <summary>
    /// 快取池
    /// </summary>
    /// <param name="obj">對應prefab</param>
    /// <param name="parent">對應父物件</param>
    /// <param name="count">對應數量</param>
    public BufferPool(GameObject obj, Transform parent, int count)
    {
        prefab = obj;
        pool = new Queue<GameObject>(count);
        prefabParent = parent;
        for (int i = 0; i < count; i++)
        {
            GameObject go = GameObject.Instantiate(prefab);
            go.transform.parent = prefabParent;
            go.name = "Clone0" + i;
            go.SetActive(false);
            pool.Enqueue(go);
        }
    }

    /// <summary>
    /// 取得對應obj
    /// </summary>
    /// <returns></returns>
    public GameObject GetObject()
    {
        GameObject go = null;
        if (pool.Count > 0)
        {
            go = pool.Dequeue();
            // A reused object is moved to the parent's position, while a fresh one below keeps the
            // prefab's position.
            go.transform.position = prefabParent.position;
        }
        else
        {
            // An empty pool makes a new instance, which joins the queue only once it is recycled.
            go = GameObject.Instantiate(prefab);
            go.transform.SetParent(prefabParent);
        }
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// 將對應item放入池子內
    /// </summary>
    /// <param name="obj"></param>
    public void Recycle(GameObject obj)
    {
        obj.SetActive(false);
        pool.Enqueue(obj);
    }
}
