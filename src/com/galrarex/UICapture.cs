using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Linq;

namespace com.galrarex
{
	/**
		 * A class that provides utility function to entirely or partially re-render 
		 * the UICapture component for capturing a texture from a UI element.
		 * 
		 * Intended usage:
		 * 1) Create your UI prefab to render
		 * 2) Create an empty game object
		 * 3) Add a Camera
		 * 4) Set the camera's Clear Flags to "Solid Color" with 0 alpha (transparent)
		 * 5) Set the camera's Culling Mask to 0 (Nothing)
		 * 6) Modify the camera's Rect to your resolution needs
		 * 7) (If pixel perfect is desired, set the background to 0 and Rect to 1,1)
		 * 8) Disable the camera
		 * 9) Add a Canvas component as a child to the object
		 * 10) Attach the camera to the Canvas's World Camera parameter
		 * 11) Disable the Canvas
		 * 12) (Optional) Disable pixel perfect in the Canvas
		 * 13) Attach this capture script to the empty game object
		 * 14) Set the capture script's Capture Camera to your camera
		 * 15) Set the capture script's Capture Canvas to your canvas
		 */
	public class UICapture : MonoBehaviour
	{
		//this is the camera that you use to look at the canvas and render it into the target texture
		[UnityNotNull]
		public Camera captureCamera;
		//the canvas that the captured element is cloned into
		[UnityNotNull]
		public Canvas captureCanvas;

		/// <summary>
		///     Captures the exiting texture and puts it into the arguemnted render texture
		/// </summary>
		/// <param name="obj">Object to capture</param>
		/// <param name="rt">Existing render texture to capture into</param>
		/// <returns>The render texture object</returns>
		public RenderTexture CaptureExistingTexture(UIBehaviour obj, RenderTexture rt)
		{
			// Leftover clones are removed first so only the new element is captured.
			ClearContents();
			
			//creates a duplicate of the current object, as a child of the capture canvas
			var clone = Instantiate(obj, captureCanvas.transform) as UIBehaviour;
			clone.transform.rotation = Quaternion.identity;
			clone.transform.localScale = Vector3.one;
			clone.transform.localPosition = Vector3.zero;
			
			// The clone takes this object's layer so the camera's culling mask decides whether it
			// is rendered.
			clone.gameObject.SetLayerRecursively(gameObject.layer);
			captureCamera.enabled = true;

			//in the next block, we enable the capture camera, set the render mode, and make it for the canvas to be captured to
			//the render texture
			captureCanvas.renderMode = RenderMode.ScreenSpaceCamera;
			captureCanvas.worldCamera = captureCamera;
			captureCamera.forceIntoRenderTexture = true;
			captureCamera.targetTexture = rt;
			// Renders once by hand; the camera is disabled straight after so it does not render
			// every frame into rt.
			captureCamera.Render();
			captureCamera.enabled = false;

			return rt;
		}

		public void CaptureExistingTextureAsync(UIBehaviour obj, RenderTexture rt, Action<RenderTexture> then)
		{
			StartCoroutine(CaptureExistingTextureCoroutine(obj, rt, then));
		}
		
		IEnumerator CaptureExistingTextureCoroutine(UIBehaviour obj, RenderTexture rt, Action<RenderTexture> then)
		{
			ClearContents();
			
			var clone = Instantiate(obj, captureCanvas.transform) as UIBehaviour;
			clone.transform.rotation = Quaternion.identity;
			clone.transform.localScale = Vector3.one;
			clone.transform.localPosition = Vector3.zero;

			clone.gameObject.SetLayerRecursively(gameObject.layer);
			// Waiting lets the clone's layout and canvas rebuild before rendering.
			yield return new WaitForEndOfFrame();

			captureCamera.enabled = true;

			captureCanvas.renderMode = RenderMode.ScreenSpaceCamera;
			captureCanvas.worldCamera = captureCamera;
			captureCamera.forceIntoRenderTexture = true;
			captureCamera.targetTexture = rt;
			captureCamera.Render();
			captureCamera.enabled = false;

			yield return new WaitForEndOfFrame();
			then(rt);
		}

		/// <summary>
		///     Captures and returns a new texture
		/// </summary>
		/// <param name="obj">Object to capture</param>
		/// <param name="width">Width of new texture</param>
		/// <param name="height">Height of new texture</param>
		/// <returns>Newly created render texture with captured element</returns>
		public RenderTexture CaptureNewTexture(UIBehaviour obj, int width, int height)
		{
			// A new texture each call; the caller owns and must release it.
			RenderTexture rt = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32);
			return CaptureExistingTexture(obj, rt);
		}

		/// <summary>
		///     Captures into the existing texture on the camera
		/// </summary>
		/// <param name="obj">Object to capture</param>
		/// <returns>The existing texture</returns>
		public RenderTexture CaptureCurrentTexture(UIBehaviour obj)
		{
			return CaptureExistingTexture(obj, captureCamera.targetTexture);
		}

		/// <summary>
		///     Clears the UI elements in the capture canvas
		/// </summary>
		public void ClearContents()
		{
			// Destroy is deferred to end of frame, so removed children are deactivated first to keep
			// them out of a synchronous capture in the same frame.
			foreach (var child in captureCanvas.transform.Cast<Transform>())
			{
				child.gameObject.SetActive(false);
				Destroy(child.gameObject);
			}
		}

		protected virtual void OnDestroy()
		{
			ClearContents();
			// Detaches the texture so the camera does not keep a reference after destruction.
			captureCamera.targetTexture = null;
		}

		/// <summary>
		///     Creates a new Image component
		/// </summary>
		/// <param name="rt">Texture to render</param>
		/// <param name="name">Name of element</param>
		/// <returns>New Image component with render texture</returns>
		public RawImage ToImage(RenderTexture rt, string name = "Captured Image")
		{
			RawImage img = CreateImageHolder(name);
			img.texture = rt;
			// Sizes the image to the texture's pixel size.
			img.SetNativeSize();

			return img;
		}

		/// <summary>
		///     Creates an empty Image component
		/// </summary>
		/// <param name="name">Name of element</param>
		/// <returns>New Image component with no texture assigned</returns>
		public RawImage CreateImageHolder(string name = "Captured Image")
		{
			var go = new GameObject(name, typeof(RectTransform), typeof(RawImage));

			var image = go.GetComponent<RawImage>();
			return image;
		}
	}

	public class UICapturePooled : UICapture
	{
		public int width, height;

		public bool prewarm = false;
		public int initialCapacity;

		RenderTextureObjectPooler pool;

		void Awake()
		{
			// Every pooled texture has the same size and format set here; width and height must be
			// set before Awake.
			pool = new RenderTextureObjectPooler(width, height, 0, RenderTextureFormat.ARGB32);
			if (prewarm && initialCapacity > 0)
			{
				pool.Prewarm(initialCapacity);
			}
		}

		/// <summary>
		/// Captures the UIBehaviour on to a pooled RenderTexture.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>The texture that was captured into</returns>
		public RenderTexture CapturePooled(UIBehaviour obj)
		{
			RenderTexture tex = pool.GetObject();
			return CaptureExistingTexture(obj, tex);
		}

		public void CapturePooledAsync(UIBehaviour obj, Action<RenderTexture> then)
		{
			RenderTexture tex = pool.GetObject();
			CaptureExistingTextureAsync(obj, tex, then);
		}

		/// <summary>
		/// Releases a RenderTexture to the pool
		/// </summary>
		public void RecyclePooled()
		{
			pool.ReleaseObject();
		}

		protected override void OnDestroy()
		{
			pool.ReleaseTextures();
			base.OnDestroy();
		}
	}
}
