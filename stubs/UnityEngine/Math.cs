// Stand-in for the Unity engine's math types: vectors, matrices, Mathf and Random.
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
		}
	}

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

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }

		public Vector3 normalized
		{
			get
			{
				float length = (float)Math.Sqrt(x * x + y * y + z * z);
				return length > 1e-5f ? this * (1f / length) : zero;
			}
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator *(Vector3 a, float d)
		{
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}

		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}
	}

	public struct Matrix4x4
	{
		private float[] m;

		private float this[int row, int column]
		{
			// A matrix that has never been written reads as identity here, so new Matrix4x4() is
			// the identity matrix; in Unity a default Matrix4x4 is all zeros.
			get { return m == null ? (row == column ? 1f : 0f) : m[row * 4 + column]; }
			set
			{
				if (m == null)
				{
					m = new float[16] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
				}
				m[row * 4 + column] = value;
			}
		}

		public static Matrix4x4 TS(Vector3 position, Vector3 scale)
		{
			Matrix4x4 result = new Matrix4x4();
			result[0, 0] = scale.x;
			result[1, 1] = scale.y;
			result[2, 2] = scale.z;
			result[0, 3] = position.x;
			result[1, 3] = position.y;
			result[2, 3] = position.z;
			return result;
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 result = new Matrix4x4();
			for (int r = 0; r < 4; r++)
			{
				for (int c = 0; c < 4; c++)
				{
					float sum = 0f;
					for (int k = 0; k < 4; k++)
					{
						sum += a[r, k] * b[k, c];
					}
					result[r, c] = sum;
				}
			}
			return result;
		}

		public Matrix4x4 inverse
		{
			get
			{
				System.Numerics.Matrix4x4 n = new System.Numerics.Matrix4x4(
					this[0, 0], this[0, 1], this[0, 2], this[0, 3],
					this[1, 0], this[1, 1], this[1, 2], this[1, 3],
					this[2, 0], this[2, 1], this[2, 2], this[2, 3],
					this[3, 0], this[3, 1], this[3, 2], this[3, 3]);
				System.Numerics.Matrix4x4 inv;
				System.Numerics.Matrix4x4.Invert(n, out inv);
				Matrix4x4 result = new Matrix4x4();
				float[] values = { inv.M11, inv.M12, inv.M13, inv.M14, inv.M21, inv.M22, inv.M23, inv.M24,
					inv.M31, inv.M32, inv.M33, inv.M34, inv.M41, inv.M42, inv.M43, inv.M44 };
				for (int i = 0; i < 16; i++)
				{
					result[i / 4, i % 4] = values[i];
				}
				return result;
			}
		}

		public Matrix4x4 transpose
		{
			get
			{
				Matrix4x4 result = new Matrix4x4();
				for (int i = 0; i < 16; i++)
				{
					result[i % 4, i / 4] = this[i / 4, i % 4];
				}
				return result;
			}
		}

		public Vector3 MultiplyPoint3x4(Vector3 point)
		{
			return MultiplyVector(point) + new Vector3(this[0, 3], this[1, 3], this[2, 3]);
		}

		public Vector3 MultiplyVector(Vector3 v)
		{
			return new Vector3(
				this[0, 0] * v.x + this[0, 1] * v.y + this[0, 2] * v.z,
				this[1, 0] * v.x + this[1, 1] * v.y + this[1, 2] * v.z,
				this[2, 0] * v.x + this[2, 1] * v.y + this[2, 2] * v.z);
		}
	}

	public static class Mathf
	{
		public static float Ceil(float f)
		{
			return (float)Math.Ceiling(f);
		}

		public static float Max(float a, float b)
		{
			return Math.Max(a, b);
		}

		public static float Clamp01(float value)
		{
			return Math.Min(1f, Math.Max(0f, value));
		}
	}

	public static class Random
	{
		private static readonly System.Random sRandom = new System.Random();

		/// <summary>
		/// A value from min up to, not including, max.
		/// </summary>
		public static float Range(float min, float max)
		{
			// NextDouble stays below 1, so this never returns max; Unity's float Range can return
			// max.
			return min + (float)sRandom.NextDouble() * (max - min);
		}
	}
}
