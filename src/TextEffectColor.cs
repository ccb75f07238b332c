using UnityEngine;
using TMPro;
using UnityEngine.UI;

//Used for changing the color of shadows and outlines that are part of the text mesh pro on an object.
public class TextEffectColor:MonoBehaviour
{
	/// <summary>
	/// Components are cached in Awake; effects added later are not recoloured.
	/// </summary>
	private Shadow[] shadows;
	private Outline[] outlines;
	private TextMeshProUGUI tmpro; 
	private void Awake()
	{
		shadows = GetComponents<Shadow>();
		outlines = GetComponents<Outline>();
		tmpro = GetComponent<TextMeshProUGUI>();
	}

	public void ChangeColor(Color c)
	{
		if (shadows != null)
		{
			for (int i = 0; i < shadows.Length; i++)
			{
				shadows[i].effectColor = c;
			}
		}
		if (outlines != null)
		{
			for (int i = 0; i < outlines.Length; i++)
			{
				outlines[i].effectColor = c;
			}
		}
		
		//one important consideration for the outlines on text, is that when you UPDATE the color of the mesh renderer
		//with a shared material, the outlined material is then overwritten with the color you pass it
		//so what we do is update the outline color, AND update the underlay color within the shared material
		//with the color you pass the function
		if (tmpro != null)
		{
			tmpro.outlineColor = c;
			// fontSharedMaterial is shared, so the underlay colour changes on every text using
			// that material.
			tmpro.fontSharedMaterial.SetColor(ShaderUtilities.ID_UnderlayColor, c);
			tmpro.SetMaterialDirty();
		}
	}
}
