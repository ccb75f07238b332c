/*
 * Declares a MonoBehaviour whose Start and Update bodies are empty.
 */
using UnityEngine;

public class LightingColorChooserWidget : MonoBehaviour
{

    void Start()
    {

    }

    void Update()
    {

    }
}
