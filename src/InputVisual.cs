using System;
using UnityEngine;

/// <summary>
/// One pressed button shown as an icon that drifts away in a direction and fades out over its
/// time to live. PlayGood and PlayBad tint it when the pattern it belongs to is judged.
/// </summary>
public class InputVisual : MonoBehaviour
{
	public SpriteRenderer icon;
	// The icon for a button is the sprite named after it ("A", "Up", "Clockwise", ...).
	public Sprite[] buttonSprites;
	public float speed = 1f;
	public Color goodColor = Color.green;
	public Color badColor = Color.red;

	public PressedButton button { get; private set; }

	Vector3 direction;
	float timeToLive;
	float age;
	Color tint = Color.white;

	void Awake()
	{
		if (icon == null)
			icon = GetComponentInChildren<SpriteRenderer>(true);
	}

	public void Initialize(PressedButton button, Vector3 direction, float timeToLive)
	{
		this.button = button;
		this.direction = direction;
		this.timeToLive = timeToLive;
		age = 0;
		tint = Color.white;
		transform.localPosition = Vector3.zero;
		if (icon != null && buttonSprites != null)
		{
			Sprite s = Array.Find(buttonSprites, sp => sp != null && sp.name == button.ToString());
			if (s != null)
				icon.sprite = s;
		}
		UpdateColor();
	}

	public void PlayGood()
	{
		tint = goodColor;
		UpdateColor();
	}

	public void PlayBad()
	{
		tint = badColor;
		UpdateColor();
	}

	void Update()
	{
		if (timeToLive <= 0)
			return;
		age += Time.deltaTime;
		transform.localPosition += direction * speed * Time.deltaTime;
		UpdateColor();
	}

	void UpdateColor()
	{
		if (icon == null)
			return;
		float alpha = timeToLive > 0 ? Mathf.Clamp01(1f - age / timeToLive) : 1f;
		icon.color = new Color(tint.r, tint.g, tint.b, alpha);
	}
}
