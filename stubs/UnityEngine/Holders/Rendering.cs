// Stand-in for Unity: rendering holders (Camera projection maths, Canvas, Renderer, Sprite, textures, materials); nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11 }

	public class Camera : Behaviour
	{
		public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
		public bool orthographic, forceIntoRenderTexture;
		public float orthographicSize = 5f, fieldOfView = 60f, nearClipPlane = 0.3f;
		public Rect rect = new Rect(0, 0, 1, 1);
		public RenderTexture targetTexture;

		public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
		public static Camera[] allCameras => FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();

		public int pixelWidth => targetTexture != null ? targetTexture.width : (int)(Screen.width * rect.width);
		public int pixelHeight => targetTexture != null ? targetTexture.height : (int)(Screen.height * rect.height);
		public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;
		float OffsetX => targetTexture != null ? 0f : Screen.width * rect.x;
		float OffsetY => targetTexture != null ? 0f : Screen.height * rect.y;

		public void Render() { }

		// Viewport half-extents at distance z in front of the camera.
		Vector2 Half(float z)
		{
			float h = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(h * aspect, h);
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			Vector2 h = Half(l.z);
			return new Vector3(0.5f + 0.5f * l.x / h.x, 0.5f + 0.5f * l.y / h.y, l.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 v = WorldToViewportPoint(p);
			return new Vector3(OffsetX + v.x * pixelWidth, OffsetY + v.y * pixelHeight, v.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3((p.x - OffsetX) / pixelWidth, (p.y - OffsetY) / pixelHeight, p.z);
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 v = ScreenToViewportPoint(p);
			Vector2 h = Half(p.z);
			return transform.position + transform.rotation * new Vector3((v.x - 0.5f) * 2f * h.x, (v.y - 0.5f) * 2f * h.y, p.z);
		}
		public Ray ScreenPointToRay(Vector3 p)
		{
			Vector3 a = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
			Vector3 b = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane + 1f));
			return new Ray(a, b - a);
		}
	}

	public struct Ray
	{
		Vector3 m_Origin, m_Direction;
		public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }
		public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
		public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Collider collider { get; internal set; }
	}

	// 3D physics: the stand-in holds no 3D collider shapes, so rays hit nothing.
	public class Collider : Component { public bool enabled = true; }

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity) { hitInfo = default; return false; }
	}

	public class Canvas : Behaviour
	{
		public RenderMode renderMode;
		public Camera worldCamera;
	}

	public class CanvasGroup : Behaviour
	{
		[SerializeField] float m_Alpha = 1f;
		public bool interactable = true;
		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
	}

	public class CanvasRenderer : Component
	{
		[SerializeField] Color m_Color = Color.white;
		public void SetAlpha(float alpha) { m_Color.a = alpha; }
		public float GetAlpha() { return m_Color.a; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		[NonSerialized] Material instance;
		[NonSerialized] readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

		// Like Unity, the first use of `material` gives this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				if (instance == null || instance != sharedMaterial)
				{
					instance = sharedMaterial != null ? new Material(sharedMaterial) : new Material((Shader)null) { name = "Default-Material" };
					instance.name += " (Instance)";
					sharedMaterial = instance;
				}
				return instance;
			}
			set { sharedMaterial = instance = value; }
		}
		public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.values.Clear(); foreach (var kv in block.values) dest.values[kv.Key] = kv.Value; }
		public void SetPropertyBlock(MaterialPropertyBlock src)
		{
			block.values.Clear();
			if (src != null) foreach (var kv in src.values) block.values[kv.Key] = kv.Value;
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class Sprite : Object
	{
		// In pixels of its texture; pivot from the rect's bottom-left corner.
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
	}

	public class Texture : Object
	{
		[SerializeField] protected int m_Width, m_Height;
		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
	}

	public class Texture2D : Texture { }

	public class RenderTexture : Texture
	{
		public int depth;
		public RenderTextureFormat format;
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { m_Width = width; m_Height = height; this.depth = depth; this.format = format; }
		/// <summary>
		/// Here this allocates nothing and always reports success. In Unity, Create makes the GPU
		/// surface and can return false.
		/// </summary>
		public bool Create() { return true; }
		public void Release() { }
		public void DiscardContents(bool discardColor, bool discardDepth) { }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		// Shaders are engine assets: any name gives that shader (one object a name).
		public static Shader Find(string name)
		{
			// Unlike Unity, this never gives null. Unity returns null for a name that no shader in
			// the build has.
			if (!found.TryGetValue(name, out var s) || s == null) found[name] = s = new Shader { name = name };
			return s;
		}
		public static int PropertyToID(string name)
		{
			if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
			return id;
		}
	}

	// Material properties are kept by property id: colours, floats, textures and their scale/offset, keywords.
	public class Material : Object
	{
		public Shader shader;
		[NonSerialized] readonly Dictionary<int, object> values = new Dictionary<int, object>();
		[NonSerialized] readonly HashSet<string> keywords = new HashSet<string>();
		static readonly int ColorId = Shader.PropertyToID("_Color"), MainTexId = Shader.PropertyToID("_MainTex");

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader; name = source.name;
			foreach (var kv in source.values) values[kv.Key] = kv.Value;
			keywords.UnionWith(source.keywords);
		}

		T Get<T>(int id, T fallback) => values.TryGetValue(id, out var v) && v is T t ? t : fallback;
		public Color color { get { return GetColor(ColorId); } set { SetColor(ColorId, value); } }
		public Texture mainTexture { get { return GetTexture(MainTexId); } set { values[MainTexId] = value; } }
		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetColor(int id, Color value) { values[id] = value; }
		public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
		public Color GetColor(int id) { return Get(id, id == ColorId ? Color.white : Color.clear); }
		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public void SetFloat(int id, float value) { values[id] = value; }
		public float GetFloat(string name) { return Get(Shader.PropertyToID(name), 0f); }
		public Texture GetTexture(int id) { return Get<Texture>(id, null); }
		public void SetTextureScale(string name, Vector2 scale) { values[Shader.PropertyToID(name + "_ST.scale")] = scale; }
		public void SetTextureOffset(string name, Vector2 offset) { values[Shader.PropertyToID(name + "_ST.offset")] = offset; }
		public void EnableKeyword(string keyword) { keywords.Add(keyword); }
	}

	public class MaterialPropertyBlock
	{
		internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
		public void SetFloat(int id, float value) { values[id] = value; }
	}

	public static class RenderSettings
	{
		public static Material skybox { get; set; } = new Material((Shader)null) { name = "Default-Skybox" };
		public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
	}

	public static class QualitySettings
	{
		// The project's quality levels (engine data); the host or a test may set its own.
		public static string[] names { get; set; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
		static int level = -1;
		public static int GetQualityLevel() { return level < 0 || level >= names.Length ? names.Length - 1 : level; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { level = Mathf.Clamp(index, 0, names.Length - 1); }
	}
}
