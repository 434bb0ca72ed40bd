/*
 * Turns a PROJ-style parameter string into a projection's constants, runs the projection's own
 * setup, and passes points through its forward and inverse methods. SetUp must come first: it
 * stores the ellipsoid, origin, offsets and scale in projection.pjConsts, which Forward and
 * Inverse read back. Forward makes longitude relative to lon_0 in radians, then scales the
 * unit-radius result by a and adds x_0/y_0; Inverse undoes these steps in reverse order.
 */
using System;
using System.Collections.Generic;
using NorvoTix.MapKit.Layers;

namespace NorvoTix.MapKit.Tests
{
    /// <summary>
    /// Sets a projection class up the way GISSystem._InitPjConst does (ellipsoid, lon_0, lat_0,
    /// x_0, y_0, k_0, then Proj), and wraps Fwd/Inv the way the engine's transform does
    /// (longitude relative to lon_0, scaled by a, shifted by x_0/y_0).
    /// </summary>
    internal static class ProjectionSetup
    {
        const double Deg = Math.PI / 180;

        /// <summary>"+a=6378137 +rf=298.257223563 +lon_0=10 ..." without +proj; a sphere when rf is absent.</summary>
        internal static PJconsts SetUp(ProjType projection, string parameters)
        {
            var paras = new Dictionary<string, string>();
            foreach (string token in parameters.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = token.TrimStart('+').Split(new[] { '=' }, 2);
                // A flag with no '=' is stored with an empty value, and a repeated key keeps its
                // last value.
                paras[pair[0]] = pair.Length > 1 ? pair[1] : string.Empty;
            }
            PJconsts c = projection.pjConsts;
            c.paras = paras;
            c.a = Number(paras, "a", 6378137);
            double rf = Number(paras, "rf", 0);
            // es = 2f - f² with f = 1/rf; for rf = 297, es ≈ 0.0067227. With no rf, es is 0 and
            // the shape is a sphere.
            c.es = rf == 0 ? 0 : (2 - 1 / rf) / rf;
            c.a_orig = c.a;
            c.es_orig = c.es;
            c.e = Math.Sqrt(c.es);
            c.ra = 1 / c.a;
            c.one_es = 1 - c.es;
            c.rone_es = 1 / c.one_es;
            c.lam0 = Number(paras, "lon_0", 0) * Deg;
            c.phi0 = Number(paras, "lat_0", 0) * Deg;
            c.x0 = Number(paras, "x_0", 0);
            c.y0 = Number(paras, "y_0", 0);
            // k_0 wins over k; with neither, the scale is 1.
            c.k0 = paras.ContainsKey("k_0") ? Number(paras, "k_0", 1) : Number(paras, "k", 1);
            c.to_meter = c.fr_meter = 1;
            int error = 0;
            // Proj returns the constants to keep; an error code or a null result fails the setup.
            projection.pjConsts = projection.Proj(c, ref error);
            if (error != 0 || projection.pjConsts == null)
            {
                throw new InvalidOperationException("Proj failed with " + error);
            }
            return projection.pjConsts;
        }

        /// <summary>Degrees in, metres out.</summary>
        internal static (double X, double Y) Forward(ProjType projection, double lon, double lat)
        {
            PJconsts c = projection.pjConsts;
            int error = 0;
            XY xy = projection.Fwd(new LP { lam = lon * Deg - c.lam0, phi = lat * Deg }, c, ref error);
            if (error != 0)
            {
                throw new InvalidOperationException("Fwd failed with " + error);
            }
            // Fwd works on a unit radius, so a scales it to metres before the false offsets are
            // added.
            return (c.a * xy.x + c.x0, c.a * xy.y + c.y0);
        }

        /// <summary>Metres in, degrees out.</summary>
        internal static (double Lon, double Lat) Inverse(ProjType projection, double x, double y)
        {
            PJconsts c = projection.pjConsts;
            int error = 0;
            // ra is 1/a, so the offsets come off first and the radius is divided out before Inv.
            LP lp = projection.Inv(new XY { x = (x - c.x0) * c.ra, y = (y - c.y0) * c.ra }, c, ref error);
            if (error != 0)
            {
                throw new InvalidOperationException("Inv failed with " + error);
            }
            return ((lp.lam + c.lam0) / Deg, lp.phi / Deg);
        }

        static double Number(Dictionary<string, string> paras, string key, double fallback)
        {
            // InvariantCulture reads "298.257" the same in every locale.
            return paras.TryGetValue(key, out string text) ? double.Parse(text, System.Globalization.CultureInfo.InvariantCulture) : fallback;
        }
    }
}
