/*
 * Fills this UI object with an x-by-y grid of prefab copies. Each copy is anchored to its own
 * fraction of the parent, and its column and row are stamped into its RecordPositionButton.
 */
using UnityEngine;
using UnityEngine.UI;

public class FullScreenGrid : MonoBehaviour 
{
	public int x;
	public int y;
	public GameObject prefab;

	// Use this for initialization
	void Start () 
	{
		prefab.SetActive(false);

		float xfract = 1.0f/x;
		float yfract = 1.0f/y;

		for(int i = 0; i < x; i++)
		{
			for(int j = 0; j < y; j++)
			{
				var newObj = Instantiate(prefab, Vector3.zero, Quaternion.identity);

				newObj.transform.SetParent(this.transform, false);
				newObj.SetActive(true);

				var info = newObj.GetComponent<RecordPositionButton>();
				info.x = i;
				info.y = j;

				var rect = newObj.GetComponent<RectTransform>();
				// For x=4, y=2, the cell at i=1, j=0 spans anchors (0.25, 0) to (0.5, 0.5).
				rect.anchorMin = new Vector2(i * xfract, j * yfract);
				rect.anchorMax = new Vector2((i+1) * xfract, (j+1) * yfract);
			}
		}
	}
}
