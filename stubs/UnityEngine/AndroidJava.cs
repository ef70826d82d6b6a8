// Stand-in for the Unity engine's Java bridge (not Unity itself): calls go by name to the C# stand-in of the Java class, see stubs/Android/.
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// A Java object, here a C# object whose methods are called by name.
	/// </summary>
	public class AndroidJavaObject
	{
		protected readonly object instance;

		internal AndroidJavaObject(object instance)
		{
			this.instance = instance;
		}

		public void Call(string methodName, params object[] args)
		{
			invoke(methodName, args);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return convert<T>(invoke(methodName, args));
		}

		private object invoke(string methodName, object[] args)
		{
			foreach (MethodInfo method in instance.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
			{
				ParameterInfo[] parameters = method.GetParameters();
				if (method.Name == methodName && parameters.Length == args.Length)
				{
					object[] converted = new object[args.Length];
					for (int i = 0; i < args.Length; i++)
					{
						converted[i] = System.Convert.ChangeType(args[i], parameters[i].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
					}
					return method.Invoke(instance, converted);
				}
			}
			throw new System.MissingMethodException(instance.GetType().Name, methodName);
		}

		protected static T convert<T>(object value)
		{
			if (typeof(T) == typeof(AndroidJavaObject))
			{
				return (T)(object)(value == null ? null : new AndroidJavaObject(value));
			}
			return (T)System.Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// A Java class, found as the C# type of the same full name.
	/// </summary>
	public sealed class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(System.Type.GetType(className, true))
		{
		}

		/// <summary>
		/// Reads a static field of the class.
		/// </summary>
		public T GetStatic<T>(string fieldName)
		{
			FieldInfo field = ((System.Type)instance).GetField(fieldName, BindingFlags.Static | BindingFlags.Public);
			return convert<T>(field.GetValue(null));
		}
	}
}
