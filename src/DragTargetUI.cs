/*
 * Extends the tap button with dragging: the handle follows the pointer inside its parent, collects
 * per-event pointer deltas, and on release pushes its Rigidbody2D with the average delta and
 * reports the normalized direction through OnDragEnded. With followPath set, leaving every
 * collider during the drag, or releasing away from one named EndMarker, reports a miss instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class DragTargetUI : TapTargetUI,
    IBeginDragHandler, IDragHandler, IEndDragHandler {
    public event Action OnDragStarted = delegate { };
    public event Action<Vector2> OnDragEnded = delegate { };

    public bool dragEnabled = true;
    public bool followPath;
    public bool linearDragOnly;

    private Camera enterCamera;
    private Rigidbody2D rb;
    private Transform tagAlong;

    private Vector2 direction = Vector2.right;

    private List<Vector2> deltas;

    // Use this for initialization
    private void Start() {
        // The delta list and body are set here, so the drag handlers rely on Start having run
        // first.
        deltas = new List<Vector2>();
        rb = GetComponent<Rigidbody2D>();
    }

    public void OnBeginDrag(PointerEventData eventData) {
        if (!dragEnabled)
            return;
        enterCamera = eventData.pressEventCamera;
        deltas.Clear();
        OnDragStarted();
    }

    public void OnDrag(PointerEventData eventData) {
        if (!dragEnabled)
            return;
        Vector2 newPosition;
        RectTransform rect = transform.parent.GetComponent<RectTransform>();
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, enterCamera, out newPosition);
        // Linear mode keeps only the x coordinate and drags the buddy transform along with it.
        if (linearDragOnly) {
            transform.localPosition = new Vector3(newPosition.x, 0f, 0f);
            if (tagAlong)
                tagAlong.localPosition = new Vector3(transform.localPosition.x, 0f, 0f);
        } else {
            transform.localPosition = newPosition;
        }

        if (followPath) {
            Collider2D overlap = Physics2D.OverlapCircle(transform.position, 0.25f);
            // This can fire on every drag event spent off the path until hit is set.
            if (overlap == null && !hit) {
                InvokeMiss();
            }
        }

        deltas.Add(eventData.delta);
    }

    public void OnEndDrag(PointerEventData eventData) {
        if (!dragEnabled)
            return;
        deltas.Add(eventData.delta);
        Vector2 averageDelta = Vector2.zero;
        for (int i = 0; i < deltas.Count; i++)
            averageDelta += deltas[i];
        // A delta was just added, so the count is never zero; e.g. (10,0), (20,0), (30,0) average
        // to (20,0) and normalize to (1,0).
        averageDelta /= deltas.Count;
        Vector2 deltaNormal = averageDelta.normalized;

        if (followPath) {
            Collider2D[] overlaps = Physics2D.OverlapCircleAll(transform.position, 0.25f);
            if (overlaps != null && overlaps.Length > 0) {
                for (int i = 0; i < overlaps.Length; i++) {
                    Collider2D overlap = overlaps[i];
                    if (overlap != null && overlap.name == "EndMarker") {
                        hit = true;
                        rb.AddForce(averageDelta, ForceMode2D.Impulse);
                        break;
                    }
                }
            }

            if (!hit) {
                if (!hit)
                    InvokeMiss();
                // A path miss returns early, so OnDragEnded is not raised.
                return;
            }
        } else {
            hit = true;
            Vector3 dragDelta = averageDelta;
            if (linearDragOnly)
                dragDelta = new Vector3(averageDelta.x * direction.x, averageDelta.y * direction.y, 0f);
            rb.AddForce(dragDelta, ForceMode2D.Impulse);
        }

        OnDragEnded(new Vector2(deltaNormal.x, deltaNormal.y));
    }

    public void AddBuddy(Transform t) {
        tagAlong = t;
        tagAlong.localPosition = new Vector3(transform.localPosition.x, 0f, 0f);
    }

    public void SetDirection(Vector2 dir) {
        direction = dir;
    }
}
