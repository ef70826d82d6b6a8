// Stand-in for the Unity engine (not Unity itself): plain bodies and box-shaped colliders; Scene.Step moves them.
namespace UnityEngine
{
	public enum ForceMode
	{
		Force,
		Impulse,
		VelocityChange
	}

	/// <summary>
	/// A body that gravity pulls and its velocity moves, unless it is kinematic.
	/// </summary>
	public sealed class Rigidbody : Component
	{
		public Vector3 velocity;
		public bool isKinematic;

		public void WakeUp()
		{
		}

		/// <summary>
		/// Only VelocityChange is used: the force is added to the velocity as it is.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (!isKinematic)
			{
				velocity = velocity + force;
			}
		}
	}

	/// <summary>
	/// A shape that touches others; its world bounds are an axis-aligned box.
	/// </summary>
	public abstract class Collider : Component
	{
		public bool enabled = true;

		protected abstract Bounds localBounds { get; }

		/// <summary>
		/// The local box, scaled by the transform's localScale and moved to its position.
		/// </summary>
		public Bounds bounds
		{
			get
			{
				Bounds local = localBounds;
				Vector3 scale = transform.localScale;
				Vector3 center = new Vector3(local.center.x * scale.x, local.center.y * scale.y, local.center.z * scale.z);
				Vector3 size = new Vector3(local.size.x * Mathf.Abs(scale.x), local.size.y * Mathf.Abs(scale.y), local.size.z * Mathf.Abs(scale.z));
				return new Bounds(transform.position + center, size);
			}
		}
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = new Vector3(1, 1, 1);

		protected override Bounds localBounds { get { return new Bounds(center, size); } }
	}

	public sealed class SphereCollider : Collider
	{
		public float radius = 0.5f;

		protected override Bounds localBounds { get { return new Bounds(Vector3.zero, new Vector3(2 * radius, 2 * radius, 2 * radius)); } }
	}

	/// <summary>
	/// An upright capsule.
	/// </summary>
	public sealed class CapsuleCollider : Collider
	{
		public float radius = 0.5f;
		public float height = 2;

		protected override Bounds localBounds
		{
			get { return new Bounds(Vector3.zero, new Vector3(2 * radius, System.Math.Max(height, 2 * radius), 2 * radius)); }
		}
	}

	/// <summary>
	/// What a collision message tells: the other object.
	/// </summary>
	public sealed class Collision
	{
		public readonly GameObject gameObject;

		internal Collision(GameObject other)
		{
			gameObject = other;
		}
	}

	/// <summary>
	/// Where a ray hit.
	/// </summary>
	public struct RaycastHit
	{
		public Vector3 point;
	}
}
