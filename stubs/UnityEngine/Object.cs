// Stand-in for the Unity engine (not Unity itself): objects, scene membership and messages, only as far as src/ and the host use them.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Base of every engine object; creates copies of objects and destroys them.
	/// </summary>
	public class Object
	{
		public string name;

		/// <summary>
		/// Copies a game object with its components and children into the scene, active.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			GameObject copy = source.CloneUnder(null);
			copy.name = source.name + "(Clone)";
			copy.SetActive(true);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			Scene.roots.Add(copy.transform);
			return copy;
		}

		/// <summary>
		/// Removes the object and its children at the end of the frame.
		/// </summary>
		public static void DestroyObject(Object obj)
		{
			GameObject gameObject = obj as GameObject ?? ((Component)obj).gameObject;
			if (!Scene.pendingDestroys.Contains(gameObject))
			{
				Scene.pendingDestroys.Add(gameObject);
			}
		}
	}

	/// <summary>
	/// An object of the scene: a transform, components and an active flag.
	/// </summary>
	public sealed class GameObject : Object
	{
		public readonly Transform transform;
		internal readonly List<Component> components = new List<Component>();
		internal bool destroyed;
		private bool active = true;

		/// <summary>
		/// Creates an object at the root of the scene.
		/// </summary>
		public GameObject(string name) : this(name, true)
		{
			Scene.roots.Add(transform);
		}

		private GameObject(string name, bool active)
		{
			this.name = name;
			this.active = active;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
		}

		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy
		{
			get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		public Animation animation { get { return GetComponent<Animation>(); } }

		public void SetActive(bool value)
		{
			active = value;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : class
		{
			foreach (Component component in components)
			{
				if (component is T found)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// The first such component on this object or an active child, depth first.
		/// </summary>
		public T GetComponentInChildren<T>() where T : class
		{
			T[] found = GetComponentsInChildren<T>(false);
			return found.Length > 0 ? found[0] : null;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
		{
			List<T> found = new List<T>();
			if (includeInactive || activeInHierarchy)
			{
				collect(found, includeInactive);
			}
			return found.ToArray();
		}

		/// <summary>
		/// Adds the components of this object, then of its children; below an active object only
		/// the children's own flags decide.
		/// </summary>
		private void collect<T>(List<T> found, bool includeInactive) where T : class
		{
			foreach (Component component in components)
			{
				if (component is T match)
				{
					found.Add(match);
				}
			}
			foreach (Transform child in transform.children)
			{
				if (includeInactive || child.gameObject.active)
				{
					child.gameObject.collect(found, includeInactive);
				}
			}
		}

		public void SendMessage(string methodName)
		{
			deliver(methodName, false, null);
		}

		public void SendMessage(string methodName, object value)
		{
			deliver(methodName, true, value);
		}

		/// <summary>
		/// A message with no receiver is logged, as Unity logs it.
		/// </summary>
		private void deliver(string methodName, bool hasValue, object value)
		{
			if (!Broadcast(methodName, hasValue, value))
			{
				System.Console.Error.WriteLine("SendMessage " + methodName + " has no receiver! (" + name + ")");
			}
		}

		/// <summary>
		/// Calls every method of that name on the object's behaviours; a method that returns
		/// IEnumerator is started as a coroutine. True when one of them had the method.
		/// </summary>
		internal bool Broadcast(string methodName, bool hasValue, object value)
		{
			bool received = false;
			foreach (Component component in components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (behaviour != null && behaviour.Receive(methodName, hasValue, value))
				{
					received = true;
				}
			}
			return received;
		}

		/// <summary>
		/// Finds an active object of the scene by name; "/Name" finds a root object only.
		/// </summary>
		public static GameObject Find(string name)
		{
			bool rootOnly = name.StartsWith("/");
			string wanted = rootOnly ? name.Substring(1) : name;
			foreach (Transform root in Scene.roots.ToArray())
			{
				GameObject found = root.gameObject.findActive(wanted, rootOnly);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		private GameObject findActive(string wanted, bool rootOnly)
		{
			if (!active)
			{
				return null;
			}
			if (name == wanted)
			{
				return this;
			}
			if (rootOnly)
			{
				return null;
			}
			foreach (Transform child in transform.children)
			{
				GameObject found = child.gameObject.findActive(wanted, false);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// Copies this object, its components and children; the copy is not yet in the scene.
		/// </summary>
		internal GameObject CloneUnder(Transform parent)
		{
			GameObject copy = new GameObject(name, active);
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localRotation = transform.localRotation;
			copy.transform.localScale = transform.localScale;
			if (parent != null)
			{
				copy.transform.setParentRaw(parent);
			}
			foreach (Component component in components)
			{
				if (component != transform)
				{
					copy.components.Add(component.CloneFor(copy));
				}
			}
			foreach (Transform child in transform.children)
			{
				child.gameObject.CloneUnder(copy.transform);
			}
			return copy;
		}

		/// <summary>
		/// This object and every object below it, this one first.
		/// </summary>
		internal IEnumerable<GameObject> Hierarchy()
		{
			yield return this;
			foreach (Transform child in transform.children.ToArray())
			{
				foreach (GameObject gameObject in child.gameObject.Hierarchy())
				{
					yield return gameObject;
				}
			}
		}
	}
}
