/*
 * Declares a component whose Start is empty, so it adds no behaviour.
 */
using UnityEngine;
using TMPro;


public class DisplayVersion : MonoBehaviour
{
    private void Start() {
    }
}
