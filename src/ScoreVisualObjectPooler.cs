/*
 * Lends out ScoreVisual clones of a prefab that are parented under a container. The constructor
 * hides the prefab and prewarms n clones. GetObject takes the front clone and creates one when
 * none remain.
 */
using UnityEngine;

public class ScoreVisualObjectPooler : ObjectPooler<ScoreVisual>
{
    private ScoreVisual prefab;

    private Transform parent;

    public ScoreVisualObjectPooler(int n,ScoreVisual p,Transform container) {
        prefab = p;
        parent = container;
        prefab.gameObject.SetActive(false);
        for (int i = 0; i < n; i++) {
            CreateObject();
        }
    }

    public override ScoreVisual GetObject()
    {
        if (_available.Count == 0)
        {
            CreateObject();
        }
        ScoreVisual o = _available[0];
        _inUse.Add(o);
        _available.RemoveAt(0);
        return o;
    }

    protected override void CreateObject()
    {
        // Clones copy the prefab's inactive state and are not switched on here.
        ScoreVisual o = GameObject.Instantiate(prefab) as ScoreVisual;
        o.transform.SetParent(parent, false);
        _available.Add(o);
    }

    protected override void CleanUp(ScoreVisual o)
    {
        o.transform.SetParent(parent,false);
    }

    /// <summary>
    /// Hides every child of the container without returning any items to _available.
    /// </summary>
    public void DeactivateAll() {
        for(int i=0;i<parent.childCount;i++) {
            parent.GetChild(i).gameObject.SetActive(false);
        }
    }
}
