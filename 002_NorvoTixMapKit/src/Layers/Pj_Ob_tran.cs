/*
 * Implements a projection that rotates coordinates about a chosen pole and then hands them to a
 * second projection. Proj reads a source projection id from the parameter list and finds its
 * catalog entry. It builds the matching ProjType, copies the outer constants into it with
 * eccentricity forced to zero, and runs that projection's own setup. It then derives the pole from
 * one of three parameter forms. Fwd rotates a longitude/latitude pair into the pole's frame and
 * calls the linked projection's Fwd, while Inv calls the linked projection's Inv first and rotates
 * the result back. Both pick an oblique or a transverse formula by comparing the pole latitude's
 * magnitude with DataConst.EPS10, and Proj must succeed before either is called.
 */
using System;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers {
	/// <summary>
	/// Projection that rotates coordinates about a pole and hands the result to another projection
	/// named by the "so_proj" parameter. The pole fields hold double.MinValue until Proj has
	/// run, so no conversion is valid before setup succeeds.
	/// </summary>
	internal class Pj_Ob_tran : ProjType {
		/// <summary>
		/// Built fresh by Proj from the catalog entry named by so_proj. Fwd and Inv pass their work
		/// to it together with linkedProjection.pjConsts, which holds whatever the linked
		/// projection's own Proj returned.
		/// </summary>
		internal ProjType linkedProjection;

		/// <summary>
		/// Added to the rotated longitude in both forward paths. Subtracted from the linked
		/// projection's longitude in both inverse paths before the rotation is undone.
		/// </summary>
		internal double poleLongitude;

		/// <summary>
		/// Cosine of poleLatitude, cached by Proj only when the oblique branch applies, and read
		/// only by ObliqueForward and ObliqueInverse.
		/// </summary>
		internal double cosPoleLatitude;

		/// <summary>
		/// Sine of poleLatitude, under the same caching rule as cosPoleLatitude and read by the
		/// same two oblique methods.
		/// </summary>
		internal double sinPoleLatitude;

		/// <summary>
		/// Fwd and Inv compare its magnitude with DataConst.EPS10 to pick the oblique or transverse
		/// formulas. The rotation formulas themselves use only the cached sine and cosine.
		/// </summary>
		internal double poleLatitude;

		/// <summary>
		/// Sets the identity strings and a new constants object. The datum step that follows writes
		/// into that object.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal Pj_Ob_tran(string id, string desc)
			: base()
		{
			// The linked projection and pole values stay unset here. They are filled only by
			// Proj.
			this.linkedProjection = null;
			this.poleLongitude = double.MinValue;
			this.cosPoleLatitude = double.MinValue;
			this.sinPoleLatitude = double.MinValue;
			// double.MinValue is a large negative number, not NaN, so its absolute value exceeds
			// EPS10 and the test in Fwd and Inv would choose the oblique branch.
			this.poleLatitude = double.MinValue;
			this.id = id;
			this.desc = desc;
			// InitializeDatum writes through this.pjConsts, so this assignment has to come before
			// the call on the next line.
			this.pjConsts = new PJconsts();
			this.InitializeDatum();
		}

		/// <summary>
		/// Sets datum_type to DatumType.PJD_UNKNOWN on the constants object made by the
		/// constructor. Nothing else in this class reads that field.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeDatum()
		{
			PJconsts consts = this.pjConsts;
			consts.datum_type = DatumType.PJD_UNKNOWN;
		}

		/// <summary>
		/// The steps run in a fixed order. The linked projection is created and set up before any
		/// rotation parameter is read, so a failure in its setup returns before a pole is derived.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
		{
			// A null argument is replaced with a new PJconsts, and every later parameter lookup
			// reads that object's paras.
			if (pjConsts == null)
			{
				pjConsts = new PJconsts();
			}
			// Only the string value is used. A null SVal ends setup with code -26 before the
			// catalog is consulted.
			string sourceName = ComFunc.GetParam(pjConsts.paras, "so_proj", ref pj_Error).SVal;
			if (sourceName == null)
			{
				pj_Error = -26;
				return null;
			}
			// The catalog object is created again on every call, with the "Proj" name and the
			// "ProjList/Proj" path. GetElementFromKyeword is then asked for the element whose "id"
			// key equals sourceName.
			BaseInfoExtra projectionInfo = new BaseInfoExtra("Proj", "ProjList/Proj");
			System.Xml.Linq.XElement xElement = projectionInfo.GetElementFromKyeword("id", sourceName);
			if (!(xElement == null))
			{
				// The switch uses the id attribute read back from the element, not sourceName
				// itself. That id and the ProjDesc text are passed to the new instance's
				// constructor.
				string projectionId = xElement.Attribute("id").Value;
				string projectionDescription = xElement.Element("ProjDesc").Value;
				// Each case constructs a new instance, so calling Proj again on the same object
				// replaces the earlier linked projection. An id that matches no case leaves
				// linkedProjection as it was.
				switch (projectionId)
				{
				case "Pj_Merc":
					this.linkedProjection = new Pj_Merc(projectionId, projectionDescription);
					break;
				case "Pj_Latlong":
					this.linkedProjection = new Pj_Latlong(projectionId, projectionDescription);
					break;
				case "Pj_Aea":
					this.linkedProjection = new Pj_Aea(projectionId, projectionDescription);
					break;
				case "Pj_Aeqd":
					this.linkedProjection = new Pj_Aeqd(projectionId, projectionDescription);
					break;
				case "Pj_Airy":
					this.linkedProjection = new Pj_Airy(projectionId, projectionDescription);
					break;
				case "Pj_Aitoff":
					this.linkedProjection = new Pj_Aitoff(projectionId, projectionDescription);
					break;
				case "Pj_Alsk":
					this.linkedProjection = new Pj_Alsk(projectionId, projectionDescription);
					break;
				case "Pj_Apian":
					this.linkedProjection = new Pj_Apian(projectionId, projectionDescription);
					break;
				case "Pj_August":
					this.linkedProjection = new Pj_August(projectionId, projectionDescription);
					break;
				case "Pj_Bacon":
					this.linkedProjection = new Pj_Bacon(projectionId, projectionDescription);
					break;
				case "Pj_Bipc":
					this.linkedProjection = new Pj_Bipc(projectionId, projectionDescription);
					break;
				case "Pj_Boggs":
					this.linkedProjection = new Pj_Boggs(projectionId, projectionDescription);
					break;
				case "Pj_Bonne":
					this.linkedProjection = new Pj_Bonne(projectionId, projectionDescription);
					break;
				case "Pj_Cass":
					this.linkedProjection = new Pj_Cass(projectionId, projectionDescription);
					break;
				case "Pj_Cc":
					this.linkedProjection = new Pj_Cc(projectionId, projectionDescription);
					break;
				case "Pj_Cea":
					this.linkedProjection = new Pj_Cea(projectionId, projectionDescription);
					break;
				case "Pj_Collg":
					this.linkedProjection = new Pj_Collg(projectionId, projectionDescription);
					break;
				case "Pj_Crast":
					this.linkedProjection = new Pj_Crast(projectionId, projectionDescription);
					break;
				case "Pj_Denoy":
					this.linkedProjection = new Pj_Denoy(projectionId, projectionDescription);
					break;
				case "Pj_Eck1":
					this.linkedProjection = new Pj_Eck1(projectionId, projectionDescription);
					break;
				case "Pj_Eck2":
					this.linkedProjection = new Pj_Eck2(projectionId, projectionDescription);
					break;
				case "Pj_Eck3":
					this.linkedProjection = new Pj_Eck3(projectionId, projectionDescription);
					break;
				case "Pj_Eck4":
					this.linkedProjection = new Pj_Eck4(projectionId, projectionDescription);
					break;
				case "Pj_Eck5":
					this.linkedProjection = new Pj_Eck5(projectionId, projectionDescription);
					break;
				case "Pj_Eqc":
					this.linkedProjection = new Pj_Eqc(projectionId, projectionDescription);
					break;
				case "Pj_Eqdc":
					this.linkedProjection = new Pj_Eqdc(projectionId, projectionDescription);
					break;
				case "Pj_Euler":
					this.linkedProjection = new Pj_Euler(projectionId, projectionDescription);
					break;
				case "Pj_Fahey":
					this.linkedProjection = new Pj_Fahey(projectionId, projectionDescription);
					break;
				case "Pj_Fouc":
					this.linkedProjection = new Pj_Fouc(projectionId, projectionDescription);
					break;
				case "Pj_Fouc_s":
					this.linkedProjection = new Pj_Fouc_s(projectionId, projectionDescription);
					break;
				case "Pj_Gall":
					this.linkedProjection = new Pj_Gall(projectionId, projectionDescription);
					break;
				case "Pj_Geocent":
					this.linkedProjection = new Pj_Geocent(projectionId, projectionDescription);
					break;
				case "Pj_Geos":
					this.linkedProjection = new Pj_Geos(projectionId, projectionDescription);
					break;
				case "Pj_Gins8":
					this.linkedProjection = new Pj_Gins8(projectionId, projectionDescription);
					break;
				case "Pj_Gn_sinu":
					this.linkedProjection = new Pj_Gn_sinu(projectionId, projectionDescription);
					break;
				case "Pj_Gnom":
					this.linkedProjection = new Pj_Gnom(projectionId, projectionDescription);
					break;
				case "Pj_Goode":
					this.linkedProjection = new Pj_Goode(projectionId, projectionDescription);
					break;
				case "Pj_Gs48":
					this.linkedProjection = new Pj_Gs48(projectionId, projectionDescription);
					break;
				case "Pj_Gs50":
					this.linkedProjection = new Pj_Gs50(projectionId, projectionDescription);
					break;
				case "Pj_Hammer":
					this.linkedProjection = new Pj_Hammer(projectionId, projectionDescription);
					break;
				case "Pj_Hatano":
					this.linkedProjection = new Pj_Hatano(projectionId, projectionDescription);
					break;
				case "Pj_Imw_p":
					this.linkedProjection = new Pj_Imw_p(projectionId, projectionDescription);
					break;
				case "Pj_Kav5":
					this.linkedProjection = new Pj_Kav5(projectionId, projectionDescription);
					break;
				case "Pj_Kav7":
					this.linkedProjection = new Pj_Kav7(projectionId, projectionDescription);
					break;
				case "Pj_Krovak":
					this.linkedProjection = new Pj_Krovak(projectionId, projectionDescription);
					break;
				case "Pj_Labrd":
					this.linkedProjection = new Pj_Labrd(projectionId, projectionDescription);
					break;
				case "Pj_Laea":
					this.linkedProjection = new Pj_Laea(projectionId, projectionDescription);
					break;
				case "Pj_Lagrng":
					this.linkedProjection = new Pj_Lagrng(projectionId, projectionDescription);
					break;
				case "Pj_Larr":
					this.linkedProjection = new Pj_Larr(projectionId, projectionDescription);
					break;
				case "Pj_Lask":
					this.linkedProjection = new Pj_Lask(projectionId, projectionDescription);
					break;
				case "Pj_Lonlat":
					this.linkedProjection = new Pj_Lonlat(projectionId, projectionDescription);
					break;
				case "Pj_Latlon":
					this.linkedProjection = new Pj_Latlon(projectionId, projectionDescription);
					break;
				case "Pj_Longlat":
					this.linkedProjection = new Pj_Longlat(projectionId, projectionDescription);
					break;
				case "Pj_Lcc":
					this.linkedProjection = new Pj_Lcc(projectionId, projectionDescription);
					break;
				case "Pj_Lcca":
					this.linkedProjection = new Pj_Lcca(projectionId, projectionDescription);
					break;
				case "Pj_Leac":
					this.linkedProjection = new Pj_Leac(projectionId, projectionDescription);
					break;
				case "Pj_Lee_os":
					this.linkedProjection = new Pj_Lee_os(projectionId, projectionDescription);
					break;
				case "Pj_Loxim":
					this.linkedProjection = new Pj_Loxim(projectionId, projectionDescription);
					break;
				case "Pj_Lsat":
					this.linkedProjection = new Pj_Lsat(projectionId, projectionDescription);
					break;
				case "Pj_Mbt_s":
					this.linkedProjection = new Pj_Mbt_s(projectionId, projectionDescription);
					break;
				case "Pj_Mbt_fps":
					this.linkedProjection = new Pj_Mbt_fps(projectionId, projectionDescription);
					break;
				case "Pj_Mbtfpp":
					this.linkedProjection = new Pj_Mbtfpp(projectionId, projectionDescription);
					break;
				case "Pj_Mbtfpq":
					this.linkedProjection = new Pj_Mbtfpq(projectionId, projectionDescription);
					break;
				case "Pj_Mbtfps":
					this.linkedProjection = new Pj_Mbtfps(projectionId, projectionDescription);
					break;
				case "Pj_Mil_os":
					this.linkedProjection = new Pj_Mil_os(projectionId, projectionDescription);
					break;
				case "Pj_Mill":
					this.linkedProjection = new Pj_Mill(projectionId, projectionDescription);
					break;
				case "Pj_Moll":
					this.linkedProjection = new Pj_Moll(projectionId, projectionDescription);
					break;
				case "Pj_Murd1":
					this.linkedProjection = new Pj_Murd1(projectionId, projectionDescription);
					break;
				case "Pj_Murd2":
					this.linkedProjection = new Pj_Murd2(projectionId, projectionDescription);
					break;
				case "Pj_Murd3":
					this.linkedProjection = new Pj_Murd3(projectionId, projectionDescription);
					break;
				case "Pj_Nell":
					this.linkedProjection = new Pj_Nell(projectionId, projectionDescription);
					break;
				case "Pj_Nell_h":
					this.linkedProjection = new Pj_Nell_h(projectionId, projectionDescription);
					break;
				case "Pj_Nicol":
					this.linkedProjection = new Pj_Nicol(projectionId, projectionDescription);
					break;
				case "Pj_Nsper":
					this.linkedProjection = new Pj_Nsper(projectionId, projectionDescription);
					break;
				case "Pj_Nzmg":
					this.linkedProjection = new Pj_Nzmg(projectionId, projectionDescription);
					break;
				case "Pj_Ob_tran":
					// A nested ob_tran would read the same parameter list and recurse forever.
					pj_Error = -37;
					return null;
				case "Pj_Ocea":
					this.linkedProjection = new Pj_Ocea(projectionId, projectionDescription);
					break;
				case "Pj_Oea":
					this.linkedProjection = new Pj_Oea(projectionId, projectionDescription);
					break;
				case "Pj_Omerc":
					this.linkedProjection = new Pj_Omerc(projectionId, projectionDescription);
					break;
				case "Pj_Ortel":
					this.linkedProjection = new Pj_Ortel(projectionId, projectionDescription);
					break;
				case "Pj_Ortho":
					this.linkedProjection = new Pj_Ortho(projectionId, projectionDescription);
					break;
				case "Pj_Pconic":
					this.linkedProjection = new Pj_Pconic(projectionId, projectionDescription);
					break;
				case "Pj_Poly":
					this.linkedProjection = new Pj_Poly(projectionId, projectionDescription);
					break;
				case "Pj_Putp1":
					this.linkedProjection = new Pj_Putp1(projectionId, projectionDescription);
					break;
				case "Pj_Putp2":
					this.linkedProjection = new Pj_Putp2(projectionId, projectionDescription);
					break;
				case "Pj_Putp3":
					this.linkedProjection = new Pj_Putp3(projectionId, projectionDescription);
					break;
				case "Pj_Putp3p":
					this.linkedProjection = new Pj_Putp3p(projectionId, projectionDescription);
					break;
				case "Pj_Putp4p":
					this.linkedProjection = new Pj_Putp4p(projectionId, projectionDescription);
					break;
				case "Pj_Putp5":
					this.linkedProjection = new Pj_Putp5(projectionId, projectionDescription);
					break;
				case "Pj_Putp5p":
					this.linkedProjection = new Pj_Putp5p(projectionId, projectionDescription);
					break;
				case "Pj_Putp6":
					this.linkedProjection = new Pj_Putp6(projectionId, projectionDescription);
					break;
				case "Pj_Putp6p":
					this.linkedProjection = new Pj_Putp6p(projectionId, projectionDescription);
					break;
				case "Pj_Rouss":
					this.linkedProjection = new Pj_Rouss(projectionId, projectionDescription);
					break;
				case "Pj_Rpoly":
					this.linkedProjection = new Pj_Rpoly(projectionId, projectionDescription);
					break;
				case "Pj_Robin":
					this.linkedProjection = new Pj_Robin(projectionId, projectionDescription);
					break;
				case "Pj_Sinu":
					this.linkedProjection = new Pj_Sinu(projectionId, projectionDescription);
					break;
				case "Pj_Somerc":
					this.linkedProjection = new Pj_Somerc(projectionId, projectionDescription);
					break;
				case "Pj_Stere":
					this.linkedProjection = new Pj_Stere(projectionId, projectionDescription);
					break;
				case "Pj_Sterea":
					this.linkedProjection = new Pj_Sterea(projectionId, projectionDescription);
					break;
				case "Pj_Gstmerc":
					this.linkedProjection = new Pj_Gstmerc(projectionId, projectionDescription);
					break;
				case "Pj_Tcc":
					this.linkedProjection = new Pj_Tcc(projectionId, projectionDescription);
					break;
				case "Pj_Tcea":
					this.linkedProjection = new Pj_Tcea(projectionId, projectionDescription);
					break;
				case "Pj_Tmerc":
					this.linkedProjection = new Pj_Tmerc(projectionId, projectionDescription);
					break;
				case "Pj_Tpeqd":
					this.linkedProjection = new Pj_Tpeqd(projectionId, projectionDescription);
					break;
				case "Pj_Tpers":
					this.linkedProjection = new Pj_Tpers(projectionId, projectionDescription);
					break;
				case "Pj_Tissot":
					this.linkedProjection = new Pj_Tissot(projectionId, projectionDescription);
					break;
				case "Pj_Ups":
					this.linkedProjection = new Pj_Ups(projectionId, projectionDescription);
					break;
				case "Pj_Urm5":
					this.linkedProjection = new Pj_Urm5(projectionId, projectionDescription);
					break;
				case "Pj_Urmfps":
					this.linkedProjection = new Pj_Urmfps(projectionId, projectionDescription);
					break;
				case "Pj_Utm":
					this.linkedProjection = new Pj_Utm(projectionId, projectionDescription);
					break;
				case "Pj_Vandg":
					this.linkedProjection = new Pj_Vandg(projectionId, projectionDescription);
					break;
				case "Pj_Vandg2":
					this.linkedProjection = new Pj_Vandg2(projectionId, projectionDescription);
					break;
				case "Pj_Vandg3":
					this.linkedProjection = new Pj_Vandg3(projectionId, projectionDescription);
					break;
				case "Pj_Vandg4":
					this.linkedProjection = new Pj_Vandg4(projectionId, projectionDescription);
					break;
				case "Pj_Vitk1":
					this.linkedProjection = new Pj_Vitk1(projectionId, projectionDescription);
					break;
				case "Pj_Wag1":
					this.linkedProjection = new Pj_Wag1(projectionId, projectionDescription);
					break;
				case "Pj_Wag2":
					this.linkedProjection = new Pj_Wag2(projectionId, projectionDescription);
					break;
				case "Pj_Wag3":
					this.linkedProjection = new Pj_Wag3(projectionId, projectionDescription);
					break;
				case "Pj_Wintri":
					this.linkedProjection = new Pj_Wintri(projectionId, projectionDescription);
					break;
				case "Pj_Wag4":
					this.linkedProjection = new Pj_Wag4(projectionId, projectionDescription);
					break;
				case "Pj_Wag5":
					this.linkedProjection = new Pj_Wag5(projectionId, projectionDescription);
					break;
				case "Pj_Wag6":
					this.linkedProjection = new Pj_Wag6(projectionId, projectionDescription);
					break;
				case "Pj_Wag7":
					this.linkedProjection = new Pj_Wag7(projectionId, projectionDescription);
					break;
				case "Pj_Wink1":
					this.linkedProjection = new Pj_Wink1(projectionId, projectionDescription);
					break;
				case "Pj_Wink2":
					this.linkedProjection = new Pj_Wink2(projectionId, projectionDescription);
					break;
				}
			}
			else
			{
				// When there is no catalog entry for sourceName, setup ends with -37, the same
				// code the nested Pj_Ob_tran case uses.
				pj_Error = -37;
				return null;
			}
			// es is zeroed on the outer constants before the copy. The object this method returns
			// and the linked projection's constants then both carry zero eccentricity.
			pjConsts.es = 0.0;
			// The linked projection gets the same paras value, so its own setup reads the same
			// parameter set this method reads, including so_proj and the ro_ entries.
			this.linkedProjection.pjConsts.paras = pjConsts.paras;
			this.linkedProjection.pjConsts.over = pjConsts.over;
			this.linkedProjection.pjConsts.geoc = pjConsts.geoc;
			this.linkedProjection.pjConsts.a = pjConsts.a;
			this.linkedProjection.pjConsts.es = pjConsts.es;
			this.linkedProjection.pjConsts.ra = pjConsts.ra;
			this.linkedProjection.pjConsts.lam0 = pjConsts.lam0;
			this.linkedProjection.pjConsts.phi0 = pjConsts.phi0;
			this.linkedProjection.pjConsts.x0 = pjConsts.x0;
			this.linkedProjection.pjConsts.y0 = pjConsts.y0;
			this.linkedProjection.pjConsts.k0 = pjConsts.k0;
			// With es at 0, one_es (1 - es) and its reciprocal are both 1.0. They are set directly
			// here rather than derived.
			this.linkedProjection.pjConsts.one_es = (this.linkedProjection.pjConsts.rone_es = 1.0);
			this.linkedProjection.pjConsts.es = (this.linkedProjection.pjConsts.e = 0.0);
			// The linked projection's own setup replaces its constants object. A null result means
			// it failed. Its error code is already in pj_Error and is returned unchanged.
			if ((this.linkedProjection.pjConsts = this.linkedProjection.Proj(this.linkedProjection.pjConsts, ref pj_Error)) == null)
			{
				return null;
			}
			// Pole setup takes the first branch that applies. "to_alpha" wins over "to_lat_p", and
			// the two-point form is the fallback when neither is present. Errors that these
			// lookups write into pj_Error are not checked in between.
			if (ComFunc.GetParam(pjConsts.paras, "to_alpha", ref pj_Error).IVal != 0)
			{
				double centerLongitude = ComFunc.GetParam(pjConsts.paras, "ro_lon_c", ref pj_Error).DVal;
				double centerLatitude = ComFunc.GetParam(pjConsts.paras, "ro_lat_c", ref pj_Error).DVal;
				double alpha = ComFunc.GetParam(pjConsts.paras, "ro_alpha", ref pj_Error).DVal;
				// A centre latitude for which MyMath.Abs(MyMath.Abs(lat) -
				// DataConst.HALFPI) is within DataConst.EPS10 is rejected with -32
				// before any pole is derived.
				if (MyMath.Abs(MyMath.Abs(centerLatitude, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= DataConst.EPS10)
				{
					pj_Error = -32;
					return null;
				}
				// The aatan2 result is built from -cos(alpha) and -sin(alpha)·sin(lat_c) and added
				// to ro_lon_c. Adjlon is not called on the sum.
				this.poleLongitude = centerLongitude + ComFunc.aatan2(-MyMath.Cos(alpha, ref pj_Error), -MyMath.Sin(alpha, ref pj_Error) * MyMath.Sin(centerLatitude, ref pj_Error), ref pj_Error);
				// The aasin argument is cos(lat_c)·sin(alpha), and its magnitude is at most 1. For
				// example, alpha = 0 gives an argument of 0, and lat_c = 0 with alpha = π/2 gives
				// 1.
				this.poleLatitude = ComFunc.aasin(MyMath.Cos(centerLatitude, ref pj_Error) * MyMath.Sin(alpha, ref pj_Error), ref pj_Error);
			}
			else if (ComFunc.GetParam(pjConsts.paras, "to_lat_p", ref pj_Error).IVal != 0)
			{
				// The pole values are taken as given. Unlike the other two branches, this branch
				// applies no range check.
				this.poleLongitude = ComFunc.GetParam(pjConsts.paras, "ro_lon_p", ref pj_Error).DVal;
				this.poleLatitude = ComFunc.GetParam(pjConsts.paras, "ro_lat_p", ref pj_Error).DVal;
			}
			else
			{
				double lon1 = ComFunc.GetParam(pjConsts.paras, "ro_lon_1", ref pj_Error).DVal;
				double lat1 = ComFunc.GetParam(pjConsts.paras, "ro_lat_1", ref pj_Error).DVal;
				double lon2 = ComFunc.GetParam(pjConsts.paras, "ro_lon_2", ref pj_Error).DVal;
				double lat2 = ComFunc.GetParam(pjConsts.paras, "ro_lat_2", ref pj_Error).DVal;
				// Rejected with -33 if any of four conditions holds. These are: the two latitudes
				// are too close under MyMath.Abs, lat1 itself is, or either latitude is
				// too close to DataConst.HALFPI. All use the same DataConst.EPS10
				// threshold.
				if (MyMath.Abs(lat1 - lat2, ref pj_Error) <= DataConst.EPS10 || MyMath.Abs(lat1, ref pj_Error) <= DataConst.EPS10 || MyMath.Abs(MyMath.Abs(lat1, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= DataConst.EPS10 || MyMath.Abs(MyMath.Abs(lat2, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= DataConst.EPS10)
				{
					pj_Error = -33;
					return null;
				}
				// The pole longitude comes from MyMath.Atan2 applied to two cross terms of the
				// points' sines and cosines, with the arguments in the order written.
				this.poleLongitude = MyMath.Atan2(MyMath.Cos(lat1, ref pj_Error) * MyMath.Sin(lat2, ref pj_Error) * MyMath.Cos(lon1, ref pj_Error) - MyMath.Sin(lat1, ref pj_Error) * MyMath.Cos(lat2, ref pj_Error) * MyMath.Cos(lon2, ref pj_Error), MyMath.Sin(lat1, ref pj_Error) * MyMath.Cos(lat2, ref pj_Error) * MyMath.Sin(lon2, ref pj_Error) - MyMath.Cos(lat1, ref pj_Error) * MyMath.Sin(lat2, ref pj_Error) * MyMath.Sin(lon1, ref pj_Error), ref pj_Error);
				// The -33 check keeps lat1 more than EPS10 away from both zero and ±HALFPI. So
				// tan(lat1) here is neither zero nor unbounded, and the division is defined.
				this.poleLatitude = MyMath.Atan(-MyMath.Cos(this.poleLongitude - lon1, ref pj_Error) / MyMath.Tan(lat1, ref pj_Error), ref pj_Error);
			}
			if (MyMath.Abs(this.poleLatitude, ref pj_Error) > DataConst.EPS10)
			{
				this.cosPoleLatitude = MyMath.Cos(this.poleLatitude, ref pj_Error);
				// In the setup method, the cached cosPoleLatitude and sinPoleLatitude are set only
				// when the oblique branch will be chosen. Otherwise they keep double.MinValue from
				// the constructor. The transverse methods read neither field. This test must stay
				// identical to the ones in Inv and Fwd, or the oblique methods
				// could run with those placeholders.
				this.sinPoleLatitude = MyMath.Sin(this.poleLatitude, ref pj_Error);
			}
			// The outer constants are returned. The linked projection keeps its own object in
			// linkedProjection.pjConsts.
			return pjConsts;
		}

		/// <summary>
		/// This method always throws, so no scale factors can be obtained through this projection.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// The branch test matches the one in Proj and Fwd. For example, poleLatitude 0 goes to
		/// TransverseInverse and 0.5 goes to ObliqueInverse.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			if (MyMath.Abs(this.poleLatitude, ref pj_Error) > DataConst.EPS10)
			{
				return this.ObliqueInverse(xy, pjConsts, ref pj_Error);
			}
			return this.TransverseInverse(xy, pjConsts, ref pj_Error);
		}

		/// <summary>
		/// The same EPS10 test as Inv picks the rotation. The chosen method then calls the linked
		/// projection's Fwd on the rotated pair.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			if (MyMath.Abs(this.poleLatitude, ref pj_Error) > DataConst.EPS10)
			{
				return this.ObliqueForward(lp, pjConsts, ref pj_Error);
			}
			return this.TransverseForward(lp, pjConsts, ref pj_Error);
		}

		/// <summary>
		/// Rotates lp into the frame whose pole is at (poleLongitude, poleLatitude) and writes the
		/// new longitude and latitude back into lp before the linked projection sees it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private XY ObliqueForward(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			// cosLam, sinPhi and cosPhi are taken from the input before lp.lam is overwritten. The
			// latitude formula two statements down reaches the original longitude only through
			// cosLam.
			double cosLam = MyMath.Cos(lp.lam, ref pj_Error);
			double sinPhi = MyMath.Sin(lp.phi, ref pj_Error);
			double cosPhi = MyMath.Cos(lp.phi, ref pj_Error);
			// The rotated longitude is offset by poleLongitude before being passed through
			// ComFunc.Adjlon.
			lp.lam = ComFunc.Adjlon(ComFunc.aatan2(cosPhi * MyMath.Sin(lp.lam, ref pj_Error), this.sinPoleLatitude * cosPhi * cosLam + this.cosPoleLatitude * sinPhi, ref pj_Error) + this.poleLongitude, ref pj_Error);
			// Uses the cached sine and cosine of the pole latitude. Proj sets these only when this
			// branch applies.
			lp.phi = ComFunc.aasin(this.sinPoleLatitude * sinPhi - this.cosPoleLatitude * cosPhi * cosLam, ref pj_Error);
			// The pjConsts argument is not used. The linked projection always runs with its own
			// constants.
			return this.linkedProjection.Fwd(lp, this.linkedProjection.pjConsts, ref pj_Error);
		}

		/// <summary>
		/// These formulas are the oblique ones with sinPoleLatitude = 0 and cosPoleLatitude = 1.
		/// The longitude denominator reduces to sin(phi), and the latitude reduces to
		/// asin(-cosPhi·cosLam), so this path needs neither cached field.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private XY TransverseForward(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			// Both cosines are taken before lp.lam changes. The latitude on the last line must use
			// the input longitude.
			double cosPhi = MyMath.Cos(lp.phi, ref pj_Error);
			double cosLam = MyMath.Cos(lp.lam, ref pj_Error);
			lp.lam = ComFunc.Adjlon(ComFunc.aatan2(cosPhi * MyMath.Sin(lp.lam, ref pj_Error), MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error) + this.poleLongitude, ref pj_Error);
			lp.phi = ComFunc.aasin(-cosPhi * cosLam, ref pj_Error);
			return this.linkedProjection.Fwd(lp, this.linkedProjection.pjConsts, ref pj_Error);
		}

		/// <summary>
		/// The linked projection's Inv runs first. Only its longitude and latitude are then rotated
		/// back out of the pole's frame.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private LP ObliqueInverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP result = default(LP);
			result = this.linkedProjection.Inv(xy, this.linkedProjection.pjConsts, ref pj_Error);
			// A longitude of positive infinity from the linked Inv is returned without rotation.
			// Every other value, NaN included, goes through the rotation.
			if (result.lam != double.PositiveInfinity)
			{
				// The compound assignment removes poleLongitude from result.lam and takes the
				// cosine in one step. result.lam keeps the shifted value for the longitude formula
				// below.
				double cosLam = MyMath.Cos(result.lam -= this.poleLongitude, ref pj_Error);
				double sinPhi = MyMath.Sin(result.phi, ref pj_Error);
				double cosPhi = MyMath.Cos(result.phi, ref pj_Error);
				// sinPhi and cosPhi still hold the linked projection's latitude, so overwriting
				// result.phi here does not affect the longitude step that follows.
				result.phi = ComFunc.aasin(this.sinPoleLatitude * sinPhi + this.cosPoleLatitude * cosPhi * cosLam, ref pj_Error);
				// Unlike ObliqueForward, poleLongitude is removed before the rotation instead of
				// added after it, and the aatan2 result is returned as it is.
				result.lam = ComFunc.aatan2(cosPhi * MyMath.Sin(result.lam, ref pj_Error), this.sinPoleLatitude * cosPhi * cosLam - this.cosPoleLatitude * sinPhi, ref pj_Error);
			}
			return result;
		}

		/// <summary>
		/// Equal to ObliqueInverse with sinPoleLatitude = 0 and cosPoleLatitude = 1. The latitude
		/// becomes asin(cosPhi·cos(lam)), and the longitude denominator becomes -sin(phi).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private LP TransverseInverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP result = default(LP);
			result = this.linkedProjection.Inv(xy, this.linkedProjection.pjConsts, ref pj_Error);
			if (result.lam != double.PositiveInfinity)
			{
				double cosPhi = MyMath.Cos(result.phi, ref pj_Error);
				// The shifted longitude is kept in a local so that both formulas below use it.
				double lam = result.lam - this.poleLongitude;
				// The longitude is computed first because it reads result.phi, which the next line
				// replaces. Swapping the two lines would feed the new latitude into the longitude.
				result.lam = ComFunc.aatan2(cosPhi * MyMath.Sin(lam, ref pj_Error), -MyMath.Sin(result.phi, ref pj_Error), ref pj_Error);
				result.phi = ComFunc.aasin(cosPhi * MyMath.Cos(lam, ref pj_Error), ref pj_Error);
			}
			// On the positive-infinity path this is the linked projection's result, unchanged.
			return result;
		}
	}
}
