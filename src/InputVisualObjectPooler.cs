/*
 * Lends out InputVisual clones of a prefab that are parented under a container. The constructor
 * hides the prefab and prewarms n clones. GetObject takes the front clone and creates one when
 * none remain. CleanUp reparents released clones.
 */
using UnityEngine;

public class InputVisualObjectPooler : ObjectPooler<InputVisual>
{
    private InputVisual prefab;

    private Transform parent;

    public InputVisualObjectPooler(int n,InputVisual p,Transform container) {
        prefab = p;
        parent = container;
        prefab.gameObject.SetActive(false);
        for (int i = 0; i < n; i++) {
            CreateObject();
        }
    }

    public override InputVisual GetObject() {
        if (_available.Count == 0)
        {
            CreateObject();
        }
        InputVisual o = _available[0];
        _inUse.Add(o);
        _available.RemoveAt(0);
        return o;
    }

    protected override void CreateObject()
    {
        Debug.LogWarning("Create new pooled object");
        InputVisual o = GameObject.Instantiate(prefab) as InputVisual;
        // Clones start inactive like the prefab, so each one is switched on here.
        o.gameObject.SetActive(true);
        o.transform.SetParent(parent, false);
        _available.Add(o);
    }

    protected override void CleanUp(InputVisual o)
    {
        o.transform.SetParent(parent,false);
    }
}
