using System;

namespace MyLib
{
	/// <summary>
	/// Small math helpers. Lines are written y = k·x + c in image coordinates (y down); a
	/// horizontal line has k = 0 and c = its y, a vertical one k = +∞ and c = its x.
	/// </summary>
	public static class MathX
	{
		static readonly ThreadSafeRandom random = new ThreadSafeRandom();

		public static int Clamp(int value, int min, int max)
		{
			if (value < min) return min;
			if (value > max) return max;
			return value;
		}

		public static float Clamp(float value, float min, float max)
		{
			if (value < min) return min;
			if (value > max) return max;
			return value;
		}

		public static byte ClampToByte(int value)
		{
			if (value < 0) return 0;
			if (value > 255) return 255;
			return (byte)value;
		}

		public static byte ClampToByte(float value)
		{
			if (value < 0) return 0;
			if (value > 255) return 255;
			return (byte)value;
		}

		/// <summary>
		/// Clamps to 0..1.
		/// </summary>
		public static float Saturate(float v)
		{
			return Clamp(v, 0f, 1f);
		}

		/// <summary>
		/// Wraps into 0..1, e.g. a hue of 1.25 becomes 0.25 and -0.25 becomes 0.75.
		/// </summary>
		public static float Wrap(float v)
		{
			return v - (float)Math.Floor(v);
		}

		/// <summary>
		/// Wraps into 0..max-1, e.g. 370 with max 360 becomes 10 and -10 becomes 350.
		/// </summary>
		public static int Wrap(int v, int max)
		{
			int r = v % max;
			return r < 0 ? r + max : r;
		}

		public static float DegreeToRadian(float degree)
		{
			return (float)(degree * Math.PI / 180.0);
		}

		public static float RadianToDegree(float radian)
		{
			return (float)(radian * 180.0 / Math.PI);
		}

		public static double Sqr(float v)
		{
			return (double)v * v;
		}

		/// <summary>
		/// Length of the vector (x, y).
		/// </summary>
		public static double Norm(float x, float y)
		{
			return Math.Sqrt((double)x * x + (double)y * y);
		}

		public static double Distance(float x1, float y1, float x2, float y2)
		{
			return Norm(x2 - x1, y2 - y1);
		}

		/// <summary>
		/// Cubic Bezier value at t (0..1) for the control values p0..p3.
		/// </summary>
		public static double Bezier(float p0, float p1, float p2, float p3, float t)
		{
			double u = 1 - t;
			return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + (double)t * t * t * p3;
		}

		/// <summary>
		/// dy/dx of the line through the two points; +∞ when they share x.
		/// </summary>
		public static double Slope(float x1, float y1, float x2, float y2)
		{
			if (x1 == x2)
			{
				return double.PositiveInfinity;
			}
			return ((double)y2 - y1) / ((double)x2 - x1);
		}

		/// <summary>
		/// The constant of the line parallel to y = k·x + c at the given perpendicular distance,
		/// on the side of larger c when b is true (smaller when false).
		/// </summary>
		public static double ComputeParallelConstant(double k, double c, double distance, bool b)
		{
			double d = b ? distance : -distance;
			if (k == 0 || double.IsPositiveInfinity(k))
			{
				return c + d;
			}
			return c + d * Math.Sqrt(k * k + 1);
		}

		/// <summary>
		/// Where the lines y = k1·x + c1 and y = k2·x + c2 cross (k = 0 and +∞ as in the class
		/// remarks). Parallel lines give NaN or infinities.
		/// </summary>
		public static void ComputePerpendicularIntersectionPoint(double k1, double c1, double k2, double c2, out double rx, out double ry)
		{
			bool v1 = double.IsPositiveInfinity(k1);
			bool v2 = double.IsPositiveInfinity(k2);
			if (v1 && v2)
			{
				rx = double.NaN;
				ry = double.NaN;
			}
			else if (v1)
			{
				rx = c1;
				ry = k2 * rx + c2;
			}
			else if (v2)
			{
				rx = c2;
				ry = k1 * rx + c1;
			}
			else
			{
				rx = (c2 - c1) / (k1 - k2);
				ry = k1 * rx + c1;
			}
		}

		/// <summary>
		/// Which side of the line y = k·x + c the point lies on: true below a horizontal or sloped
		/// line (larger y), right of a vertical one (larger x).
		/// </summary>
		public static bool ScaleOrientation(float x, float y, double k, double c)
		{
			if (double.IsPositiveInfinity(k))
			{
				return x > c;
			}
			return y > k * x + c;
		}

		/// <summary>
		/// 0..max-1.
		/// </summary>
		public static int Random(int max)
		{
			return random.Next(max);
		}

		/// <summary>
		/// min..max-1.
		/// </summary>
		public static int Random(int min, int max)
		{
			return random.Next(min, max);
		}

		public static double RandomDouble()
		{
			return random.NextDouble();
		}

		/// <summary>
		/// 0 up to but not including 1.
		/// </summary>
		public static float RandomSingle()
		{
			return (float)random.NextDouble();
		}
	}
}
