// Stand-in for the Unity engine, not the engine itself: the value types and the maths that the
// game's scripts call.
namespace UnityEngine {
	public struct Vector2 {
		public float x;
		public float y;
		public Vector2 (float x, float y) { this.x = x; this.y = y; }
		public static implicit operator Vector2 (Vector3 v) { return new Vector2 (v.x, v.y); }
		public static implicit operator Vector3 (Vector2 v) { return new Vector3 (v.x, v.y, 0); }
	}

	public struct Vector3 {
		public float x;
		public float y;
		public float z;
		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator + (Vector3 a, Vector3 b) { return new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator - (Vector3 a, Vector3 b) { return new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z); }
	}

	/// <summary>
	/// Rotations are not computed; identity is all the scripts ask for.
	/// </summary>
	public struct Quaternion {
		public static Quaternion identity { get { return new Quaternion (); } }
	}

	public struct Color {
		public float r;
		public float g;
		public float b;
		public float a;
		public Color (float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public override string ToString () { return $"RGBA({r}, {g}, {b}, {a})"; }
	}

	public struct Rect {
		public float x;
		public float y;
		public float width;
		public float height;
		public Rect (float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public Vector2 size { get { return new Vector2 (width, height); } }
		public bool Contains (Vector2 point) { return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height; }
	}

	public static class Mathf {
		public static float Abs (float f) { return System.Math.Abs (f); }
		public static float Floor (float f) { return (float)System.Math.Floor (f); }
	}

	/// <summary>
	/// Draws from one seeded generator, so a run repeats the draws of the last one.
	/// </summary>
	public static class Random {
		static System.Random generator = new System.Random (0);
		public static void InitState (int seed) { generator = new System.Random (seed); }
		public static int Range (int min, int max) { return generator.Next (min, max); }
		public static float Range (float min, float max) { return min + (float)generator.NextDouble () * (max - min); }
	}
}
