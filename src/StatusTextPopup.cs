/*
 * Grows and recolours a text over a fixed time, then destroys its own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatusTextPopup : MonoBehaviour {
    public Text textObj;
    public float duration = 1f;
    public float scaleTo = 1.5f;

    public Color startColor = new Color(1f,1f,1f,1f);
    public Color endColor = new Color(1f, 1f, 1f, 0.5f);

    private float startTime;
    // Use this for initialization
    void Start () {
        startTime = Time.time;
    }
	
	// Update is called once per frame
	void Update () {
        if (Time.time-startTime > duration)
        {
            GameObject.Destroy(gameObject);
        } else {
            // t runs from 0 to 1 over duration. With the defaults, 0.5 s in gives scale 1.25 and
            // alpha 0.75.
            float t = (Time.time-startTime) / duration;

            transform.localScale = Vector3.Lerp(Vector3.one, new Vector3(scaleTo,scaleTo,scaleTo), t);
            textObj.color = Color.Lerp(startColor, endColor, t);
        }
	}
}
