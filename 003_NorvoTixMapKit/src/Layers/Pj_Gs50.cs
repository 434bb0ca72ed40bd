/*
 * Fixes the origin and hands all the maths to a Pj_Alsk instance that Proj builds from two
 * coefficient tables. Fwd and Inv only forward to that instance, so Proj must run before them.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Modified Stereographic of the 50 United States; centre and ellipsoid (Clarke 1866) or sphere
	/// are fixed. The maths is that of Pj_Alsk, with other coefficients.
	/// </summary>
	class Pj_Gs50 : ProjType
	{
		/// <summary>
		/// Ten coefficients in each table, ABE for the ellipsoid and ABS for the sphere. Setup
		/// receives both.
		/// </summary>
		static readonly Complex[] ABE = { Pj_Alsk.C(.9827497, 0.0), Pj_Alsk.C(.0210669, .0053804),
			Pj_Alsk.C(-.1031415, -.0571664), Pj_Alsk.C(-.0323337, -.0322847), Pj_Alsk.C(.0502303, .1211983),
			Pj_Alsk.C(.0251805, .0895678), Pj_Alsk.C(-.0012315, -.1416121), Pj_Alsk.C(.0072202, -.1317091),
			Pj_Alsk.C(-.0194029, .0759677), Pj_Alsk.C(-.0210072, .0834037) };
		static readonly Complex[] ABS = { Pj_Alsk.C(.9842990, 0.0), Pj_Alsk.C(.0211642, .0037608),
			Pj_Alsk.C(-.1036018, -.0575102), Pj_Alsk.C(-.0329095, -.0320119), Pj_Alsk.C(.0499471, .1223335),
			Pj_Alsk.C(.0260460, .0899805), Pj_Alsk.C(.0007388, -.1435792), Pj_Alsk.C(.0075848, -.1334108),
			Pj_Alsk.C(-.0216473, .0776645), Pj_Alsk.C(-.0225161, .0853673) };

		/// <summary>
		/// A new instance is created on every Proj call, and Fwd and Inv use the most recent one.
		/// </summary>
		internal Pj_Alsk alsk;

		internal Pj_Gs50(string id, string desc)
		{
			this.id = id;
			this.desc = desc;
			pjConsts = new PJconsts();

			_InitPJconsts();
		}

		void _InitPJconsts()
		{
			pjConsts.datum_type = DatumType.PJD_UNKNOWN;
		}


		internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
		{
			if (pjConsts == null) {
				pjConsts = new PJconsts();
			}
			// The fixed origin of -120 and 45 degrees, in radians, overrides any lam0 and phi0 the
			// caller set. Unlike Pj_Gs48, es is left as given.
			pjConsts.lam0 = DataConst.DEG_TO_RAD * -120.0;
			pjConsts.phi0 = DataConst.DEG_TO_RAD * 45.0;
			alsk = new Pj_Alsk(id, desc);
			// The returned object and any error code come from Setup.
			return alsk.Setup(pjConsts, ABE, ABS, ref pj_Error);
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			return alsk.Inv(xy, pjConsts, ref pj_Error);
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			return alsk.Fwd(lp, pjConsts, ref pj_Error);
		}
	}
}
