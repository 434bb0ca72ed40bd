/*
 * Derives the semi-major axis a and the squared eccentricity es and writes them into the PJconsts
 * object passed in, which PJConst then returns. The radius comes from an R sphere, a named
 * ellipsoid, or the datum's ellipsoid; for the ellipsoid cases, _InitEllps first merges that
 * entry's key=value strings into paras so they can be read like caller parameters. es then comes
 * from the first of es, e, rf, f or b that is given. Optional R_* switches replace the figure with
 * a sphere of equal area or volume, or with a mean radius, setting es to 0. Range problems set
 * pj_Error to -11, -12 or -13.
 */
using System.Collections.Generic;
using System.Globalization;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// 解析投影时参数中有关椭圆的参数。
	/// </summary>
	internal class PjEllp
	{
		//输入PJconst,输出设置PJconst，设置
		private ProjectionEllipse Ellps;

		private ProjectionDatums Datums;

		private Dictionary<string,ProjectionEllipse>pj_Ellps_List;

		/// <summary>
		/// The pjconsts.
		/// </summary>
		private PJconsts pjconsts;

		/// <summary>
		/// The arg list.
		/// </summary>
		private Dictionary<string,string> argList;

		/// <summary>
		/// Initializes a new instance of the <see cref="NorvoTix.MapKit.Layers.PjEllp"/> class.
		/// </summary>
		/// <param name="argList">参数列表.</param>
		/// <param name="datums">Datums.</param>
		/// <param name="pj_consts">Pj_consts.</param>
		/// <param name="pj_Ellps_List">Pj_ Ellps_ list.</param>
		/// <param name="pj_Error">Pj_ error.</param>
		internal PjEllp(Dictionary<string,string> argList,ProjectionDatums datums,PJconsts pj_consts,Dictionary<string,ProjectionEllipse> pj_Ellps_List,ref int pj_Error)
		{
			// a and es start at 0 on the caller's object, so es stays 0 (a sphere) when none of
			// the eccentricity keys below is present.
			this.pjconsts = pj_consts;
			this.pjconsts.a=0;
			this.pjconsts.es=0;
			this.Datums = datums;
			this.pj_Ellps_List = pj_Ellps_List;
			this.argList = argList;

			double tmp;
			double maj=0, min=0;
			bool maj_inverted=false;

			// An R radius wins over any ellipsoid; otherwise an ellps name, then the datum's
			// ellipsoid id, selects the table entry whose parameters are merged into paras.
			if (ComFunc.GetParam (pj_consts.paras, "tR", ref pj_Error).t)       /* sphere definition */
				pjconsts.a = ComFunc.GetParam(pj_consts.paras,"dR",ref pj_Error).f;
			else if (ComFunc.GetParam(pj_consts.paras,"tellps",ref pj_Error).t) { /* named ellipsoid */
				string elpid = ComFunc.GetParam(pj_consts.paras,"sellps",ref pj_Error).s;
				_InitEllps (pj_consts.paras, elpid,ref pj_Error);
			}
			else if (Datums!=null)/* Get Datum Elliptical */
			{
				string elpid = Datums.ellipseId;
				_InitEllps (pj_consts.paras,  elpid,ref pj_Error);
			}
			else
			{
				Ellps=null;
			}



			// This read happens after _InitEllps has merged the ellipsoid's entries, so those
			// entries can supply the value when the caller did not; with R the sphere radius set
			// above is kept.
			if (!ComFunc.GetParam(pj_consts.paras,"tR",ref pj_Error).t)
				pjconsts.a = ComFunc.GetParam(pj_consts.paras,"da",ref pj_Error).f;

			// es is taken from the first of these keys that is present. With rf 298.257223563, f =
			// 1/rf ≈ 0.0033528 and es = f(2 − f) ≈ 0.0066944; with b, es = 1 − b²/a².
			if (ComFunc.GetParam(pj_consts.paras,"tes",ref pj_Error).t) /* eccentricity squared */
				pjconsts.es = ComFunc.GetParam(pj_consts.paras,"des",ref pj_Error).f;
			else if (ComFunc.GetParam(pj_consts.paras,"te",ref pj_Error).t) { /* eccentricity */
				tmp = ComFunc.GetParam(pj_consts.paras,"de",ref pj_Error).f;
				pjconsts.es = tmp * tmp;
			}
			else if (ComFunc.GetParam(pj_consts.paras,"trf",ref pj_Error).t) { /* recip flattening */
				tmp = ComFunc.GetParam(pj_consts.paras,"drf",ref pj_Error).f;
				tmp = 1.0 / tmp;
				pjconsts.es = tmp * (2 - tmp);
			}
			else if (pj_consts.paras.ContainsKey ("rf")) { /* reciprocal flattening */
				tmp = double.Parse(pj_consts.paras["rf"],NumberFormatInfo.InvariantInfo);
				tmp = 1 / tmp;
				pjconsts.es = tmp * (2 - tmp);
			}
			else if (ComFunc.GetParam(pj_consts.paras,"tf",ref pj_Error).t) { /* flattening */
				tmp = ComFunc.GetParam(pj_consts.paras,"df",ref pj_Error).f;
				pjconsts.es = tmp * (2 - tmp);
			}
			else if (ComFunc.GetParam(pj_consts.paras,"tb",ref pj_Error).t) { /* minor axis */
				min = ComFunc.GetParam(pj_consts.paras,"db",ref pj_Error).f;
				pjconsts.es = 1.0 - (min*min) / (pjconsts.a*pjconsts.a);
			}
			else if (pj_consts.paras.ContainsKey ("b")) { /* minor axis */
				min = double.Parse(pj_consts.paras["b"],NumberFormatInfo.InvariantInfo);
				pjconsts.es = 1.0 - (min*min) / (pjconsts.a*pjconsts.a);
			}



            // When no minor axis was given, it is derived from a and es for the mean-radius
            // options below; a = 6378137 and es ≈ 0.0066944 give b ≈ 6356752.
            if (min == 0.0)
            {
                min = pjconsts.a * MyMath.Sqrt (1.0 - pjconsts.es, ref pj_Error);
            }



			// maj keeps the ellipsoid's a because the branches below overwrite pjconsts.a, and
			// each chosen option makes the figure a sphere by setting es to 0. For R_a with a =
			// 6378137 and b ≈ 6356752, a becomes ≈ 6367445.
			maj = pjconsts.a;

			if (ComFunc.GetParam(pj_consts.paras,"tR_A",ref pj_Error).t) {/* sphere--area of ellipsoid */
				pjconsts.a *= 1.0 - pjconsts.es * (DataConst.SIXTH + pjconsts.es * (DataConst.RA4 + pjconsts.es * DataConst.RA6));
				pjconsts.es = 0.0;
			} else if (ComFunc.GetParam(pj_consts.paras,"tR_V",ref pj_Error).t) { /* sphere--vol. of ellipsoid */
				pjconsts.a *= 1.0 - pjconsts.es * (DataConst.SIXTH + pjconsts.es * (DataConst.RV4 + pjconsts.es * DataConst.RV6));
				pjconsts.es = 0.0;
			} else if (ComFunc.GetParam(pj_consts.paras,"tR_a",ref pj_Error).t) {/* sphere--arithmetic mean */
				pjconsts.a = .5 * (maj + min);
				pjconsts.es = 0.0;
			}
			else if (ComFunc.GetParam(pj_consts.paras,"tR_g",ref pj_Error).t) { /* sphere--geometric mean */
				pjconsts.a = MyMath.Sqrt(maj * min,ref pj_Error);
				pjconsts.es = 0.0;
			}
			else if (ComFunc.GetParam(pj_consts.paras,"tR_h",ref pj_Error).t) { /* sphere--harmonic mean */
				pjconsts.a = 2.0 * maj * min / (maj + min);
				pjconsts.es = 0.0;
			}
			else if ((maj_inverted = ComFunc.GetParam(pj_consts.paras,"tR_lat_a",ref pj_Error).t) || ComFunc.GetParam(pj_consts.paras,"tR_lat_g",ref pj_Error).t) { /* sphere--arith. or geom. mean of diam. by lat */

				// maj_inverted is reused as the flag for R_lat_a, so the arithmetic-mean formula
				// is used when it is set and the geometric one for R_lat_g; the latitude's sine
				// feeds tmp = 1 − es·sin²φ.
				tmp = MyMath.Sin(maj_inverted?
					ComFunc.GetParam(pj_consts.paras,"dR_lat_a",ref pj_Error).f:
					ComFunc.GetParam(pj_consts.paras,"dR_lat_g",ref pj_Error).f,ref pj_Error);

				if (MyMath.Abs(tmp,ref pj_Error) > DataConst.HALFPI) {
					pj_Error=-11;
					return;
				}

				tmp = 1 - pjconsts.es * tmp * tmp;

				if (maj_inverted)
					// arithmetic mean
					pjconsts.a *= .5 * (1.0 - pjconsts.es + tmp) / (tmp * MyMath.Sqrt(tmp,ref pj_Error));
				else
					// geometric mean
					pjconsts.a *= MyMath.Sqrt(1.0 - pjconsts.es,ref pj_Error) / tmp;

				pjconsts.es = 0.0;
			}


			// These checks set pj_Error but do not return, so construction completes and the
			// caller must inspect pj_Error.
			if (pjconsts.es < 0) {
				pj_Error=-12;
            }
			if (pjconsts.a <= 0) {
				pj_Error=-13;
			}
		}

		/// <summary>
		/// 获取投影椭圆体.
		/// </summary>
		/// <param name="paras">查询字段名.</param>
		/// <param name="ellpsID">椭圆体ID.</param>
		/// <param name="pj_Error">错误.</param>
		private void _InitEllps(Dictionary<string, string> paras,string ellpsID,ref int pj_Error)
		{

			// Indexing the table throws KeyNotFoundException for an unknown ellipsoid id.
			Ellps = pj_Ellps_List [ellpsID];

			// When a sphere radius is given, nothing is merged, and the R value read here is
			// discarded.
			if (ComFunc.GetParam(paras,"tR",ref pj_Error).i !=0) {/* sphere definition */
				_ = ComFunc.GetParam(paras,"dR",ref pj_Error).f;
				return;
			}
			else
			{
				if (Ellps != null)
				{
					string major = Ellps.major;
					if (!string.IsNullOrEmpty(major))
					{
						// Entries are stored as key=value strings; a key already in paras is left
						// alone, so parameters the caller supplied take precedence over the
						// table's.
						string[] majorStr = major.Split('=');
						if (!pjconsts.paras.ContainsKey(majorStr[0]))
						{
							pjconsts.paras.Add(majorStr[0],majorStr[1]);
						}
					}

					string ellParam = Ellps.ellipseParameter;
					if(!string.IsNullOrEmpty(ellParam))
					{
						string[] ellParamStr = ellParam.Split('=');
						if (!pjconsts.paras.ContainsKey(ellParamStr[0]))
						{
							pjconsts.paras.Add(ellParamStr[0],ellParamStr[1]);
						}
					}


				}
			}
		}

		/// <summary>
		/// Gets the PJ const.
		/// </summary>
		/// <value>The PJ const.</value>
		internal PJconsts PJConst
		{
			// Returns the same object that was passed to the constructor, now carrying a and es.
			get{ return pjconsts;}
		}

	}
}
