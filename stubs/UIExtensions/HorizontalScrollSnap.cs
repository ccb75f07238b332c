// Stand-in for Unity UI Extensions: HorizontalScrollSnap, sliding its ScrollRect's content to a page over the frames.
using UnityEngine;
using UnityEngine.UI;

public class HorizontalScrollSnap : MonoBehaviour
{
	public float transitionSpeed = 7.5f;

	RectTransform content;
	Vector2 target;
	bool moving;

	// Page i is child i of the ScrollRect's content; an index past either end snaps to the last page there.
	public void SnapLocation(int index)
	{
		var scroll = GetComponent<ScrollRect>();
		content = scroll != null ? scroll.content : null;
		if (content == null || content.childCount == 0) return;
		var page = content.GetChild(Mathf.Clamp(index, 0, content.childCount - 1));
		target = new Vector2(-page.localPosition.x, content.anchoredPosition.y);
		moving = true;
	}

	void Update()
	{
		if (!moving || content == null) return;
		content.anchoredPosition = Vector2.Lerp(content.anchoredPosition, target, transitionSpeed * Time.deltaTime);
		if (Vector2.Distance(content.anchoredPosition, target) < 0.5f)
		{
			content.anchoredPosition = target;
			moving = false;
		}
	}
}
