/*
 * Places pooled trail and tap-effect objects at touch or mouse positions converted to world space.
 * Start picks a camera, loads both prefabs and fills the pools. After that, trails follow input
 * either from Update, when externalControl is off, or from outside callers through MoveWithTouch.
 * Tap places the next tap effect in rotation.
 */
using UnityEngine;
using System.Collections.Generic;

public class GestureTrail : MonoBehaviour
{
    private int tapCount;
    public float zDepth = 5f;
    public int maxTouches = 3;
    public int maxTaps = 10;
    public bool externalControl = true;

    private Camera cam;
    private List<GameObject> gestureTrailPool;
    private List<GameObject> gestureTapPool;

    private GameObject gestureTrailPrefab;
    private GameObject gestureTapPrefab;



    void Start()
    {
        // Prefers a camera whose GameObject is named "UICamera", falling back to the main camera.
        foreach (Camera c in Camera.allCameras)
        {
            if (c.gameObject.name == "UICamera")
            {
                cam = c;
                break;
            }
        }

        if (cam == null)
        {
            cam = Camera.main;
        }

        gestureTrailPool = new List<GameObject>();
        gestureTapPool = new List<GameObject>();

        gestureTrailPrefab = ResourcesUtil.LoadPrefab("GestureTrail", null) as GameObject;
        gestureTapPrefab = ResourcesUtil.LoadPrefab("GestureTap", null) as GameObject;
        Initialize();

    }

    void Initialize()
    {
        // Without the trail prefab no objects are pooled, and the pool-size checks then make
        // Update and MoveWithTouch do nothing.
        if (gestureTrailPrefab == null)
            return;

        Debug.Log("Initialize GestureTrail");

        for (int i = 0; i < maxTouches; ++i)
        {
            GameObject gestureTrail = Instantiate(gestureTrailPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            gestureTrailPool.Add(gestureTrail);
        }

        for (int i = 0; i < maxTaps; ++i)
        {
            GameObject gestureTap = Instantiate(gestureTapPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            // Tap effects wait inactive until Tap places and shows them.
            gestureTap.SetActive(false);
            gestureTapPool.Add(gestureTap);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // If external control was not enabled we handle touches internally
        // This component will automatically follow touches with trails		
        if (!externalControl && gestureTrailPool.Count > 0)
        {
            // Override touches with mouse on a non multitouch platform
            if ((!Input.multiTouchEnabled) && Input.GetMouseButton(0))
            {
                // On a platform without multitouch, a held left mouse button drives the first
                // trail.
                MoveTrail(Input.mousePosition.x, Input.mousePosition.y, gestureTrailPool[0]);
            }
            else
            {
                for (int i = 0; i < Input.touchCount; i++)
                {
                    // Each touch moves the trail with the same index.
                    Touch touch = Input.GetTouch(i);
                    MoveWithTouch(touch, i);
                }
            }
        }
    }

    public void MoveWithTouch(Touch t, int id)
    {
        // Touch indices beyond the pool are ignored; for example, a fourth finger is ignored when
        // maxTouches is 3.
        if (gestureTrailPool.Count > id)
        {
            MoveTrail(t.position.x, t.position.y, gestureTrailPool[id]);
        }
    }

    private void MoveTrail(float x, float y, GameObject obj)
    {
        if (cam == null)
            return;
        // zDepth is the distance in front of the camera at which the screen point is placed.
        Vector3 worldPosition = cam.ScreenToWorldPoint(new Vector3(x, y, zDepth));
        obj.transform.position = worldPosition;
    }

    /// <summary>
    /// Uses the pool round-robin, so with ten taps the eleventh reuses the first. Objects are
    /// activated here and stay active afterwards.
    /// </summary>
    public void Tap(Touch t)
    {
        GameObject gestureTapObj = gestureTapPool[tapCount];
        if (gestureTapObj == null)
            return;
        Vector3 worldPosition = cam.ScreenToWorldPoint(new Vector3(t.position.x, t.position.y, zDepth));
        gestureTapObj.transform.position = worldPosition;
        gestureTapObj.SetActive(true);
        tapCount++;
        if (tapCount >= gestureTapPool.Count)
        {
            tapCount = 0;
        }
    }


}
