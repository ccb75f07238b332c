/*
 * Animates a renderer's material every frame while EnableFX is true. It scrolls the main and
 * detail albedo offsets by Time.time, can wobble the detail tiling and the scroll on a cosine/sine
 * cycle, and can pulse the material alpha between minFadeThreshhold and its starting alpha. The
 * color setters update the material and refresh cached on/off colors. FadeInMaterial and
 * FadeOutMaterial then blend _Color between those two colors over one second in a coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace com.galrarex.fx
{
	[AddComponentMenu("FX/Flow Material")]
	[RequireComponent(typeof(Renderer))]
	public class FxFlow : MonoBehaviour
	{
		public Renderer rend;
		public bool mainTexture;
		
		public Vector2 MainTexScrollSpeed = new Vector2(0.0f, 0.0f);
		public Vector2 SecondaryScrollSpeed = new Vector2(0.0f, 0.0f);

		//detail 2
		public bool detail2 = true;

		public bool activateFading;
		/// <summary>
		/// Alpha at which the pulse stops fading out and starts fading back in.
		/// </summary>
		public float minFadeThreshhold;
		/// <summary>
		/// Alpha change per second during the pulse, so 2.5 moves alpha by 0.05 in a 0.02 s frame.
		/// </summary>
		public float fadePerSecond = 2.5f;

		//oscillation of the detail texture scale
		public bool oscillateScaling;
		public float oscillateSpeed = 1.0f;
		/// <summary>
		/// Amplitudes of the tiling wobble: 0.05 makes the detail map's x scale swing between 0.95
		/// and 1.05.
		/// </summary>
		public Vector2 oscillateFactors = new Vector2(0.05f, 0.02f);

		//for shifting
		public bool shifting;
		public Vector2 shiftFactors = new Vector2(0.05f, 0.02f);
		public float shiftSpeed = 1.0f;

		//fx on or off
		public bool EnableFX = true;

		/// <summary>
		/// Upper limit of the alpha pulse, read from the material in Start.
		/// </summary>
		private float defaultAlpha;
		/// <summary>
		/// Direction of the alpha pulse; it flips at each limit.
		/// </summary>
		private bool fadeOut = true;

		/// <summary>
		/// The fade coroutines' end points; offColor is onColor with zero alpha. Both stay clear
		/// black until SetCurrentColor runs, so the fade methods need a color setter or
		/// SetCurrentColor called first.
		/// </summary>
		private Color onColor;
		private Color offColor;

		void Start()
		{
			rend = GetComponent<Renderer>();

			// Reading rend.material gives this renderer its own material instance, so the changes
			// here do not alter other objects that share the asset.
			Color c = rend.material.color;

			defaultAlpha = c.a;
		}

		public void SetEmmisionColor(Color newColor)
		{
			if(rend == null)
			{
				rend = GetComponent<Renderer>();
			}
			
			// The emission color only shows once the _EMISSION keyword is enabled on the material.
			rend.material.EnableKeyword("_EMISSION");
			rend.material.SetColor("_EmissionColor", newColor);
			// The cached fade colors come from _Color; the emission color is not part of them.
			SetCurrentColor();
		}

		/// <summary>
		/// Sets the material's color
		/// </summary>
		public void SetFlowColor(Color newColor)
		{
			if(rend == null)
			{
				rend = GetComponent<Renderer>();
			}

			rend.material.SetColor("_Color", newColor);

			SetCurrentColor();
		}

		public void SetCurrentColor()
		{
			onColor = rend.material.GetColor("_Color");
			offColor = new Color (onColor.r, onColor.g, onColor.b, 0);
		}

		void Update()
		{
			if(EnableFX)
			{
				//do the oscillation
				if(oscillateScaling)
				{
					// Wobble centered on 1; cosine on x and sine on y make the tiling trace an
					// ellipse over time.
					float x = (Mathf.Cos( Time.time * oscillateSpeed)*oscillateFactors.x) + 1;
					float y = (Mathf.Sin( Time.time * oscillateSpeed)*oscillateFactors.y) + 1;

					rend.material.SetTextureScale("_DetailAlbedoMap", new Vector2(x, y));
				}

				//for shifting the texture
				if(shifting)
				{
					// The same wobble scales the scroll offset, so a shiftFactors.x of 0.05 keeps
					// the x offset between 0.95 and 1.05 times its plain value.
					float x = (Mathf.Cos( Time.time * shiftSpeed)*shiftFactors.x) + 1;
					float y = (Mathf.Sin( Time.time * shiftSpeed)*shiftFactors.y) + 1;

					// Animate the detail albedo map
					if(detail2)
					{
						// Offsets are rebuilt from Time.time each frame rather than added to, so
						// they grow without limit as time passes.
						rend.material.SetTextureOffset ("_DetailAlbedoMap", new Vector2 (Time.time * SecondaryScrollSpeed.x * x, Time.time * SecondaryScrollSpeed.y * y));
					}
					// Animate the main texture
					if(mainTexture)
					{
						rend.material.SetTextureOffset ("_MainTex", new Vector2 (Time.time * MainTexScrollSpeed.x * x, Time.time * MainTexScrollSpeed.y * y));
					}
				}

				else
				{
					// Animate the detail albedo map
					if(detail2)
					{
						rend.material.SetTextureOffset ("_DetailAlbedoMap", new Vector2 (Time.time * SecondaryScrollSpeed.x, Time.time * SecondaryScrollSpeed.y));
					}

					// Animate the main texture
					if(mainTexture)
					{
						rend.material.SetTextureOffset ("_MainTex", new Vector2 (Time.time * MainTexScrollSpeed.x, Time.time * MainTexScrollSpeed.y));
					}
				}

				//for fading material
				if(activateFading)
				{
					Color c = rend.material.color;

					float amt = fadePerSecond * Time.deltaTime;

					if(fadeOut)
					{
						rend.material.color = new Color(c.r, c.g, c.b, c.a - amt);

						// The check uses the alpha from before this frame's step, so alpha can go
						// one step past the threshold before the direction flips.
						if(c.a <= minFadeThreshhold)
						{
							fadeOut = false;
						}
					}
					else
					{
						rend.material.color = new Color(c.r, c.g, c.b, c.a + amt);
						
						if(c.a >= defaultAlpha)
						{
							fadeOut = true;
						}
					}
				}
			}
		}

		public void FadeOutMaterial()
		{
			// Both coroutines are stopped first, so a fade-in and a fade-out never run together.
			// They are started by name because StopCoroutine with a string only finds coroutines
			// started that way.
			StopCoroutine("SmoothColorOn");
			StopCoroutine("SmoothColorOff");

			StartCoroutine ("SmoothColorOff");
		}

		public void FadeInMaterial()
		{
			StopCoroutine("SmoothColorOn");
			StopCoroutine("SmoothColorOff");

			StartCoroutine ("SmoothColorOn");
		}

		private IEnumerator SmoothColorOn()
		{
			float timeToLerp = 1.0f;
			float progress = 0;
			
			while(progress < timeToLerp)
			{
				progress+= Time.deltaTime;
				
				// On the last frame progress/timeToLerp can exceed 1, but Color.Lerp clamps it, so
				// the loop ends exactly on onColor.
				rend.material.SetColor("_Color", Color.Lerp (offColor, onColor, progress/timeToLerp));
				yield return new WaitForEndOfFrame();
			}
		}
		
		private IEnumerator SmoothColorOff()
		{
			float timeToLerp = 1.0f;
			float progress = 0;
			
			while(progress < timeToLerp)
			{
				progress+= Time.deltaTime;
				
				// As in SmoothColorOn, the clamp makes the loop end exactly on offColor.
				rend.material.SetColor("_Color", Color.Lerp (onColor, offColor, progress/timeToLerp));
				yield return new WaitForEndOfFrame();
			}
		}
	}
}
