/*
 * Turns a projection identifier into a new ProjType object, filtered by a dictionary the caller
 * passes in. GetProjType first requires the identifier to be a key of that dictionary. It then
 * matches the identifier exactly against a fixed set of string cases, each of which constructs one
 * Pj_ type with the same identifier and description. The dictionary's values are never read, so it
 * only limits which identifiers may be built. Failing either test yields null, so callers must
 * check the result before use, and DataInstance holds no state, so one instance can serve any
 * number of lookups.
 */
using System;
using System.Collections.Generic;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Carries no fields; its only behaviour is the identifier-to-object mapping in GetProjType,
    /// and each successful call returns a fresh object.
    /// </summary>
    internal class DataInstance
    {
        /// <summary>
        /// Internal and empty: only code in the same assembly can create one, and creating it sets
        /// up nothing that GetProjType depends on.
        /// </summary>
        internal DataInstance()
        {
        }

        /// <summary>
        /// Returns a newly built projection object for projID, or null, and needs two conditions:
        /// projID must be a key of pj_List and must equal one of the case labels below. For
        /// example, with pj_List holding "Utm", passing "Utm" yields a Pj_Utm. Passing "Utm" when
        /// pj_List lacks it yields null, and so does passing a key such as "utm" that the list
        /// holds but no case spells that way. desc is handed unchanged to the chosen constructor.
        /// </summary>
        internal ProjType GetProjType(String projID, String desc, Dictionary<string, string> pj_List)
        {
            // Stays null unless a case below matches, so null is the single result for every kind
            // of failure.
            ProjType projType = null;
            // ContainsKey uses the dictionary's own comparer, while the switch below compares
            // strings ordinally and case-sensitively, so a case-insensitive dictionary can admit
            // an identifier that no case matches. A null projID throws ArgumentNullException here,
            // and a null pj_List throws NullReferenceException.
            if (pj_List.ContainsKey(projID))
            {
                // There is no default branch, so identifiers that pj_List accepts but that no
                // label below spells exactly fall through with projType still null. Label order
                // never affects which case is chosen, since every label is a distinct exact
                // string.
                switch (projID)
                {
                    // Every branch passes the same two arguments, so each Pj_ constructor here
                    // must accept (String, String) and each type must be assignable to ProjType.
                    case "Merc": projType = new Pj_Merc(projID, desc); break;
                    case "Latlong": projType = new Pj_Latlong(projID, desc); break;
                    case "Aea": projType = new Pj_Aea(projID, desc); break;
                    case "Aeqd": projType = new Pj_Aeqd(projID, desc); break;
                    case "Airy": projType = new Pj_Airy(projID, desc); break;
                    case "Aitoff": projType = new Pj_Aitoff(projID, desc); break;
                    case "Alsk": projType = new Pj_Alsk(projID, desc); break;
                    case "Cass": projType = new Pj_Cass(projID, desc); break;
                    case "Nzmg": projType = new Pj_Nzmg(projID, desc); break;
                    case "Apian": projType = new Pj_Apian(projID, desc); break;
                    case "August": projType = new Pj_August(projID, desc); break;
                    case "Bacon": projType = new Pj_Bacon(projID, desc); break;
                    case "Bipc": projType = new Pj_Bipc(projID, desc); break;
                    case "Boggs": projType = new Pj_Boggs(projID, desc); break;
                    case "Bonne": projType = new Pj_Bonne(projID, desc); break;
                    case "Cc": projType = new Pj_Cc(projID, desc); break;
                    case "Cea": projType = new Pj_Cea(projID, desc); break;
                    case "Crast": projType = new Pj_Crast(projID, desc); break;
                    case "Collg": projType = new Pj_Collg(projID, desc); break;
                    case "Denoy": projType = new Pj_Denoy(projID, desc); break;
                    case "Eck1": projType = new Pj_Eck1(projID, desc); break;
                    case "Eck2": projType = new Pj_Eck2(projID, desc); break;
                    case "Eck3": projType = new Pj_Eck3(projID, desc); break;
                    case "Eck4": projType = new Pj_Eck4(projID, desc); break;
                    case "Eck5": projType = new Pj_Eck5(projID, desc); break;
                    case "Eck6": projType = new Pj_Eck6(projID, desc); break;
                    case "Eqc": projType = new Pj_Eqc(projID, desc); break;
                    case "Eqdc": projType = new Pj_Eqdc(projID, desc); break;
                    case "Euler": projType = new Pj_Euler(projID, desc); break;
                    case "Fahey": projType = new Pj_Fahey(projID, desc); break;
                    case "Fouc": projType = new Pj_Fouc(projID, desc); break;
                    // Fouc and Fouc_s are distinct labels; exact matching means a longer
                    // identifier never falls back to a shorter label that it starts with.
                    case "Fouc_s": projType = new Pj_Fouc_s(projID, desc); break;
                    case "Gall": projType = new Pj_Gall(projID, desc); break;
                    case "Geocent": projType = new Pj_Geocent(projID, desc); break;
                    case "Geos": projType = new Pj_Geos(projID, desc); break;
                    case "Gins8": projType = new Pj_Gins8(projID, desc); break;
                    case "Gn_sinu": projType = new Pj_Gn_sinu(projID, desc); break;
                    case "Gnom": projType = new Pj_Gnom(projID, desc); break;
                    case "Goode": projType = new Pj_Goode(projID, desc); break;
                    case "Gs48": projType = new Pj_Gs48(projID, desc); break;
                    case "Gs50": projType = new Pj_Gs50(projID, desc); break;
                    case "Hammer": projType = new Pj_Hammer(projID, desc); break;
                    case "Hatano": projType = new Pj_Hatano(projID, desc); break;
                    case "Imw_p": projType = new Pj_Imw_p(projID, desc); break;
                    case "Kav5": projType = new Pj_Kav5(projID, desc); break;
                    case "Kav7": projType = new Pj_Kav7(projID, desc); break;
                    case "Krovak": projType = new Pj_Krovak(projID, desc); break;
                    case "Labrd": projType = new Pj_Labrd(projID, desc); break;
                    case "Laea": projType = new Pj_Laea(projID, desc); break;
                    case "Lagrng": projType = new Pj_Lagrng(projID, desc); break;
                    case "Larr": projType = new Pj_Larr(projID, desc); break;
                    case "Lask": projType = new Pj_Lask(projID, desc); break;
                    // Lonlat, Latlon, Longlat and Latlong are separate labels; each builds its own
                    // type, and they are not merged into one case here.
                    case "Lonlat": projType = new Pj_Lonlat(projID, desc); break;
                    case "Latlon": projType = new Pj_Latlon(projID, desc); break;
                    case "Longlat": projType = new Pj_Longlat(projID, desc); break;
                    case "Lcc": projType = new Pj_Lcc(projID, desc); break;
                    case "Lcca": projType = new Pj_Lcca(projID, desc); break;
                    case "Leac": projType = new Pj_Leac(projID, desc); break;
                    case "Lee_os": projType = new Pj_Lee_os(projID, desc); break;
                    case "Loxim": projType = new Pj_Loxim(projID, desc); break;
                    case "Lsat": projType = new Pj_Lsat(projID, desc); break;
                    case "Mbt_s": projType = new Pj_Mbt_s(projID, desc); break;
                    // Mbt_fps and Mbtfps differ only by the underscore, yet they are separate
                    // labels that build separate types.
                    case "Mbt_fps": projType = new Pj_Mbt_fps(projID, desc); break;
                    case "Mbtfpp": projType = new Pj_Mbtfpp(projID, desc); break;
                    case "Mbtfpq": projType = new Pj_Mbtfpq(projID, desc); break;
                    case "Mbtfps": projType = new Pj_Mbtfps(projID, desc); break;
                    case "Mil_os": projType = new Pj_Mil_os(projID, desc); break;
                    case "Mill": projType = new Pj_Mill(projID, desc); break;
                    case "Moll": projType = new Pj_Moll(projID, desc); break;
                    case "Murd1": projType = new Pj_Murd1(projID, desc); break;
                    case "Murd2": projType = new Pj_Murd2(projID, desc); break;
                    case "Murd3": projType = new Pj_Murd3(projID, desc); break;
                    case "Nell": projType = new Pj_Nell(projID, desc); break;
                    case "Nell_h": projType = new Pj_Nell_h(projID, desc); break;
                    case "Nicol": projType = new Pj_Nicol(projID, desc); break;
                    case "Nsper": projType = new Pj_Nsper(projID, desc); break;
                    case "Ob_tran": projType = new Pj_Ob_tran(projID, desc); break;
                    case "Ocea": projType = new Pj_Ocea(projID, desc); break;
                    case "Oea": projType = new Pj_Oea(projID, desc); break;
                    case "Omerc": projType = new Pj_Omerc(projID, desc); break;
                    case "Ortel": projType = new Pj_Ortel(projID, desc); break;
                    case "Ortho": projType = new Pj_Ortho(projID, desc); break;
                    case "Pconic": projType = new Pj_Pconic(projID, desc); break;
                    case "Poly": projType = new Pj_Poly(projID, desc); break;
                    case "Putp1": projType = new Pj_Putp1(projID, desc); break;
                    case "Putp2": projType = new Pj_Putp2(projID, desc); break;
                    case "Putp3": projType = new Pj_Putp3(projID, desc); break;
                    case "Putp3p": projType = new Pj_Putp3p(projID, desc); break;
                    case "Putp4p": projType = new Pj_Putp4p(projID, desc); break;
                    case "Putp5": projType = new Pj_Putp5(projID, desc); break;
                    case "Putp5p": projType = new Pj_Putp5p(projID, desc); break;
                    case "Putp6": projType = new Pj_Putp6(projID, desc); break;
                    case "Putp6p": projType = new Pj_Putp6p(projID, desc); break;
                    case "Rouss": projType = new Pj_Rouss(projID, desc); break;
                    case "Rpoly": projType = new Pj_Rpoly(projID, desc); break;
                    case "Robin": projType = new Pj_Robin(projID, desc); break;
                    case "Sinu": projType = new Pj_Sinu(projID, desc); break;
                    case "Somerc": projType = new Pj_Somerc(projID, desc); break;
                    case "Stere": projType = new Pj_Stere(projID, desc); break;
                    case "Sterea": projType = new Pj_Sterea(projID, desc); break;
                    case "Gstmerc": projType = new Pj_Gstmerc(projID, desc); break;
                    case "Tcc": projType = new Pj_Tcc(projID, desc); break;
                    case "Tcea": projType = new Pj_Tcea(projID, desc); break;
                    case "Tmerc": projType = new Pj_Tmerc(projID, desc); break;
                    case "Tpeqd": projType = new Pj_Tpeqd(projID, desc); break;
                    case "Tpers": projType = new Pj_Tpers(projID, desc); break;
                    case "Tissot": projType = new Pj_Tissot(projID, desc); break;
                    case "Ups": projType = new Pj_Ups(projID, desc); break;
                    case "Urm5": projType = new Pj_Urm5(projID, desc); break;
                    case "Urmfps": projType = new Pj_Urmfps(projID, desc); break;
                    case "Utm": projType = new Pj_Utm(projID, desc); break;
                    case "Vandg": projType = new Pj_Vandg(projID, desc); break;
                    case "Vandg2": projType = new Pj_Vandg2(projID, desc); break;
                    case "Vandg3": projType = new Pj_Vandg3(projID, desc); break;
                    case "Vandg4": projType = new Pj_Vandg4(projID, desc); break;
                    case "Vitk1": projType = new Pj_Vitk1(projID, desc); break;
                    case "Wag1": projType = new Pj_Wag1(projID, desc); break;
                    case "Wag2": projType = new Pj_Wag2(projID, desc); break;
                    case "Wag3": projType = new Pj_Wag3(projID, desc); break;
                    // Wintri sits between Wag3 and Wag4; the placement is only textual and changes
                    // no matching.
                    case "Wintri": projType = new Pj_Wintri(projID, desc); break;
                    case "Wag4": projType = new Pj_Wag4(projID, desc); break;
                    case "Wag5": projType = new Pj_Wag5(projID, desc); break;
                    case "Wag6": projType = new Pj_Wag6(projID, desc); break;
                    case "Wag7": projType = new Pj_Wag7(projID, desc); break;
                    case "Wink1": projType = new Pj_Wink1(projID, desc); break;
                    case "Wink2": projType = new Pj_Wink2(projID, desc); break;
                }
            }
            // Nothing is cached, so two successful lookups of the same identifier give two
            // distinct instances.
            return projType;
        }
    }
}
