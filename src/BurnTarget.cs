/*
 * A UI target that either glides to a given local position or flies off in a random direction and
 * destroys itself after timeToLive seconds. FlyToDestination or FlyFromSource records the start
 * and end points and sets animate. Update then advances currentTime each frame and eases the
 * position between those points. Hit runs once: it swaps the visible target for hit particles and
 * raises OnHit with this target. Disable tints the target image and removes any EventTrigger so
 * taps no longer reach it.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

public class BurnTarget : MonoBehaviour
{
    /// <summary>
    /// OnHit starts with an empty lambda, so Hit can invoke it without a null check even when
    /// nothing has subscribed.
    /// </summary>
    public event Action<BurnTarget> OnHit = t => { };

    public GameObject target;
    public GameObject tapUI;
    public Vector3 startPosition;
    public ParticleSystem hitParticles;
    public bool opponentTarget;
    public Color disableColor;

    public float timeToLive = 2f;
    public float hitPoints = 10f;

    /// <summary>
    /// Length in seconds of the eased move; currentTime is clamped to it below.
    /// </summary>
    float introDuration = 0.5f;
    bool animate = false;
    bool didHit = false;
    float currentTime = 0f;

    Vector3 newPosition;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
        if(animate)
        {
            currentTime += Time.deltaTime;

            // Clamping keeps t at exactly 1 once 0.5 s have passed, so the object holds at
            // newPosition on every later frame.
            if(currentTime > introDuration)
            {
                currentTime = introDuration;
            }


            float t = currentTime / introDuration;
            // Smoothstep 3t²−2t³ makes the move start and end slowly. For example, t = 0.25
            // becomes 0.0625 × 2.5 = 0.15625, and t = 0.5 stays 0.5.
            t = t * t * (3f - 2f * t);
            transform.localPosition = Vector3.Lerp(startPosition, newPosition, t);
        }

	}


    /// <summary>
    /// destination is in the same parent-local space as transform.localPosition.
    /// </summary>
    public void FlyToDestination(Vector3 destination)
    {
        startPosition = transform.localPosition;
        newPosition = destination;
        animate = true;
    }

    public void FlyFromSource()
    {
        startPosition = transform.localPosition;
        // The integer Range(0, 2) returns 0 or 1, so each sign is −1 or +1 with even odds.
        int x = UnityEngine.Random.Range(0, 2) == 1 ? 1 : -1;
        int y = UnityEngine.Random.Range(0, 2) == 1 ? 1 : -1;

        // The offset is 40–100 units sideways and 30–40 units vertically. For example, x = −1 and
        // a roll of 70 move the target 70 units left.
        float destX = UnityEngine.Random.Range(40f, 100f) * x;
        float destY = UnityEngine.Random.Range(30f, 40f) * y;
        newPosition = new Vector3(startPosition.x + destX, startPosition.y + destY, startPosition.z);
        animate = true;

        Waiters.Wait(timeToLive).Then(() =>
        {
            // Unity's overloaded equality makes a destroyed object compare equal to null, so the
            // callback does nothing if the target is already gone.
            if (this != null)
            {
                Destroy(this.gameObject);
            }
        });
    }

    public void Hit()
    {
        // The didHit guard means repeated taps raise OnHit only once.
        if(didHit)
        {
            return;
        }

        didHit = true;
        hitParticles.gameObject.SetActive(true);
        tapUI.SetActive(false);
        target.SetActive(false);
        OnHit(this);
    }

    public void Disable()
    {
        Image img = target.GetComponent<Image>();
        img.color = disableColor;
        tapUI.gameObject.SetActive(false);

        EventTrigger e = gameObject.GetComponent<EventTrigger>();
        if (e != null)
        {
            Destroy(e);
        }
    }
}
