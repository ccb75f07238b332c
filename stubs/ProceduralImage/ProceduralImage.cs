// Stand-in for Procedural UI Image: ProceduralImage, an Image whose rounded shape is drawn by the plug-in (not drawn here).
namespace UnityEngine.UI.ProceduralImage
{
	public class ProceduralImage : Image { }
}
