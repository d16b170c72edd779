// Stand-in for UnityEngine's Vector4: a 4D vector (used with Matrix4x4 and shadow planes), with
// the implicit conversion to Vector3 (w dropped).
using System;

namespace UnityEngine
{
	public struct Vector4
	{
		public float x, y, z, w;

		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		/// <summary>
		/// This stub's indexer is read-only; Unity's Vector4 indexer can also set a component by
		/// index.
		/// </summary>
		public float this[int index]
		{
			get { switch (index) { case 0: return x; case 1: return y; case 2: return z; case 3: return w; default: throw new IndexOutOfRangeException("Invalid Vector4 index!"); } }
		}

		public float magnitude { get { return (float)Math.Sqrt(Dot(this, this)); } }

		public Vector4 normalized
		{
			get { float m = magnitude; return m > 1E-05f ? this * (1f / m) : new Vector4(); }
		}

		public static float Dot(Vector4 a, Vector4 b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

		public static Vector4 operator *(Vector4 a, float d) { return new Vector4(a.x * d, a.y * d, a.z * d, a.w * d); }

		public static implicit operator Vector3(Vector4 v) { return new Vector3(v.x, v.y, v.z); }

		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
		}
	}
}
