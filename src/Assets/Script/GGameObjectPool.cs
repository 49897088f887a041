/*
 * Reuses GameObjects from a prototype object or a Resources path by keeping handed-out objects in
 * one list and idle ones in another. The constructors and chained setters configure the parent,
 * how a new clone's transform is reset, and whether idle objects are deactivated. getObject takes
 * an idle object or clones a new one. recycle and recycleAll move objects back to the idle list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GGameObjectPool
{
    public enum Reset
    {
        Prototype,
        Default,
        Dont
    }

    private List<GameObject> objUsingPool;
    private List<GameObject> objUnusingPool;
    private Transform parent;
    private Reset resetType;
    private bool isUnusedToUnActive;
    private GameObject prototypeObj;
    private string prototypeResPath;

    public GGameObjectPool(GameObject prototypeObj, bool alsoUsePrototype)
    {
        init();
        this.prototypeObj = prototypeObj;
        if (alsoUsePrototype)
        {
            // The prototype itself goes into the idle list, so the first getObject returns it
            // rather than a clone.
            objUnusingPool.Add(prototypeObj);
        }
    }

    public GGameObjectPool(string objResPath)
    {
        init();
        prototypeResPath = objResPath;
    }

    public GGameObjectPool setParent(Transform parent)
    {
        this.parent = parent;

        return this;
    }

    public GGameObjectPool setReset(Reset resetType)
    {
        this.resetType = resetType;

        return this;
    }

    public GGameObjectPool setUnusedToUnActive(bool isUnusedToUnActive)
    {
        this.isUnusedToUnActive = isUnusedToUnActive;
        if (isUnusedToUnActive)
        {
            // Objects that are already idle are deactivated at once, so turning the flag on later
            // still hides them.
            for (int i = 0; i < objUnusingPool.Count; i++)
            {
                objUnusingPool[i].SetActive(false);
            }
        }

        return this;
    }

    /// <summary>
    /// count is a target size for the idle list, not a number to add: an idle list of 3 with
    /// extend(5) creates 2 objects.
    /// </summary>
    public GGameObjectPool extend(int count)
    {
        while (objUnusingPool.Count < count)
        {
            GameObject obj = createObject();
            if (isUnusedToUnActive)
            {
                obj.SetActive(false);
            }
            objUnusingPool.Add(obj);
        }

        return this;
    }

    public GameObject getObject()
    {
        GameObject obj;

        if (objUnusingPool.Count > 0)
        {
            // Idle objects are handed out oldest first.
            obj = objUnusingPool[0];
            objUnusingPool.RemoveAt(0);
        }
        else
        {
            obj = createObject();
        }

        if (isUnusedToUnActive)
        {
            obj.SetActive(true);
        }

        objUsingPool.Add(obj);

        return obj;
    }

    public void recycle(GameObject obj)
    {
        if (isUnusedToUnActive)
        {
            obj.SetActive(false);
        }

        objUsingPool.Remove(obj);
        objUnusingPool.Add(obj);
    }

    public void recycleAll()
    {
        foreach (GameObject obj in objUsingPool)
        {
            if (isUnusedToUnActive)
            {
                obj.SetActive(false);
            }

            objUnusingPool.Add(obj);
        }

        objUsingPool.Clear();
    }

    public List<GameObject> getUsingObjs()
    {
        // This returns the live list, so a caller that edits it changes the pool's bookkeeping.
        return objUsingPool;
    }

    public List<GameObject> getUnusingObjs()
    {
        return objUnusingPool;
    }

    /// <summary>
    /// The pool's clones share the prototype's parent and local transform, and idle ones are
    /// inactive. Because setUnusedToUnActive runs last, the prototype itself is deactivated here.
    /// </summary>
    public static GGameObjectPool CreatePrototypeUsual(GameObject prototypeObj)
    {
        return new GGameObjectPool(prototypeObj, true)
            .setParent(prototypeObj.transform.parent)
            .setReset(Reset.Prototype)
            .setUnusedToUnActive(true);
    }

    private void init()
    {
        objUsingPool = new List<GameObject>();
        objUnusingPool = new List<GameObject>();
    }

    private GameObject createObject()
    {
        GameObject prefab;
        // A prototype object takes precedence over a resource path. With neither set, the result
        // is null.
        if (prototypeObj != null)
        {
            prefab = prototypeObj;
        }
        else if (!string.IsNullOrEmpty(prototypeResPath))
        {
            prefab = Resources.Load(prototypeResPath) as GameObject;
        }
        else
        {
            return null;
        }

        GameObject obj = GameObject.Instantiate(prefab);
        // Reset.Dont has no case below, so such a clone keeps whatever transform it has after
        // SetParent.
        obj.transform.SetParent(parent);

        switch (resetType)
        {
            case Reset.Prototype:
                obj.transform.localPosition = prefab.transform.localPosition;
                obj.transform.localEulerAngles = prefab.transform.localEulerAngles;
                obj.transform.localScale = prefab.transform.localScale;
                break;
            case Reset.Default:
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localEulerAngles = Vector3.zero;
                obj.transform.localScale = Vector3.one;
                break;
        }

        return obj;
    }
}
