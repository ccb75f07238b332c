/*
 * Editor-created asset that holds a single version string.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "SwitchDisplayVersion.asset", menuName = "Galrarex/SwitchDisplayVersion")]
public class SwitchDisplayVersion : ScriptableObject {

    public string Version;

}
