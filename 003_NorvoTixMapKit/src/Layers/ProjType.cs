namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Base of every projection class: DataInstance creates one by name, GISSystem sets up its
	/// PJconsts through Proj, and Fwd/Inv project a point in radians.
	/// </summary>
	internal abstract class ProjType
	{
		internal string id;
		internal string desc;
		internal PJconsts pjConsts;

		internal abstract PJconsts Proj(PJconsts pjConsts, ref int pj_Error);

		internal abstract XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error);

		internal abstract LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error);

		internal abstract void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error);
	}
}
