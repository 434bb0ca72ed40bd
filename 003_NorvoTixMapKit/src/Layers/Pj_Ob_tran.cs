/*
 * Wraps another map projection in an oblique or transverse rotation. Fwd turns a point's lam and
 * phi into coordinates about a new pole at (lamp, phip) and passes the result to a linked
 * projection. Inv asks the link to invert x,y and then undoes the rotation. Proj must run before
 * Fwd or Inv. It reads so_proj, builds the linked projection from the Proj list, gives it a
 * spherical copy of this projection's constants and initialises it, then derives the pole from one
 * of three parameter sets. Fwd and Inv use the general formulas when |phip| exceeds EPS10 and the
 * transverse ones otherwise; both share lamp, and only the general ones read cphip and sphip,
 * which Proj sets only in that case.
 */
using System;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// General oblique transformation (ob_tran) projection.
    /// </summary>
    class Pj_Ob_tran : ProjType
    {
        /// <summary>
        /// The projection 
        /// </summary>
        internal ProjType link;
        
        /// <summary>
        /// The lamp
        /// </summary>
        internal double lamp = double.MinValue;
        
        /// <summary>
        /// The cphip
        /// </summary>
        internal double cphip = double.MinValue;
        
        /// <summary>
        /// The sphip
        /// </summary>
        internal double sphip = double.MinValue;
        
        /// <summary>
        /// The phip
        /// </summary>
        internal double phip = double.MinValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="Pj_Ob_tran" /> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="desc">The desc.</param>
        internal Pj_Ob_tran(string id, string desc)
        {
            this.id = id;
            this.desc = desc;
            // Each instance gets its own constants object; Proj works on the PJconsts passed to
            // it, which can be a different object.
            pjConsts = new PJconsts();
            _InitPJconsts();
        }

        /// <summary>
        /// Initializes the PJ constants.
        /// </summary>
        private void _InitPJconsts()
        {
            // Only the datum type is preset here; all other constants reach this projection
            // through the PJconsts handed to Proj.
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        /// <summary>
        /// Sets up the rotated pole and the linked projection.
        /// </summary>
        /// <param name="pjConsts">The PJ consts.</param>
        /// <param name="pj_Error">The pj_ error.</param>
        /// <returns></returns>
        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            // With a null argument a fresh PJconsts is used, and the so_proj lookup below then
            // runs against that object's paras.
            if (pjConsts == null)
            {
                pjConsts = new PJconsts();
            }

            string projStr = null;

            // The so_proj value names the projection that draws the rotated points; without it
            // setup stops with -26 before any link is created.
            if ((projStr = ComFunc.GetParam(pjConsts.paras, "so_proj", ref pj_Error).s) == null)
            {
                pj_Error = -26;
                return null;
            }

            BaseInfoExtra bie = new BaseInfoExtra("Proj", @"ProjList/Proj");
            // The linked projection is looked up by id in the ProjList/Proj entries, whose ids are
            // the PROJ names with the first letter upper-cased. An id that is not listed fails
            // with -37.
            XElement xml = bie.ExtraXmlNode("id", char.ToUpperInvariant(projStr[0]) + projStr.Substring(1));
            if (xml != null)
            {
                // The matched entry's id attribute and ProjDesc element become the linked
                // projection's id and desc, and the id also selects the class below.
                string projId = xml.Attribute("id").Value;
                string projDesc = xml.Element("ProjDesc").Value;

                // Prefixing Pj_ turns the listed id into the class to build; for example
                // so_proj=merc is looked up as Merc and lands on the Pj_Merc case, which stores a
                // new Pj_Merc in link.
                switch ("Pj_" + projId)
                {
#region case
                    case "Pj_Merc":
                        link = new Pj_Merc(projId, projDesc);
                        break;
                    case "Pj_Latlong":
                        link = new Pj_Latlong(projId, projDesc);
                        break;
                    case "Pj_Aea":
                        link = new Pj_Aea(projId, projDesc);
                        break;
                    case "Pj_Aeqd":
                        link = new Pj_Aeqd(projId, projDesc);
                        break;
                    case "Pj_Airy":
                        link = new Pj_Airy(projId, projDesc);
                        break;
                    case "Pj_Aitoff":
                        link = new Pj_Aitoff(projId, projDesc);
                        break;
                    case "Pj_Alsk":
                        link = new Pj_Alsk(projId, projDesc);
                        break;
                    case "Pj_Apian":
                        link = new Pj_Apian(projId, projDesc);
                        break;
                    case "Pj_August":
                        link = new Pj_August(projId, projDesc);
                        break;
                    case "Pj_Bacon":
                        link = new Pj_Bacon(projId, projDesc);
                        break;
                    case "Pj_Bipc":
                        link = new Pj_Bipc(projId, projDesc);
                        break;
                    case "Pj_Boggs":
                        link = new Pj_Boggs(projId, projDesc);
                        break;
                    case "Pj_Bonne":
                        link = new Pj_Bonne(projId, projDesc);
                        break;
                    case "Pj_Cass":
                        link = new Pj_Cass(projId, projDesc);
                        break;
                    case "Pj_Cc":
                        link = new Pj_Cc(projId ,projDesc);
                        break;
                    case "Pj_Cea":
                        link = new Pj_Cea(projId, projDesc);
                        break;
                    case "Pj_Collg":
                        link = new Pj_Collg(projId, projDesc);
                        break;
                    case "Pj_Crast":
                        link = new Pj_Crast(projId, projDesc);
                        break;
                    case "Pj_Denoy":
                        link = new Pj_Denoy(projId, projDesc);
                        break;
                    case "Pj_Eck1":
                        link = new Pj_Eck1(projId, projDesc);
                        break;
                    case "Pj_Eck2":
                        link = new Pj_Eck2(projId, projDesc);
                        break;
                    case "Pj_Eck3":
                        link = new Pj_Eck3(projId, projDesc);
                        break;
                    case "Pj_Eck4":
                        link = new Pj_Eck4(projId, projDesc);
                        break;
                    case "Pj_Eck5":
                        link = new Pj_Eck5(projId,projDesc);
                        break;
                    case "Pj_Eqc":
                        link = new Pj_Eqc(projId, projDesc);
                        break;
                    case "Pj_Eqdc":
                        link = new Pj_Eqdc(projId, projDesc);
                        break;
                    case "Pj_Euler":
                        link = new Pj_Euler(projId, projDesc);
                        break;
                    case "Pj_Fahey":
                        link = new Pj_Fahey(projId, projDesc);
                        break;
                    case "Pj_Fouc":
                        link = new Pj_Fouc(projId, projDesc);
                        break;
                    case "Pj_Fouc_s":
                        link = new Pj_Fouc_s(projId, projDesc);
                        break;
                    case "Pj_Gall":
                        link = new Pj_Gall(projId, projDesc);
                        break;
                    case "Pj_Geocent":
                        link = new Pj_Geocent(projId, projDesc);
                        break;
                    case "Pj_Geos":
                        link = new Pj_Geos(projId, projDesc);
                        break;
                    case "Pj_Gins8":
                        link = new Pj_Gins8(projId, projDesc);
                        break;
                    case "Pj_Gn_sinu":
                        link = new Pj_Gn_sinu(projId, projDesc);
                        break;
                    case "Pj_Gnom":
                        link = new Pj_Gnom(projId, projDesc);
                        break;
                    case "Pj_Goode":
                        link = new Pj_Goode(projId, projDesc);
                        break;
                    case "Pj_Gs48":
                        link = new Pj_Gs48(projId, projDesc);
                        break;
                    case "Pj_Gs50":
                        link = new Pj_Gs50(projId, projDesc);
                        break;
                    case "Pj_Hammer":
                        link = new Pj_Hammer(projId, projDesc);
                        break;
                    case "Pj_Hatano":
                        link = new Pj_Hatano(projId, projDesc);
                        break;
                    case "Pj_Imw_p":
                        link = new Pj_Imw_p(projId, projDesc);
                        break;
                    case "Pj_Kav5":
                        link = new Pj_Kav5(projId, projDesc);
                        break;
                    case "Pj_Kav7":
                        link = new Pj_Kav7(projId, projDesc);
                        break;
                    case "Pj_Krovak":
                        link = new Pj_Krovak(projId, projDesc);
                        break;
                    case "Pj_Labrd":
                        link = new Pj_Labrd(projId, projDesc);
                        break;
                    case "Pj_Laea":
                        link = new Pj_Laea(projId, projDesc);
                        break;
                    case "Pj_Lagrng":
                        link = new Pj_Lagrng(projId, projDesc);
                        break;
                    case "Pj_Larr":
                        link = new Pj_Larr(projId, projDesc);
                        break;
                    case "Pj_Lask":
                        link = new Pj_Lask(projId, projDesc);
                        break;
                    case "Pj_Lonlat":
                        link = new Pj_Lonlat(projId, projDesc);
                        break;
                    case "Pj_Latlon":
                        link = new Pj_Latlon(projId, projDesc);
                        break;
                    case "Pj_Longlat":
                        link = new Pj_Longlat(projId, projDesc);
                        break;
                    case "Pj_Lcc":
                        link = new Pj_Lcc(projId, projDesc);
                        break;
                    case "Pj_Lcca":
                        link = new Pj_Lcca(projId, projDesc);
                        break;
                    case "Pj_Leac":
                        link = new Pj_Leac(projId, projDesc);
                        break;
                    case "Pj_Lee_os":
                        link = new Pj_Lee_os(projId, projDesc);
                        break;
                    case "Pj_Loxim":
                        link = new Pj_Loxim(projId, projDesc);
                        break;
                    case "Pj_Lsat":
                        link = new Pj_Lsat(projId, projDesc);
                        break;
                    case "Pj_Mbt_s":
                        link = new Pj_Mbt_s(projId, projDesc);
                        break;
                    case "Pj_Mbt_fps":
                        link = new Pj_Mbt_fps(projId, projDesc);
                        break;
                    case "Pj_Mbtfpp":
                        link = new Pj_Mbtfpp(projId, projDesc);
                        break;
                    case "Pj_Mbtfpq":
                        link = new Pj_Mbtfpq(projId, projDesc);
                        break;
                    case "Pj_Mbtfps":
                        link = new Pj_Mbtfps(projId, projDesc);
                        break;
                    case "Pj_Mil_os":
                        link = new Pj_Mil_os(projId, projDesc);
                        break;
                    case "Pj_Mill":
                        link = new Pj_Mill(projId, projDesc);
                        break;
                    case "Pj_Moll":
                        link = new Pj_Moll(projId, projDesc);
                        break;
                    case "Pj_Murd1":
                        link = new Pj_Murd1(projId, projDesc);
                        break;
                    case "Pj_Murd2":
                        link = new Pj_Murd2(projId, projDesc);
                        break;
                    case "Pj_Murd3":
                        link = new Pj_Murd3(projId, projDesc);
                        break;
                    case "Pj_Nell":
                        link = new Pj_Nell(projId, projDesc);
                        break;
                    case "Pj_Nell_h":
                        link = new Pj_Nell_h(projId, projDesc);
                        break;
                    case "Pj_Nicol":
                        link = new Pj_Nicol(projId, projDesc);
                        break;
                    case "Pj_Nsper":
                        link = new Pj_Nsper(projId, projDesc);
                        break;
                    case "Pj_Nzmg":
                        link = new Pj_Nzmg(projId, projDesc);
                        break;
                    // Another ob_tran cannot be chained as the linked projection. It would read the
                    // same parameter list for its own so_proj, so it fails like an unlisted id.
                    case "Pj_Ob_tran":
                        pj_Error = -37;
                        return null;
                    case "Pj_Ocea":
                        link = new Pj_Ocea(projId, projDesc);
                        break;
                    case "Pj_Oea":
                        link = new Pj_Oea(projId, projDesc);
                        break;
                    case "Pj_Omerc":
                        link = new Pj_Omerc(projId, projDesc);
                        break;
                    case "Pj_Ortel":
                        link = new Pj_Ortel(projId, projDesc);
                        break;
                    case "Pj_Ortho":
                        link = new Pj_Ortho(projId, projDesc);
                        break;
                    case "Pj_Pconic":
                        link = new Pj_Pconic(projId, projDesc);
                        break;
                    case "Pj_Poly":
                        link = new Pj_Poly(projId, projDesc);
                        break;
                    case "Pj_Putp1":
                        link = new Pj_Putp1(projId, projDesc);
                        break;
                    case "Pj_Putp2":
                        link = new Pj_Putp2(projId, projDesc);
                        break;
                    case "Pj_Putp3":
                        link = new Pj_Putp3(projId, projDesc);
                        break;
                    case "Pj_Putp3p":
                        link = new Pj_Putp3p(projId, projDesc);
                        break;
                    case "Pj_Putp4p":
                        link = new Pj_Putp4p(projId, projDesc);
                        break;
                    case "Pj_Putp5":
                        link = new Pj_Putp5(projId, projDesc);
                        break;
                    case "Pj_Putp5p":
                        link = new Pj_Putp5p(projId, projDesc);
                        break;
                    case "Pj_Putp6":
                        link = new Pj_Putp6(projId, projDesc);
                        break;
                    case "Pj_Putp6p":
                        link = new Pj_Putp6p(projId, projDesc);
                        break;
                    case "Pj_Rouss":
                        link = new Pj_Rouss(projId, projDesc);
                        break;
                    case "Pj_Rpoly":
                        link = new Pj_Rpoly(projId, projDesc);
                        break;
                    case "Pj_Robin":
                        link = new Pj_Robin(projId, projDesc);
                        break;
                    case "Pj_Sinu":
                        link = new Pj_Sinu(projId, projDesc);
                        break;
                    case "Pj_Somerc":
                        link = new Pj_Somerc(projId, projDesc);
                        break;
                    case "Pj_Stere":
                        link = new Pj_Stere(projId, projDesc);
                        break;
                    case "Pj_Sterea":
                        link = new Pj_Sterea(projId, projDesc);
                        break;
                    case "Pj_Gstmerc":
                        link = new Pj_Gstmerc(projId, projDesc);
                        break;
                    case "Pj_Tcc":
                        link = new Pj_Tcc(projId, projDesc);
                        break;
                    case "Pj_Tcea":
                        link = new Pj_Tcea(projId, projDesc);
                        break;
                    case "Pj_Tmerc":
                        link = new Pj_Tmerc(projId, projDesc);
                        break;
                    case "Pj_Tpeqd":
                        link = new Pj_Tpeqd(projId, projDesc);
                        break;
                    case "Pj_Tpers":
                        link = new Pj_Tpers(projId, projDesc);
                        break;
                    case "Pj_Tissot":
                        link = new Pj_Tissot(projId, projDesc);
                        break;
                    case "Pj_Ups":
                        link = new Pj_Ups(projId, projDesc);
                        break;
                    case "Pj_Urm5":
                        link = new Pj_Urm5(projId, projDesc);
                        break;
                    case "Pj_Urmfps":
                        link = new Pj_Urmfps(projId, projDesc);
                        break;
                    case "Pj_Utm":
                        link = new Pj_Utm(projId, projDesc);
                        break;
                    case "Pj_Vandg":
                        link = new Pj_Vandg(projId, projDesc);
                        break;
                    case "Pj_Vandg2":
                        link = new Pj_Vandg2(projId, projDesc);
                        break;
                    case "Pj_Vandg3":
                        link = new Pj_Vandg3(projId, projDesc);
                        break;
                    case "Pj_Vandg4":
                        link = new Pj_Vandg4(projId, projDesc);
                        break;
                    case "Pj_Vitk1":
                        link = new Pj_Vitk1(projId, projDesc);
                        break;
                    case "Pj_Wag1":
                        link = new Pj_Wag1(projId, projDesc);
                        break;
                    case "Pj_Wag2":
                        link = new Pj_Wag2(projId, projDesc);
                        break;
                    case "Pj_Wag3":
                        link = new Pj_Wag3(projId, projDesc);
                        break;
                    case "Pj_Wintri":
                        link = new Pj_Wintri(projId, projDesc);
                        break;
                    case "Pj_Wag4":
                        link = new Pj_Wag4(projId, projDesc);
                        break;
                    case "Pj_Wag5":
                        link = new Pj_Wag5(projId, projDesc);
                        break;
                    case "Pj_Wag6":
                        link = new Pj_Wag6(projId, projDesc);
                        break;
                    case "Pj_Wag7":
                        link = new Pj_Wag7(projId, projDesc);
                        break;
                    case "Pj_Wink1":
                        link = new Pj_Wink1(projId, projDesc);
                        break;
                    case "Pj_Wink2":
                        link = new Pj_Wink2(projId, projDesc);
                        break;
#endregion
                    default:
                        break;
                }
            }
            else
            {
                // No Proj entry has that id, so setup stops with -37 before any link is built.
                pj_Error = -37;
                return null;
            }

            // The rotation formulas are spherical, so this projection's es is forced to zero
            // before its constants are copied to the link.
            pjConsts.es = 0.0;
            // The link is given this projection's parameter list, so its own Proj reads its
            // settings from the same keys this projection was set up with.
            link.pjConsts.paras = pjConsts.paras;
            link.pjConsts.over = pjConsts.over;
            link.pjConsts.geoc = pjConsts.geoc;
            // a, ra, lam0, phi0, x0, y0 and k0 carry over unchanged, so the link applies them to
            // the already rotated coordinates.
            link.pjConsts.a = pjConsts.a;
            link.pjConsts.es = pjConsts.es;
            link.pjConsts.ra = pjConsts.ra;
            link.pjConsts.lam0 = pjConsts.lam0;
            link.pjConsts.phi0 = pjConsts.phi0;
            link.pjConsts.x0 = pjConsts.x0;
            link.pjConsts.y0 = pjConsts.y0;
            link.pjConsts.k0 = pjConsts.k0;
            // Setting one_es and rone_es to 1 and es and e to 0 makes the link start from
            // spherical constants, whatever the caller supplied.
            link.pjConsts.one_es = link.pjConsts.rone_es = 1.0;
            link.pjConsts.es = link.pjConsts.e = 0.0;
            // The link's Proj may return a different object, and storing it back matters because
            // Fwd and Inv later hand link.pjConsts to the link. A null result ends setup with
            // whatever code the link left in pj_Error.
            if ((link.pjConsts = link.Proj(link.pjConsts, ref pj_Error)) == null)
            {
                return null;
            }

            // Three ways to place the pole are tried in order. to_alpha and to_lat_p are read
            // through .i and only tested against zero, so to_alpha wins when both are set, and the
            // two-point form is the fallback.
            if (ComFunc.GetParam(pjConsts.paras, "to_alpha", ref pj_Error).i != 0)
            {
                // ro_lon_c, ro_lat_c and ro_alpha go straight into Sin and Cos below, so they must
                // already be in radians.
                var cenLon = ComFunc.GetParam(pjConsts.paras, "ro_lon_c", ref pj_Error).f;
                var cenLat = ComFunc.GetParam(pjConsts.paras, "ro_lat_c", ref pj_Error).f;
                var alpha = ComFunc.GetParam(pjConsts.paras, "ro_alpha", ref pj_Error).f;

                // A ro_lat_c within EPS10 of plus or minus HALFPI, where its cosine is about zero,
                // is rejected with -32 before any pole is derived.
                if (MyMath.Abs(MyMath.Abs(cenLat, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= DataConst.EPS10)
                {
                    pj_Error = -32;
                    return null;
                }

                lamp = cenLon + ComFunc.aatan2(
                    -MyMath.Cos(alpha, ref pj_Error),
                    -MyMath.Sin(alpha, ref pj_Error) * MyMath.Sin(cenLat, ref pj_Error),
                    ref pj_Error
                    );
                // phip is aasin(cos(ro_lat_c) times sin(ro_alpha)), so ro_alpha = 0 gives phip =
                // 0, and Fwd and Inv then take the transverse formulas.
                phip = ComFunc.aasin(MyMath.Cos(cenLat, ref pj_Error) * MyMath.Sin(alpha, ref pj_Error), ref pj_Error);
            }
            else if (ComFunc.GetParam(pjConsts.paras, "to_lat_p", ref pj_Error).i != 0)
            {
                // The pole is stored as given, without checks, so a ro_lat_p within EPS10 of zero
                // also selects the transverse formulas.
                lamp = ComFunc.GetParam(pjConsts.paras, "ro_lon_p", ref pj_Error).f;
                phip = ComFunc.GetParam(pjConsts.paras, "ro_lat_p", ref pj_Error).f;
            }
            else
            {
                var lon1 = ComFunc.GetParam(pjConsts.paras, "ro_lon_1", ref pj_Error).f;
                var lat1 = ComFunc.GetParam(pjConsts.paras, "ro_lat_1", ref pj_Error).f;
                var lon2 = ComFunc.GetParam(pjConsts.paras, "ro_lon_2", ref pj_Error).f;
                var lat2 = ComFunc.GetParam(pjConsts.paras, "ro_lat_2", ref pj_Error).f;
                // Rejected with -33: equal latitudes, a first latitude of zero (tan(lat1) is the
                // divisor for phip below), and either latitude within EPS10 of a pole.
                if (MyMath.Abs(lat1 - lat2, ref pj_Error) <= DataConst.EPS10
                    ||
                    MyMath.Abs(lat1, ref pj_Error) <= DataConst.EPS10
                    || MyMath.Abs(MyMath.Abs(lat1, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= DataConst.EPS10
                    || MyMath.Abs(MyMath.Abs(lat2, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= DataConst.EPS10)
                {
                    pj_Error = -33;
                    return null;
                }

                // Worked example: lon1 = 0, lat1 = pi/4, lon2 = pi/2, lat2 = -pi/4 gives first
                // argument -0.5 and second 0.5, so lamp = atan2(-0.5, 0.5) = -pi/4.
                lamp = MyMath.Atan2(MyMath.Cos(lat1, ref pj_Error) * MyMath.Sin(lat2, ref pj_Error) *
                    MyMath.Cos(lon1, ref pj_Error) - MyMath.Sin(lat1, ref pj_Error) * MyMath.Cos(lat2, ref pj_Error) *
                    MyMath.Cos(lon2, ref pj_Error), MyMath.Sin(lat1, ref pj_Error) * MyMath.Cos(lat2, ref pj_Error) *
                    MyMath.Sin(lon2, ref pj_Error) - MyMath.Cos(lat1, ref pj_Error) * MyMath.Sin(lat2, ref pj_Error) *
                    MyMath.Sin(lon1, ref pj_Error), ref pj_Error);
                // Continuing the example, cos(lamp - lon1) = cos(-pi/4), about 0.7071, and
                // tan(pi/4) = 1, so phip = atan(-0.7071), about -0.6155.
                phip = MyMath.Atan(-MyMath.Cos(lamp - lon1, ref pj_Error) / MyMath.Tan(lat1, ref pj_Error), ref pj_Error);
            }

            // cphip and sphip are set only when the general formulas will run; otherwise they keep
            // double.MinValue, which the transverse formulas never read because Fwd and Inv repeat
            // this EPS10 test.
            if (MyMath.Abs(phip, ref pj_Error) > DataConst.EPS10)
            {
                cphip = MyMath.Cos(phip, ref pj_Error);
                sphip = MyMath.Sin(phip, ref pj_Error);
            }
        
            // The returned object is this projection's own constants with es now zero; the link
            // keeps its constants in link.pjConsts.
            return pjConsts;
        }

        /// <summary>
        ///  only call in derive class
        /// </summary>
        /// <param name="lp">The lp.</param>
        /// <param name="pjConsts">The PJ consts.</param>
        /// <param name="fac">The factors.</param>
        /// <param name="pj_Error">The pj_ error.</param>
        /// <exception cref="System.Exception">
        /// The method or operation is not implemented.
        /// </exception>
        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            // Scale factors are not produced through this projection; every call throws.
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Invs the specified xy.
        /// </summary>
        /// <param name="xy">The xy.</param>
        /// <param name="pjConsts">The PJ consts.</param>
        /// <param name="pj_Error">The pj_ error.</param>
        /// <returns></returns>
        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            // Uses the same test as the end of Proj, so the general inverse runs only when cphip
            // and sphip were set. Proj must already have set phip, lamp and link.
            if (MyMath.Abs(phip, ref pj_Error) > DataConst.EPS10)
            {
                return o_inverse(xy, pjConsts, ref pj_Error);
            }

            return t_inverse(xy, pjConsts, ref pj_Error);
        }

        /// <summary>
        /// Fws the specified lp.
        /// </summary>
        /// <param name="lp">The lp.</param>
        /// <param name="pjConsts">The PJ consts.</param>
        /// <param name="pj_Error">The pj_ error.</param>
        /// <returns></returns>
        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            // Forward mirrors Inv: rotate first, then project with the link. The pjConsts argument
            // is passed along, but both helpers project with link.pjConsts instead.
            if (MyMath.Abs(phip, ref pj_Error) > DataConst.EPS10)
            {
                return o_forward(lp, pjConsts, ref pj_Error);
            }

            return t_forward(lp, pjConsts, ref pj_Error);
        }

        /// <summary>
        /// ob_tran forward equations--mapping lat,long to x,y
        /// </summary>
        /// <param name="lp">The lp.</param>
        /// <param name="pjConsts">The PJ consts.</param>
        /// <param name="pj_Error">The pj_ error.</param>
        /// <returns></returns>
        private XY o_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            // The sines and cosines of the input are held in locals because lp.lam is overwritten
            // on the next line, while the new phi still needs the original angles.
            double coslam = MyMath.Cos(lp.lam, ref pj_Error);
            double sinphi = MyMath.Sin(lp.phi, ref pj_Error);
            double cosphi = MyMath.Cos(lp.phi, ref pj_Error);
            // The new longitude is the aatan2 angle about the new pole plus lamp, wrapped by
            // Adjlon. With phip = HALFPI (sphip 1, cphip about 0) it reduces to lam + lamp and phi
            // stays the same, a pure longitude shift.
            lp.lam = ComFunc.Adjlon(ComFunc.aatan2(cosphi * MyMath.Sin(lp.lam, ref pj_Error), sphip * cosphi * coslam + cphip * sinphi, ref pj_Error) + lamp, ref pj_Error);
            lp.phi = ComFunc.aasin(sphip * sinphi - cphip * cosphi * coslam, ref pj_Error);
            // The rotated point is projected by the link with its own constants; the result and
            // any error code come straight from the link.
            return link.Fwd(lp, link.pjConsts, ref pj_Error);
        }

        /// <summary>
        ///  trivial sphere case
        /// </summary>
        /// <param name="lp">The lp.</param>
        /// <param name="pjConsts">The PJ consts.</param>
        /// <param name="pj_Error">The pj_ error.</param>
        /// <returns></returns>
        private XY t_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            // These are the general formulas with sphip = 0 and cphip = 1. Here coslam holds the
            // cosine of phi and cosphi the cosine of lam, and the lines below use them that way.
            double coslam = MyMath.Cos(lp.phi, ref pj_Error);
            double cosphi = MyMath.Cos(lp.lam, ref pj_Error);
            // Worked example: lam = pi/2, phi = 0 gives coslam 1 and cosphi about 0, so the new
            // lam is aatan2(1, 0) + lamp = pi/2 + lamp before Adjlon, and the new phi is
            // aasin(about 0) = 0.
            lp.lam = ComFunc.Adjlon(ComFunc.aatan2(coslam * MyMath.Sin(lp.lam, ref pj_Error), MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error) + lamp, ref pj_Error);
            lp.phi = ComFunc.aasin(-coslam * cosphi, ref pj_Error);
            return link.Fwd(lp, link.pjConsts, ref pj_Error);
        }

        /// <summary>
        /// ob_tran inverse equations--mapping x,y to lat,long
        /// </summary>
        /// <param name="xy">The xy.</param>
        /// <param name="pjConsts">The PJ consts.</param>
        /// <param name="pj_Error">The pj_ error.</param>
        /// <returns></returns>
        private LP o_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP inverseValue;
            inverseValue =new LP();
            // The link first turns x,y into rotated lam and phi; the rotation is then undone here.
            inverseValue = link.Inv(xy, link.pjConsts, ref pj_Error);
            // When the link returns a lam of positive infinity, the value is passed back as it is,
            // without the rotation.
            if (inverseValue.lam != double.PositiveInfinity)
            {
                // The -= inside the call shifts inverseValue.lam by lamp in place, so the
                // Sin(inverseValue.lam) two lines below sees lam - lamp; the sine and cosine of
                // the link's phi are taken before phi is replaced.
                double coslam = MyMath.Cos(inverseValue.lam -= lamp, ref pj_Error);
                double sinphi = MyMath.Sin(inverseValue.phi, ref pj_Error);
                double cosphi = MyMath.Cos(inverseValue.phi, ref pj_Error);
                // These invert o_forward with the sign of the cphip terms flipped; the new phi
                // comes from aasin and the new lam from aatan2, and no Adjlon is applied to the
                // result.
                inverseValue.phi = ComFunc.aasin(sphip * sinphi + cphip * cosphi * coslam, ref pj_Error);
                inverseValue.lam = ComFunc.aatan2(cosphi * MyMath.Sin(inverseValue.lam, ref pj_Error), sphip * cosphi * coslam - cphip * sinphi, ref pj_Error);
            }

            return inverseValue;
        }


        /// <summary>
        /// trivial sphere case
        /// </summary>
        /// <param name="xy">The xy.</param>
        /// <param name="pjConsts">The PJ consts.</param>
        /// <param name="pj_Error">The pj_ error.</param>
        /// <returns></returns>
        private LP t_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP inverseValue;
            inverseValue = new LP();
            // These are the o_inverse formulas with sphip = 0 and cphip = 1, applied to what the
            // link returns.
            inverseValue =link.Inv(xy, link.pjConsts, ref pj_Error);
            if (inverseValue.lam != double.PositiveInfinity)
            {
                double cosphi = MyMath.Cos(inverseValue.phi, ref pj_Error);
                double t = inverseValue.lam - lamp;
                // lam must be replaced before phi, because this line reads the link's phi through
                // Sin(inverseValue.phi) and the next line overwrites it; swapping the two lines
                // would feed the new phi into the longitude.
                inverseValue.lam = ComFunc.aatan2(cosphi * MyMath.Sin(t, ref pj_Error), -MyMath.Sin(inverseValue.phi, ref pj_Error), ref pj_Error);
                // The cosine of the link's phi is already held in cosphi, so this line does not
                // depend on phi being unchanged.
                inverseValue.phi = ComFunc.aasin(cosphi * MyMath.Cos(t, ref pj_Error), ref pj_Error);
            }

            return inverseValue;
        }
    }
}
