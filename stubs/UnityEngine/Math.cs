// Stand-in for the Unity engine (not Unity itself): vectors, rotations, colours, bounds and random numbers.
namespace UnityEngine
{
	/// <summary>
	/// A point or offset on the screen.
	/// </summary>
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	/// <summary>
	/// A point, offset, velocity or scale in the world.
	/// </summary>
	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }

		public static Vector3 up { get { return new Vector3(0, 1, 0); } }

		internal float magnitude { get { return (float)System.Math.Sqrt(x * x + y * y + z * z); } }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }

		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }

		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

		public static Vector3 operator *(float d, Vector3 a) { return a * d; }

		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

		internal static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

		internal static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		/// <summary>
		/// Straight-line blend; t is clamped to 0..1.
		/// </summary>
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp01(t);
			return a + (b - a) * t;
		}

		/// <summary>
		/// Turns the direction by the angle and blends the length linearly; t is clamped to 0..1.
		/// Falls back to Lerp when either end has no length.
		/// </summary>
		public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp01(t);
			float lengthA = a.magnitude;
			float lengthB = b.magnitude;
			if (lengthA < 1e-6f || lengthB < 1e-6f)
			{
				return Lerp(a, b, t);
			}
			Vector3 unitA = a / lengthA;
			Vector3 unitB = b / lengthB;
			double angle = System.Math.Acos(System.Math.Max(-1.0, System.Math.Min(1.0, Dot(unitA, unitB))));
			double sine = System.Math.Sin(angle);
			if (sine < 1e-6)
			{
				return Lerp(a, b, t);
			}
			Vector3 direction = unitA * (float)(System.Math.Sin((1 - t) * angle) / sine) + unitB * (float)(System.Math.Sin(t * angle) / sine);
			return direction * (lengthA + (lengthB - lengthA) * t);
		}

		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
		}
	}

	/// <summary>
	/// A rotation.
	/// </summary>
	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		internal static Quaternion Conjugate(Quaternion q)
		{
			return new Quaternion(-q.x, -q.y, -q.z, q.w);
		}

		/// <summary>
		/// A turn of angle degrees about the axis.
		/// </summary>
		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			float length = axis.magnitude;
			double half = angle * System.Math.PI / 360.0;
			float sine = (float)System.Math.Sin(half) / (length > 0 ? length : 1);
			return new Quaternion(axis.x * sine, axis.y * sine, axis.z * sine, (float)System.Math.Cos(half));
		}

		/// <summary>
		/// Turns about z, then x, then y, in degrees.
		/// </summary>
		public static Quaternion Euler(float x, float y, float z)
		{
			return AngleAxis(y, Vector3.up) * AngleAxis(x, new Vector3(1, 0, 0)) * AngleAxis(z, new Vector3(0, 0, 1));
		}

		/// <summary>
		/// Turns from a to b along the shorter arc; t is clamped to 0..1.
		/// </summary>
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			double dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
			if (dot < 0)
			{
				dot = -dot;
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			}
			double weightA = 1 - t;
			double weightB = t;
			if (dot < 0.9995)
			{
				double angle = System.Math.Acos(dot);
				double sine = System.Math.Sin(angle);
				weightA = System.Math.Sin((1 - t) * angle) / sine;
				weightB = System.Math.Sin(t * angle) / sine;
			}
			Quaternion result = new Quaternion((float)(weightA * a.x + weightB * b.x), (float)(weightA * a.y + weightB * b.y), (float)(weightA * a.z + weightB * b.z), (float)(weightA * a.w + weightB * b.w));
			float length = (float)System.Math.Sqrt(result.x * result.x + result.y * result.y + result.z * result.z + result.w * result.w);
			return length > 0 ? new Quaternion(result.x / length, result.y / length, result.z / length, result.w / length) : result;
		}
	}

	/// <summary>
	/// A colour with alpha.
	/// </summary>
	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	/// <summary>
	/// An axis-aligned box.
	/// </summary>
	public struct Bounds
	{
		public Vector3 center;
		public Vector3 size;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.size = size;
		}

		public Vector3 min { get { return center - size / 2; } }

		public Vector3 max { get { return center + size / 2; } }
	}

	/// <summary>
	/// Number helpers.
	/// </summary>
	public static class Mathf
	{
		public static float Abs(float value)
		{
			return System.Math.Abs(value);
		}

		internal static float Clamp01(float value)
		{
			return value < 0 ? 0 : (value > 1 ? 1 : value);
		}
	}

	/// <summary>
	/// Random numbers.
	/// </summary>
	public static class Random
	{
		private static readonly System.Random generator = new System.Random();

		/// <summary>
		/// An integer from min up to, but not including, max.
		/// </summary>
		public static int Range(int min, int max)
		{
			return max > min ? generator.Next(min, max) : min;
		}

		/// <summary>
		/// A number from min to max, both included.
		/// </summary>
		public static float Range(float min, float max)
		{
			return min + (float)generator.NextDouble() * (max - min);
		}
	}
}
