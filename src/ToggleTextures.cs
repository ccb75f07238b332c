/*
 * Switches the main texture of every child renderer off and back on. Start records each renderer's
 * texture. EnableTextures sets textures to null or restores the recorded ones. Update applies
 * changes to texturesOn made from outside.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToggleTextures : MonoBehaviour {

    Dictionary<Renderer, Texture> textureMap;

    public bool texturesOn = true;
    /// <summary>
    /// This shadow copy lets Update notice when texturesOn has changed without a call to
    /// EnableTextures.
    /// </summary>
    bool _texturesOn = true;

    // Use this for initialization
    void Start () {

        textureMap = new Dictionary<Renderer, Texture>();

        var meshRenderers = GetComponentsInChildren<Renderer>();

        foreach(Renderer rndr in meshRenderers)
        {
            textureMap.Add(rndr, rndr.material.mainTexture);
        }

        if (!texturesOn)
            EnableTextures(false);
		
	}
	
	// Update is called once per frame
	void Update () {

        if(_texturesOn != texturesOn)
        {
            EnableTextures(texturesOn);
        }
		
	}

    public void EnableTextures(bool b)
    {
        texturesOn = b;
        _texturesOn = b;

        foreach(var kv in textureMap)
        {
            // Restoring uses the textures recorded in Start, so textures assigned later are
            // replaced by those.
            kv.Key.material.mainTexture = _texturesOn ? kv.Value : null;
        }
    }
}
