/*
 * Wraps System.Math functions so that callers can collect failures in a shared integer flag: 33
 * for NaN or otherwise invalid arguments, and 34 for the overflow cases each wrapper checks. Each
 * wrapper still returns the System.Math result and only ever sets the flag, never clears it, so a
 * caller can check the flag once after a series of calls.
 */
using System;

using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
	internal class MyMath
	{
		internal const double PI = 3.141592653589793;
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double Floor(double d)
		{
			return Math.Floor(d);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double Hypot(double x, double y)
		{
			return Math.Sqrt(x * x + y * y);
		}

		/// <summary>
		/// NaN or infinite angles set 33; Math.Cos returns NaN for them.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double Cos(double d, ref int pj_Error)
		{
			if (double.IsNaN(d) || double.IsPositiveInfinity(d) || double.IsNegativeInfinity(d))
			{
				pj_Error = 33;
			}
			return Math.Cos(d);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double Sin(double d, ref int pj_Error)
		{
			if (double.IsNaN(d) || double.IsPositiveInfinity(d) || double.IsNegativeInfinity(d))
			{
				pj_Error = 33;
			}
			return Math.Sin(d);
		}

		/// <summary>
		/// Flag 34 is set only for the exact values double.MaxValue and double.MinValue.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double Sinh(double d, ref int pj_Error)
		{
			if (double.IsNaN(d))
			{
				pj_Error = 33;
			}
			if (double.MaxValue == d || double.MinValue == d)
			{
				pj_Error = 34;
			}
			return Math.Sinh(d);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double Cosh(double d, ref int pj_Error)
		{
			if (double.IsNaN(d))
			{
				pj_Error = 33;
			}
			if (double.MaxValue == d || double.MinValue == d)
			{
				pj_Error = 34;
			}
			return Math.Cosh(d);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double Asin(double d, ref int pj_Error)
		{
			if (double.IsNaN(d) || double.IsPositiveInfinity(d) || 
			    double.IsNegativeInfinity(d) || double.MaxValue == d || 
			    double.MinValue == d)
			{
				pj_Error = 33;
			}
			return Math.Asin(d);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double Acos(double d, ref int pj_Error)
		{
            if (double.IsNaN(d) || double.IsPositiveInfinity(d) ||
                double.IsNegativeInfinity(d) || double.MaxValue == d ||
                double.MinValue == d)
            {
                pj_Error = 33;
            }
			return Math.Acos(d);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double Atan2(double y, double x, ref int pj_Error)
		{
            if (double.IsNaN(y) || double.IsNaN(x))
            {
                pj_Error = 33;
            }
            return Math.Atan2(y, x);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double Atan(double d, ref int pj_Error)
		{
            if (double.IsNaN(d))
            {
                pj_Error = 33;
            }
			return Math.Atan(d);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double Tan(double d, ref int pj_Error)
		{
            if (double.IsNaN(d) || double.PositiveInfinity == d ||
                double.NegativeInfinity == d)
            {
                pj_Error = 33;
            }
			return Math.Tan(d);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double Abs(double d, ref int pj_Error)
		{
            if (double.IsNaN(d))
            {
                pj_Error = 33;
            }
			return Math.Abs(d);
		}

		/// <summary>
		/// The checks are ordered so that each case returns as soon as it is flagged: NaN inputs,
		/// an infinite exponent with base 1 or -1, and a negative base with a fractional exponent
		/// all set 33; an infinite result, such as Pow(10, 400), sets 34.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double Pow(double x, double y, ref int pj_Error)
		{
			if (double.IsNaN(x) || double.IsNaN(y))
			{
				pj_Error = 33;
                return Math.Pow(x, y);
			}
			
            if (y == double.PositiveInfinity || y == double.NegativeInfinity)
			{
                if (x == 1.0 || x == -1.0)
                {
                    pj_Error = 33;
                }

                return Math.Pow(x, y);
			}
			
			// (int)y != y detects a fractional exponent: Pow(-8, 1.0/3) sets 33 and returns NaN,
			// while Pow(-2, 3) passes and returns -8.
			if (x < 0.0 && (int) y != y)
			{
                pj_Error = 33;
                return Math.Pow(x, y);
			}

			double d = Math.Pow(x, y);
			if (d == double.PositiveInfinity || d == double.NegativeInfinity)
			{
                pj_Error = 34;
			}
			return d;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double Sqrt(double d, ref int pj_Error)
		{
            if (double.IsNaN(d))
            {
                pj_Error = 33;
            }
			return Math.Sqrt(d);
		}

		/// <summary>
		/// Arguments outside [-708.3964, 709.7827) set 34 and return at once, before the NaN test;
		/// NaN fails every comparison there and reaches the NaN check.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double Exp(double d, ref int pj_Error)
		{
			if (709.7827 <= d || -708.3964 >= d || double.MaxValue == d)
			{
				pj_Error = 34;
                return Math.Exp(d);
			}
			if (double.IsNaN(d))
			{
				pj_Error = 33;
			}
			return Math.Exp(d);
		}

		/// <summary>
		/// Negative or NaN arguments set 33; zero is not flagged, and Math.Log returns negative
		/// infinity for it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static double Log(double d, ref int pj_Error)
		{
			if (0.0 > d || double.IsNaN(d))
			{
				pj_Error = 33;
			}
			return Math.Log(d);
		}
	}
}
