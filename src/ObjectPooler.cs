/*
 * Generic pool that keeps items in an available list and an in-use list. GetObject takes the front
 * available item and asks CreateObject for one when the list is empty, so subclasses must override
 * CreateObject to add to _available. ReleaseObject returns the oldest in-use item after running
 * CleanUp on it.
 */
using UnityEngine;
using System.Collections.Generic;


public class ObjectPooler<T>
{
    protected List<T> _available; // pool list

    protected List<T> _inUse;



    public ObjectPooler()
    {
        _available = new List<T>();
        _inUse = new List<T>();

    }

    //gets from pool
   public virtual T GetObject()
    {
        if (_available.Count == 0)
        {
            CreateObject();
        }
        T o = _available[0];
        _inUse.Add(o);
        _available.RemoveAt(0);
       return o;
    }

    //used to release objects back into the pool
    public void ReleaseObject()
    {
        if (_inUse.Count <= 0) return;
        T o = _inUse[0];
        CleanUp(o);
        _available.Add(o);
        _inUse.Remove(o);
    }

    protected virtual void CreateObject() {

    }

    protected virtual void CleanUp(T obj) {

    }
    
}
