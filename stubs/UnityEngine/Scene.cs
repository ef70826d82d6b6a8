// Stand-in for the Unity engine (not Unity itself): the one scene, its frame loop and a plain physics step.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// The scene's root objects and what the engine does each frame: Start, physics, Update,
	/// coroutines, LateUpdate and the pending destroys, in that order.
	/// </summary>
	public static class Scene
	{
		/// <summary>
		/// Unity's default gravity; a project may set its own.
		/// </summary>
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);

		/// <summary>
		/// Unity's default friction.
		/// </summary>
		private const float FRICTION = 0.6f;

		internal static readonly List<Transform> roots = new List<Transform>();
		internal static readonly List<GameObject> pendingDestroys = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();
		internal static double clock;
		internal static double realClock;

		/// <summary>
		/// Empties the scene and sets time, keys, settings and the quit flag back to their start.
		/// </summary>
		public static void Clear()
		{
			roots.Clear();
			pendingDestroys.Clear();
			coroutines.Clear();
			contacts.Clear();
			clock = 0;
			realClock = 0;
			Time.frameCount = 0;
			Time.deltaTime = 0;
			Time.timeScale = 1;
			Input.keysDown.Clear();
			PlayerPrefs.strings.Clear();
			Application.quitRequested = false;
		}

		/// <summary>
		/// Takes the object out of the scene, so that it serves only as a prefab.
		/// </summary>
		public static void MakePrefab(GameObject prefab)
		{
			roots.Remove(prefab.transform);
		}

		/// <summary>
		/// Runs one frame of the given unscaled length.
		/// </summary>
		public static void RunFrame(float length)
		{
			Time.frameCount++;
			Time.deltaTime = length * Time.timeScale;
			clock += Time.deltaTime;
			realClock += length;
			foreach (MonoBehaviour behaviour in live<MonoBehaviour>())
			{
				if (!behaviour.started && isLive(behaviour))
				{
					behaviour.started = true;
					behaviour.Receive("Start", false, null);
				}
			}
			Step(Time.deltaTime);
			call("Update");
			foreach (Coroutine coroutine in coroutines.ToArray())
			{
				if (coroutine.owner.gameObject.destroyed)
				{
					coroutine.done = true;
				}
				if (!coroutine.done && coroutine.Ready)
				{
					coroutine.Step();
				}
			}
			coroutines.RemoveAll(coroutine => coroutine.done);
			call("LateUpdate");
			destroyPending();
			Input.keysDown.Clear();
		}

		private static void call(string methodName)
		{
			foreach (MonoBehaviour behaviour in live<MonoBehaviour>())
			{
				if (behaviour.started && isLive(behaviour))
				{
					behaviour.Receive(methodName, false, null);
				}
			}
		}

		private static bool isLive(MonoBehaviour behaviour)
		{
			return behaviour.enabled && !behaviour.gameObject.destroyed && behaviour.gameObject.activeInHierarchy;
		}

		/// <summary>
		/// The components of type T on objects active in the scene; behaviours and colliders only
		/// when enabled.
		/// </summary>
		private static List<T> live<T>() where T : Component
		{
			List<T> found = new List<T>();
			foreach (Transform root in roots.ToArray())
			{
				foreach (T component in root.gameObject.GetComponentsInChildren<T>(false))
				{
					Behaviour behaviour = component as Behaviour;
					Collider collider = component as Collider;
					if ((behaviour == null || behaviour.enabled) && (collider == null || collider.enabled))
					{
						found.Add(component);
					}
				}
			}
			return found;
		}

		/// <summary>
		/// Moves the bodies, pushes them out of colliders without a body, parts two moving bodies,
		/// and reports contacts.
		/// </summary>
		private static void Step(float deltaTime)
		{
			foreach (Rigidbody body in live<Rigidbody>())
			{
				if (!body.isKinematic)
				{
					body.velocity = body.velocity + gravity * deltaTime;
					body.transform.position = body.transform.position + body.velocity * deltaTime;
				}
			}
			List<Collider> colliders = live<Collider>();
			Rigidbody[] bodies = colliders.ConvertAll(collider => collider.gameObject.GetComponent<Rigidbody>()).ToArray();
			HashSet<(Collider, Collider)> current = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < colliders.Count; i++)
			{
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider a = colliders[i];
					Collider b = colliders[j];
					Rigidbody bodyA = bodies[i];
					Rigidbody bodyB = bodies[j];
					bool movingA = bodyA != null && !bodyA.isKinematic;
					bool movingB = bodyB != null && !bodyB.isKinematic;
					if (a.gameObject == b.gameObject || !(movingA || movingB) || !touch(a.bounds, b.bounds))
					{
						continue;
					}
					current.Add((a, b));
					if (movingA && bodyB == null)
					{
						pushOut(a, b, bodyA);
					}
					else if (movingB && bodyA == null)
					{
						pushOut(b, a, bodyB);
					}
					else if (movingA && movingB)
					{
						pushOut(a, b, null);
					}
				}
			}
			foreach ((Collider a, Collider b) in current)
			{
				bool known = contacts.Contains((a, b)) || contacts.Contains((b, a));
				report(a.gameObject, b.gameObject, known ? "OnCollisionStay" : "OnCollisionEnter");
			}
			foreach ((Collider a, Collider b) in contacts)
			{
				if (!current.Contains((a, b)) && !current.Contains((b, a)))
				{
					report(a.gameObject, b.gameObject, "OnCollisionExit");
				}
			}
			contacts = current;
		}

		private static bool touch(Bounds a, Bounds b)
		{
			return a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y && a.min.z <= b.max.z && b.min.z <= a.max.z;
		}

		/// <summary>
		/// Moves the collider out along the axis of least overlap and takes away its body's velocity
		/// into the other collider; a body resting on top also loses sideways speed to friction.
		/// Two moving bodies are only parted, keeping their velocities.
		/// </summary>
		private static void pushOut(Collider mover, Collider obstacle, Rigidbody body)
		{
			Bounds a = mover.bounds;
			Bounds b = obstacle.bounds;
			float[] overlap =
			{
				System.Math.Min(a.max.x, b.max.x) - System.Math.Max(a.min.x, b.min.x),
				System.Math.Min(a.max.y, b.max.y) - System.Math.Max(a.min.y, b.min.y),
				System.Math.Min(a.max.z, b.max.z) - System.Math.Max(a.min.z, b.min.z)
			};
			int axis = overlap[0] <= overlap[1] && overlap[0] <= overlap[2] ? 0 : (overlap[1] <= overlap[2] ? 1 : 2);
			float[] centerA = { a.center.x, a.center.y, a.center.z };
			float[] centerB = { b.center.x, b.center.y, b.center.z };
			float[] velocity = body == null ? new float[3] : new float[] { body.velocity.x, body.velocity.y, body.velocity.z };
			float sign = centerA[axis] >= centerB[axis] ? 1 : -1;
			float[] shift = new float[3];
			shift[axis] = sign * overlap[axis];
			mover.transform.position = mover.transform.position + new Vector3(shift[0], shift[1], shift[2]);
			if (body == null)
			{
				return;
			}
			if (velocity[axis] * sign < 0)
			{
				velocity[axis] = 0;
			}
			if (axis == 1 && sign > 0)
			{
				float slowing = FRICTION * -gravity.y * Time.deltaTime;
				velocity[0] = System.Math.Sign(velocity[0]) * System.Math.Max(0, System.Math.Abs(velocity[0]) - slowing);
				velocity[2] = System.Math.Sign(velocity[2]) * System.Math.Max(0, System.Math.Abs(velocity[2]) - slowing);
			}
			body.velocity = new Vector3(velocity[0], velocity[1], velocity[2]);
		}

		/// <summary>
		/// Tells both objects, those not destroyed, of the contact.
		/// </summary>
		private static void report(GameObject a, GameObject b, string message)
		{
			if (!a.destroyed)
			{
				a.Broadcast(message, true, new Collision(b));
			}
			if (!b.destroyed)
			{
				b.Broadcast(message, true, new Collision(a));
			}
		}

		/// <summary>
		/// Calls OnDestroy on the objects waiting to be destroyed and their children, then removes them.
		/// </summary>
		private static void destroyPending()
		{
			foreach (GameObject gameObject in pendingDestroys.ToArray())
			{
				if (gameObject.destroyed)
				{
					continue;
				}
				foreach (GameObject part in gameObject.Hierarchy())
				{
					part.Broadcast("OnDestroy", false, null);
					part.destroyed = true;
				}
				gameObject.transform.setParentRaw(null);
			}
			pendingDestroys.Clear();
		}
	}
}
