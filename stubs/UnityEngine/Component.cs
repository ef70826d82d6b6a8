// Stand-in for the Unity engine (not Unity itself): components, behaviours, coroutines and transforms.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// A part of a game object.
	/// </summary>
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform { get { return gameObject.transform; } }

		public Renderer renderer { get { return gameObject.GetComponent<Renderer>(); } }

		public Rigidbody rigidbody { get { return gameObject.GetComponent<Rigidbody>(); } }

		public AudioSource audio { get { return gameObject.GetComponent<AudioSource>(); } }

		public Animation animation { get { return gameObject.GetComponent<Animation>(); } }

		public T GetComponent<T>() where T : class
		{
			return gameObject.GetComponent<T>();
		}

		public void SendMessage(string methodName)
		{
			gameObject.SendMessage(methodName);
		}

		public void SendMessage(string methodName, object value)
		{
			gameObject.SendMessage(methodName, value);
		}

		/// <summary>
		/// A copy of this component for the copied object.
		/// </summary>
		internal virtual Component CloneFor(GameObject owner)
		{
			Component copy = (Component)MemberwiseClone();
			copy.gameObject = owner;
			return copy;
		}
	}

	/// <summary>
	/// A component that can be switched on and off.
	/// </summary>
	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	/// <summary>
	/// Base of the scripts: receives Start, Update, LateUpdate, collisions and messages by name.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		internal bool started;

		/// <summary>
		/// Runs the routine to its first yield at once, then on in later frames.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine(this, routine);
			Scene.coroutines.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		/// <summary>
		/// Calls this script's method of that name, if it has one, with the value when the method
		/// takes one; an IEnumerator result is started as a coroutine.
		/// </summary>
		internal bool Receive(string methodName, bool hasValue, object value)
		{
			MethodInfo method = find(GetType(), methodName);
			if (method == null)
			{
				return false;
			}
			ParameterInfo[] parameters = method.GetParameters();
			object[] arguments = new object[parameters.Length];
			if (parameters.Length == 1)
			{
				arguments[0] = hasValue ? convert(value, parameters[0].ParameterType) : parameters[0].DefaultValue;
			}
			object result = method.Invoke(this, arguments);
			if (result is IEnumerator routine)
			{
				StartCoroutine(routine);
			}
			return true;
		}

		private static MethodInfo find(System.Type type, string methodName)
		{
			string key = type.FullName + "." + methodName;
			MethodInfo method;
			if (methods.TryGetValue(key, out method))
			{
				return method;
			}
			for (System.Type current = type; current != null && method == null; current = current.BaseType)
			{
				foreach (MethodInfo candidate in current.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (candidate.Name == methodName && candidate.GetParameters().Length <= 1)
					{
						method = candidate;
						break;
					}
				}
			}
			methods[key] = method;
			return method;
		}

		private static object convert(object value, System.Type type)
		{
			if (value == null || type.IsInstanceOfType(value))
			{
				return value;
			}
			if (type.IsEnum)
			{
				return System.Enum.ToObject(type, value);
			}
			return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
		}

		internal override Component CloneFor(GameObject owner)
		{
			MonoBehaviour copy = (MonoBehaviour)base.CloneFor(owner);
			copy.started = false;
			return copy;
		}
	}

	/// <summary>
	/// A routine that the frame loop resumes when its wait is over.
	/// </summary>
	public sealed class Coroutine
	{
		internal readonly MonoBehaviour owner;
		private readonly IEnumerator routine;
		private double resumeAt;
		private int readyFrame;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}

		internal bool Ready
		{
			get { return Time.frameCount >= readyFrame && Scene.clock + 1e-6 >= resumeAt; }
		}

		internal void Step()
		{
			if (!routine.MoveNext())
			{
				done = true;
				return;
			}
			readyFrame = Time.frameCount + 1;
			WaitForSeconds wait = routine.Current as WaitForSeconds;
			resumeAt = wait != null ? Scene.clock + wait.seconds : 0;
		}
	}

	/// <summary>
	/// Suspends a coroutine for this many seconds of scaled game time.
	/// </summary>
	public sealed class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	/// <summary>
	/// Place of an object: a world position is the parent's position plus the local one.
	/// </summary>
	public sealed class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		private Transform parentTransform;
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Conjugate(parentTransform.rotation) * value; }
		}

		/// <summary>
		/// Setting the parent keeps the world position.
		/// </summary>
		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 worldPosition = position;
				Quaternion worldRotation = rotation;
				setParentRaw(value);
				position = worldPosition;
				rotation = worldRotation;
			}
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index)
		{
			return children[index];
		}

		internal void setParentRaw(Transform value)
		{
			if (parentTransform != null)
			{
				parentTransform.children.Remove(this);
			}
			else
			{
				Scene.roots.Remove(this);
			}
			parentTransform = value;
			if (value != null)
			{
				value.children.Add(this);
			}
			else if (!gameObject.destroyed)
			{
				Scene.roots.Add(this);
			}
		}
	}
}
