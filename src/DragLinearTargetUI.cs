/*
 * Lets the player slide a handle along its parent's x axis toward a destination, raising
 * OnHitTarget while it overlaps a collider named Destination and easing it back to its rest
 * position when released elsewhere. Update plays both the spring-back and the move to dest over a
 * fixed quarter second.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class DragLinearTargetUI : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {

    public event Action OnHitTarget = delegate { };
    public Transform dest;
    private Camera enterCamera;
    private float duration = 0.25f;

    private Vector3 startingPos;
    private bool hit;
    private bool lerp;
    private float currentTime;
    private Vector3 currentPos;
    private Vector3 endPos;

    private void Awake() {
        startingPos = transform.localPosition;
    }

    private void OnEnable() {
        hit = false;
        lerp = false;
        currentTime = 0f;
        transform.localPosition = startingPos;
    }

    public void OrientationChange() {
        // Call after layout changes so later spring-backs and re-enables return to the new place.
        startingPos = transform.localPosition;
    }

    public void OnBeginDrag(PointerEventData eventData) {
        Debug.Log("Start drag");
        enterCamera = eventData.pressEventCamera;
    }

    public void OnDrag(PointerEventData eventData) {
        if (lerp)
            return;
        Vector2 newPosition;
        RectTransform rect = transform.parent.GetComponent<RectTransform>();
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, enterCamera, out newPosition);
        transform.localPosition = new Vector3(newPosition.x, 0f, 0f);
        Collider2D overlap = Physics2D.OverlapCircle(transform.position, 0.25f);
        // OnHitTarget fires on every drag event while the overlap holds, so listeners can be
        // called many times in one drag.
        if (overlap != null && overlap.name == "Destination") {
            hit = true;
            OnHitTarget();
        } else {
            hit = false;
        }
    }

    public void OnEndDrag(PointerEventData eventData) {
        Debug.Log("End drag");
        if (!hit)
            SpringBack();
    }

    private void Update() {
        if (lerp) {
            currentTime += Time.deltaTime;
            // Clamping to duration makes the last frame land exactly on endPos before the lerp
            // stops.
            if (currentTime > duration) {
                currentTime = duration;
                lerp = false;
            }
            float lerpTime = currentTime / duration;
            // Sine ease-out: halfway through, at 0.125 s, sin(pi/4) gives about 0.71 of the
            // distance.
            lerpTime = Mathf.Sin(lerpTime * Mathf.PI * 0.5f);
            transform.localPosition = Vector3.Lerp(currentPos, endPos, lerpTime);
        }
    }

    public void SpringBack() {
        lerp = true;
        currentPos = transform.localPosition;
        endPos = startingPos;
    }

    public void CompletePosition() {
        lerp = true;
        currentPos = transform.localPosition;
        endPos = dest.localPosition;
    }
}
