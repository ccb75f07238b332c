// Stand-in for Unity: 2D physics holders (Rigidbody2D, joints, colliders) and Physics2D overlap queries over the live colliders; no simulation.
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode2D { Force = 0, Impulse = 1 }

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float mass = 1f;
		// Nothing integrates the forces: a continuous force is kept as the velocity one fixed step would add.
		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
		{
			velocity += force / Mathf.Max(mass, 1e-4f) * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
		}
	}

	public class HingeJoint2D : Behaviour
	{
		public bool autoConfigureConnectedAnchor = true;
	}

	public abstract class Collider2D : Behaviour
	{
		public Vector2 offset;
		protected Vector2 Center => (Vector2)transform.position + Vector2.Scale(offset, transform.lossyScale);
		// Distance from p to the shape, zero inside.
		internal abstract float Distance(Vector2 p);
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		internal override float Distance(Vector2 p)
		{
			Vector3 s = transform.lossyScale;
			Vector2 d = p - Center, h = new Vector2(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y)) / 2f;
			return new Vector2(Mathf.Max(Mathf.Abs(d.x) - h.x, 0f), Mathf.Max(Mathf.Abs(d.y) - h.y, 0f)).magnitude;
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		internal override float Distance(Vector2 p)
		{
			Vector3 s = transform.lossyScale;
			return Mathf.Max(Vector2.Distance(p, Center) - radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)), 0f);
		}
	}

	public static class Physics2D
	{
		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
		{
			return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && c.Distance(point) <= radius).ToArray();
		}
		public static Collider2D OverlapCircle(Vector2 point, float radius) { return OverlapCircleAll(point, radius).FirstOrDefault(); }
	}
}
