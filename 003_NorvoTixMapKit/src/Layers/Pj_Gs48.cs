using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Modified Stereographic of the 48 United States; centre and sphere are fixed. The maths is
	/// that of Pj_Alsk, with other coefficients.
	/// </summary>
	class Pj_Gs48 : ProjType
	{
		static readonly Complex[] ABS = { Pj_Alsk.C(.98879, 0.0), Pj_Alsk.C(0.0, 0.0), Pj_Alsk.C(-.050909, 0.0),
			Pj_Alsk.C(0.0, 0.0), Pj_Alsk.C(.075528, 0.0) };

		internal Pj_Alsk alsk;

		internal Pj_Gs48(string id, string desc)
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
			pjConsts.lam0 = DataConst.DEG_TO_RAD * -96.0;
			pjConsts.phi0 = DataConst.DEG_TO_RAD * 39.0;
			// Only the sphere is defined.
			pjConsts.es = 0.0;
			alsk = new Pj_Alsk(id, desc);
			return alsk.Setup(pjConsts, null, ABS, ref pj_Error);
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
