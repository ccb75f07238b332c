/*
 * Rotates the object around its local z axis in fixed steps at about freq steps per second.
 */
using UnityEngine;

public class StepSpinner : MonoBehaviour {

    public float degreeStep = 30f;
    public float freq = 10f;

    private float lastUpdate;

	// Update is called once per frame
	void Update () {

        // At most one step happens per frame. With the defaults, a 30-degree step occurs every 0.1
        // s or more.
        if(Time.time > lastUpdate + 1/freq)
        {
            this.transform.localRotation *= Quaternion.Euler(0, 0, -degreeStep);
            lastUpdate = Time.time;
        }
		
	}
}
