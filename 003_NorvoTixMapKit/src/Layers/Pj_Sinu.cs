/*
 * Maps longitude and latitude to x and y, taking an ellipsoidal or a spherical path depending on
 * pjConsts.es. Proj builds the en table from es and, only when es is 0, sets m, n, C_x and C_y.
 * The ellipsoidal helpers read only en and es; the spherical ones read m, n, C_x and C_y. Fwd and
 * Inv must receive the same es that Proj did.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	class Pj_Sinu:ProjType
	{
		internal double[] en;
		internal double m;
		internal double n;
		internal double C_x;
		internal double C_y;

		#region constructor
		/// <summary>
		/// Pj_Sinu构造函数
		/// </summary>
		internal Pj_Sinu(string id, string desc)
		{
			m = System.Double.MinValue;
			n = System.Double.MinValue;
			C_x = System.Double.MinValue;
			C_y = System.Double.MinValue;
			this.id = id;
			this.desc = desc;
			this.pjConsts = new PJconsts();
			_InitPJconsts();
		}
		/// <summary>
		/// 初始化PJconst
		/// </summary>
		void _InitPJconsts()
		{
			pjConsts.datum_type = DatumType.PJD_UNKNOWN;
		}
		#endregion
		#region member function
		internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
		{
			this.pjConsts = new PJconsts();
			// If ComFunc.pj_enfn returns a null table, Proj returns null.
			if ((this.en = ComFunc.pj_enfn(pjConsts.es)) == null)
			{
				return null;
			}
			if (0.0 == pjConsts.es)
			{
				n = 1.0;
				m = 0.0;
				pjConsts.es = 0;
				// Example: m 0 and n 1 give C_y = sqrt(1/1) = 1 and C_x = 1/1 = 1.
				C_x = (C_y = MyMath.Sqrt((m + 1.0) / n, ref pj_Error)) / (m + 1.0);
			}
			return pjConsts;
		}
		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			return pjConsts.es != 0.0 ? this.e_inverse(xy, pjConsts, ref pj_Error) : this.s_inverse(xy, pjConsts, ref pj_Error);
		}

		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			return pjConsts.es != 0.0 ? this.e_forward(lp, pjConsts, ref pj_Error) : this.s_forward(lp, pjConsts, ref pj_Error);
		}
		#endregion

		#region helper function
		private XY e_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			double s, c;
			// y is what ComFunc.pj_mlfn returns for phi; x is lam·cos(phi) divided by sqrt(1 −
			// es·sin²phi).
			return new XY
			{
				y = ComFunc.pj_mlfn(lp.phi, s = MyMath.Sin(lp.phi, ref pj_Error), c = MyMath.Cos(lp.phi, ref pj_Error), this.en),
				x = lp.lam * c / MyMath.Sqrt(1.0 - pjConsts.es * s * s, ref pj_Error)
			};
		}
		private XY s_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			
			// With the m 0 and n 1 that Proj sets, phi is kept as is, giving x = lam·cos(phi) and
			// y = phi.
			if (0.0 == m)
			{
				if (1.0 != n)
				{
					lp.phi = ComFunc.aasin(n * MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error);
				}
			}
			else
			{
				// Newton solve of m·phi + sin(phi) = n·sin of the input phi, for up to NITER8
				// steps, stopping once a step is under EPS07.
				double k = n * MyMath.Sin(lp.phi, ref pj_Error); /* initial value */
				double v;
				int i = DataConst.NITER8;
				for (; i > 0; i--)
				{
					lp.phi -= v = (m * lp.phi + MyMath.Sin(lp.phi, ref pj_Error) - k) / (m + MyMath.Cos(lp.phi, ref pj_Error));
					if (MyMath.Abs(v, ref pj_Error) < DataConst.EPS07)
					{
						break;
					}
				}
				// i reaches 0 only when every step ran without converging.
				if (0 == i)
				{
					pj_Error = -20;
					return xy;
				}
			}
			xy.x = C_x * lp.lam * (m + MyMath.Cos(lp.phi, ref pj_Error));
			xy.y = C_y * lp.phi;
			return xy;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private LP e_inverse(
			XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double v;
			// Latitude comes from ComFunc.pj_inv_mlfn; away from the poles, lam inverts
			// e_forward's x.
			if ((v = MyMath.Abs(lp.phi = ComFunc.pj_inv_mlfn(xy.y, pjConsts.es, this.en, ref pj_Error), ref pj_Error)) < DataConst.HALFPI)
			{
				v = MyMath.Sin(lp.phi, ref pj_Error);
				lp.lam = xy.x * MyMath.Sqrt(1.0 - pjConsts.es * v * v, ref pj_Error) / MyMath.Cos(lp.phi, ref pj_Error);
			}
			else if (v - DataConst.EPS10 < DataConst.HALFPI)
			{
				// Up to EPS10 beyond HALFPI the point counts as a pole, where cos(phi) is 0, so
				// lam is 0; anything farther out sets pj_Error to -20.
				lp.lam = 0;
			}
			else
			{
				pj_Error = -20;
				return lp;
			}
			return lp;
		}
		private LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			xy.y /= this.C_y;
			if (0.0 != m)
			{
				lp.phi = ComFunc.aasin(m * xy.y, ref pj_Error) + MyMath.Sin(xy.y, ref pj_Error) / n;
			}
			else if (0.0 != m)
			{
				lp.phi = ComFunc.aasin(MyMath.Sin(xy.y, ref pj_Error) / n, ref pj_Error);
			}
			else
			{
				lp.phi = xy.y;
			}
			// Inverts s_forward's x; with m 0 and C_x 1 this is x/cos(phi).
			lp.lam = xy.x / (C_x * (m + MyMath.Cos(xy.y, ref pj_Error)));
			return lp;
		}
		#endregion 
	}
}
