/*
 * Builds Goode's homolosine from two sub-projections: sinusoidal near the equator and Mollweide
 * toward the poles. Proj creates and initialises both once and keeps them in the sinu and moll
 * fields. Fwd picks a sub-projection by comparing |φ| with PHI_LIM. Inv applies the same test to
 * |y|. The Mollweide output is moved toward the equator by Y_COR, and Inv adds Y_COR back before
 * inverting, so the two bands join.
 */
namespace NorvoTix.MapKit.Layers
{
    /// <remarks>
    ///  FACH4  +proj=goode Goode Homolosine
    /// </remarks>
    class Pj_Goode : ProjType
    {
        internal ProjType sinu;
        internal ProjType moll;

        internal Pj_Goode(string id, string desc)
        {
            this.id = id;
            this.desc = desc;

            pjConsts = new PJconsts();
            _InitPJconsts();
        }

        internal void _InitPJconsts()
        {
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (pjConsts == null)
            {
                pjConsts = new PJconsts();
            }

            pjConsts.es = 0d;
            // The sub-projections are given this description and the same id.
            desc = pjConsts.descr;
            // Sub-projections are created only on the first call; later calls reuse them and
            // re-run their Proj.
            if (null == sinu)
            {
                sinu = new Pj_Sinu(id, desc);
            }
            if (null == moll)
            {
                moll = new Pj_Moll(id, desc);
            }

            sinu.pjConsts = sinu.Proj(sinu.pjConsts, ref pj_Error);
            moll.pjConsts = moll.Proj(moll.pjConsts, ref pj_Error);
            // A null from either sub-projection's Proj makes Proj throw instead of returning.
            if (null == sinu.pjConsts || null == moll.pjConsts)
            {
                throw new System.Exception("初始化参数失败！");
            }
            return pjConsts;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            // The latitude limit is applied to y as well, so this test must agree with the
            // boundary Fwd produces.
            if (MyMath.Abs(xy.y, ref pj_Error) <= DataConst.PHI_LIM)
            {
                lp = sinu.Inv(xy, sinu.pjConsts, ref pj_Error);
            }
            else
            {
                // Undoes Fwd's shift: northern points get Y_COR added back, southern points get it
                // subtracted.
                if (xy.y >= 0d)
                {
                    xy.y += DataConst.Y_COR;
                }
                else
                {
                    xy.y += -DataConst.Y_COR;
                }

                lp = moll.Inv(xy, moll.pjConsts, ref pj_Error);
            }
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            if (MyMath.Abs(lp.phi, ref pj_Error) <= DataConst.PHI_LIM)
            {
                xy = sinu.Fwd(lp, sinu.pjConsts, ref pj_Error);
            }
            else
            {
                xy = moll.Fwd(lp, moll.pjConsts, ref pj_Error);
                // Subtracting Y_COR in the north and adding it in the south moves both Mollweide
                // caps toward the equator.
                if (lp.phi >= 0d)
                {
                    xy.y -= DataConst.Y_COR;
                }
                else
                {
                    xy.y -= -DataConst.Y_COR;
                }
            }
            return xy;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }
    }
}
