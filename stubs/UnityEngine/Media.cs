// Stand-in for the Unity engine (not Unity itself): renderers, sound, animation and meshes, without any drawing or audio output.
namespace UnityEngine
{
	/// <summary>
	/// Whether an object is drawn, and its material.
	/// </summary>
	public sealed class Renderer : Component
	{
		public bool enabled = true;
		private Material ownMaterial;

		public Material material
		{
			get { return ownMaterial ?? (ownMaterial = new Material()); }
			set { ownMaterial = value; }
		}
	}

	public sealed class Material : Object
	{
		public Color color = new Color(1, 1, 1, 1);
	}

	/// <summary>
	/// A named sound of some length.
	/// </summary>
	public sealed class AudioClip : Object
	{
		public readonly float length;

		public AudioClip(string name, float length)
		{
			this.name = name;
			this.length = length;
		}
	}

	/// <summary>
	/// Plays a clip: it counts as playing from Play until the clip's length has passed.
	/// </summary>
	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		private double playStartedAt = double.NegativeInfinity;

		public bool isPlaying
		{
			get { return clip != null && Scene.realClock < playStartedAt + clip.length; }
		}

		public void Play()
		{
			playStartedAt = Scene.realClock;
		}
	}

	/// <summary>
	/// Keeps the name of the clip it plays.
	/// </summary>
	public sealed class Animation : Behaviour
	{
		public string currentClip = "";

		public void CrossFade(string animation)
		{
			currentClip = animation;
		}
	}

	/// <summary>
	/// Holds a mesh; reading mesh first gives the filter its own copy of the shared one.
	/// </summary>
	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh;
		private bool ownsMesh;

		public Mesh mesh
		{
			get
			{
				if (!ownsMesh && sharedMesh != null)
				{
					sharedMesh = sharedMesh.Copy();
					ownsMesh = true;
				}
				return sharedMesh;
			}
		}
	}

	/// <summary>
	/// Vertices, triangle indices and normals; the arrays are handed out and taken as copies.
	/// </summary>
	public sealed class Mesh : Object
	{
		private Vector3[] vertexList = new Vector3[0];
		private int[] triangleList = new int[0];
		private Vector3[] normalList = new Vector3[0];

		public Vector3[] vertices { get { return (Vector3[])vertexList.Clone(); } set { vertexList = (Vector3[])value.Clone(); } }

		public int[] triangles { get { return (int[])triangleList.Clone(); } set { triangleList = (int[])value.Clone(); } }

		public Vector3[] normals { get { return (Vector3[])normalList.Clone(); } set { normalList = (Vector3[])value.Clone(); } }

		internal Mesh Copy()
		{
			Mesh copy = new Mesh();
			copy.name = name;
			copy.vertexList = vertices;
			copy.triangleList = triangles;
			copy.normalList = normals;
			return copy;
		}

		/// <summary>
		/// Each vertex normal is the normalised sum of its triangles' (b - a) x (c - a), so a
		/// triangle's winding decides which way it faces.
		/// </summary>
		public void RecalculateNormals()
		{
			Vector3[] sums = new Vector3[vertexList.Length];
			for (int i = 0; i + 2 < triangleList.Length; i += 3)
			{
				Vector3 a = vertexList[triangleList[i]];
				Vector3 face = Vector3.Cross(vertexList[triangleList[i + 1]] - a, vertexList[triangleList[i + 2]] - a);
				for (int corner = 0; corner < 3; corner++)
				{
					sums[triangleList[i + corner]] = sums[triangleList[i + corner]] + face;
				}
			}
			for (int i = 0; i < sums.Length; i++)
			{
				float length = sums[i].magnitude;
				sums[i] = length > 0 ? sums[i] / length : sums[i];
			}
			normalList = sums;
		}
	}
}
