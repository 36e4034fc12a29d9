/*
 * Reuses MonoBehaviour instances: destroy deactivates an object and parks it under a shared
 * free-list holder, and instantiate reactivates the most recently freed one before cloning the
 * prefab.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPool<T> where T : MonoBehaviour
{
    public T instantiate(T prefab, Transform parent = null)
    {
        T returnValue = null;
        if(freeList.Count > 0)
        {
            returnValue = freeList[freeList.Count - 1];
            freeList.RemoveAt(freeList.Count - 1);
            returnValue.gameObject.SetActive(true);
        }
        else
        {
            // A reused object keeps its state from when it was freed, whatever prefab is passed.
            returnValue = GameObject.Instantiate<T>(prefab);
        }
        returnValue.transform.SetParent(parent);
        return returnValue;
    }

    public void destroy(T obj)
    {
        obj.gameObject.SetActive(false);
        freeList.Add(obj);
        obj.transform.parent = PiperMain.p.game.freeListObject.transform;
    }

    private List<T> freeList = new List<T>();
}
