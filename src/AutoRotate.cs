/*
 * Spins its GameObject in one of two ways. Normally Start sets up one looping, linear iTween
 * rotation. With Skybox set, Update instead rotates the scene's skybox material through its
 * _Rotation property.
 */
using UnityEngine;

public class AutoRotate: MonoBehaviour{
    public bool Xrotation;
    public bool xBackwards;
    public bool Yrotation;
    public bool yBackwards;
    public bool Zrotation;
    public bool zBackwards;
    public float rotateSpeed= 25;
    
    public bool Skybox;
    public float sb_interval = 0.1f;
    private float currentTime;
    
    void Start () {
        if (Skybox) {
            // Don't need to do anything here. Handled in Update when Skybox is true
            return;
        }
        
        // Each axis starts at 1, is zeroed when its rotation flag is off, then negated when its
        // backwards flag is on. For example, Xrotation with xBackwards plus Yrotation gives (-1,
        // 1, 0).
        var x = 1f;
        var y = 1f;
        var z = 1f;
        if (!Xrotation) {
            x = 0;
        }
        
        if (!Yrotation) {
            y = 0;
        }
        
        if (!Zrotation) {
            z = 0;
        }

        if (xBackwards) {
            x *= -1;
        }
        
        if (yBackwards) {
            y *= -1;
        }
        
        if (zBackwards) {
            z *= -1;
        }
        
        // The name "autoRotate" labels this tween, and LoopType.loop restarts it endlessly at the
        // same speed.
        iTween.RotateBy (this.gameObject, iTween.Hash (
            "name", "autoRotate",
            "amount", new Vector3 (x, y, z),
            "looptype", iTween.LoopType.loop,
            "easetype", iTween.EaseType.linear,
            "speed", rotateSpeed
        ));
    }

    void Update() {
        if (Skybox && Time.time > currentTime) {

                // currentTime starts at 0, so the first frame writes. The angle is absolute
                // (Time.time * rotateSpeed, e.g. 2 s at 25 gives 50), so sb_interval only
                // throttles how often it is written.
                currentTime = Time.time + sb_interval;
                RenderSettings.skybox.SetFloat("_Rotation", Time.time * rotateSpeed);
        }
    }
}
