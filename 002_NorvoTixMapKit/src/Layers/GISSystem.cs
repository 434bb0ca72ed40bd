/*
 * Turns a space-separated projection parameter string into a fully populated ProjType. The
 * constructor loads five lookup tables from XML through BaseInfoExtra (projection descriptions,
 * ellipsoids, datums, units, prime meridians), and any table that ends up empty makes construction
 * throw. InitGisBaseInfo splits the string into key/value args and resolves the projection, datum,
 * unit and meridian against those tables. InitialProjCoordsInfo then fills PJConst: it merges
 * defaults from proj_def.dat unless no_defs is given, then applies datum shifts, ellipsoid values,
 * scale, offsets, units and the prime meridian. m_ErrorCode is shared state that helper calls set
 * through ref, so it is reset at the start of InitGisBaseInfo and checked at the end.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;

namespace NorvoTix.MapKit.Layers
{

    class GISSystem
    {

        #region 初始化
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal GISSystem()
        {
            // Each Init call below replaces these nulls. An exception from any of them propagates
            // out of the constructor, so no instance exists with a half-loaded table.
            this.m_ProjEllipseList = null;
            this.m_ProjDatumsList = null;
            this.m_ProjUnitList = null;
            this.m_ProjMeridiansList = null;
            this.m_ProjInfoList = null;
            this.m_ErrorCode = 0;

            // 初始化投影坐标系信息表
            ProjInfoInit();
            // 初始化椭球信息表
            ProjEllipseInit();
            // 初始化正常椭球信息表
            ProjDatumsInit();
            // 初始化单位列表
            ProjUnitInit();
            // 初始化子午线表
            ProjMeridiansInit();

            // 初始化系统操作类
            this.m_GISDataOO = new GISDataOperation();
        }
        #endregion

        #region 数据操作
        //字段
        GISDataOperation m_GISDataOO;

        Dictionary<string, ProjectionEllipse> m_ProjEllipseList;//椭球体列表

        //投影数据基准面
        Dictionary<string, ProjectionDatums> m_ProjDatumsList;//基准面列表

        //投影坐标单位
        Dictionary<string, ProjectionUnit> m_ProjUnitList;//存储坐标单位的列表

        // 本初子午线
        Dictionary<string, ProjectionMeridians> m_ProjMeridiansList;//存储子午线列表 

        /// <summary>
        /// Keyed by the "id" attribute of each Proj element, with the ProjDesc text as the value;
        /// handed to Proj to resolve the projection type.
        /// </summary>
        Dictionary<string, string> m_ProjInfoList;//存储投影坐标系类型

        /// <summary>
        /// Zero means success. Helpers write nonzero codes through ref, and InitialProjCoordsInfo
        /// itself sets -6 when one_es is 0 and -31 for a non-positive scale factor.
        /// </summary>
        int m_ErrorCode;
        #endregion

        #region proj基础数据加载
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ProjUnitInit()
        {
            m_ProjUnitList = new Dictionary<string, ProjectionUnit>();

            BaseInfoExtra basInfoExtra = new BaseInfoExtra("Unit", @"UnitList/Unit");

            // These values are declared outside the loop, so an item that lacks a child element
            // (or has no children at all) reuses the previous item's value. An item missing ID
            // therefore repeats the previous key, and Add then throws ArgumentException.
            string strID = "";
            string strToMeter = "";
            string strName = "";
            XElement xeID = null, xeToMeter = null, xeNmae = null;
            foreach (var item in basInfoExtra.NodeList)
            {
                if (item.HasElements)
                {
                    xeID = item.Element("ID");
                    if (null != xeID)
                    {
                        strID = xeID.Value;
                    }

                    xeToMeter = item.Element("ToMeter");
                    if (null != xeToMeter)
                    {
                        strToMeter = xeToMeter.Value;
                    }

                    xeNmae = item.Element("Name");
                    if (null != xeNmae)
                    {
                        strName = xeNmae.Value;
                    }
                }
                ProjectionUnit pju = new ProjectionUnit(strID, strToMeter, strName);

                // Dictionary.Add throws on a duplicate ID, so unit IDs in the XML must be unique.
                m_ProjUnitList.Add(strID, pju);
            }
            // An empty unit table aborts construction with an exception.
            if (!(0 < m_ProjUnitList.Count))
            {
                throw new Exception("there is no PJDatums type  been loaded");
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ProjInfoInit()
        {
            m_ProjInfoList = new Dictionary<string, string>();
            string strID = "";
            string strDesc = "";
            XElement xeResult = null;
            BaseInfoExtra basInfo = new BaseInfoExtra("Proj", @"ProjList/Proj");
            foreach (var item in basInfo.NodeList)
            {
                // A Proj element without an "id" attribute makes Attribute return null, and
                // reading Value then throws. Unlike the other tables, items with no child elements
                // are skipped here rather than added, and a missing ProjDesc keeps the previous
                // item's description.
                strID = item.Attribute("id").Value;
                if (item.HasElements)
                {
                    xeResult = item.Element("ProjDesc");
                    if (null != xeResult) { strDesc = xeResult.Value; }
                    m_ProjInfoList.Add(strID, strDesc);
                }
            }
            if (!(0 < m_ProjInfoList.Count))
            {
                throw new Exception("The type list failed to load");
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ProjEllipseInit()
        {
            m_ProjEllipseList = new Dictionary<string, ProjectionEllipse>();
            string strID = "";
            string strMajor = "";
            string strEll = "";
            string strName = "";
            XElement xeID = null, xeMajor = null, xeEll = null, xeName = null;
            BaseInfoExtra basInfo = new BaseInfoExtra("Ellps", "EllpsList/Ellps");
            foreach (var item in basInfo.NodeList)
            {
                if (item.HasElements)
                {
                    // The ellipsoid table reads "Id", while the other tables read "ID"; LINQ to
                    // XML element names are case-sensitive.
                    xeID = item.Element("Id");
                    if (null != xeID)
                    {
                        strID = xeID.Value;
                    }
                    xeMajor = item.Element("Major");
                    if (null != xeMajor)
                    {
                        strMajor = xeMajor.Value;
                    }
                    xeEll = item.Element("Ell");
                    if (null != xeEll)
                    {
                        strEll = xeEll.Value;
                    }
                    xeName = item.Element("Name");
                    if (null != xeName)
                    {
                        strName = xeName.Value;
                    }
                }

                // The numbers are kept as strings here; PjEllp converts them when the ellipsoid is
                // applied.
                ProjectionEllipse pje = new ProjectionEllipse(strID, strMajor, strEll, strName);

                m_ProjEllipseList.Add(strID, pje);

            }

            if (!(0 < m_ProjEllipseList.Count))
            {
                throw new Exception("Ellipsoid Type failed to load！");
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ProjDatumsInit()
        {
            m_ProjDatumsList = new Dictionary<string, ProjectionDatums>();
            BaseInfoExtra basInfoExtra = new BaseInfoExtra("Datums", @"PjDatumList/PjDatum");
            string strID = "";
            string strDefn = "";
            string strEllId = "";
            XElement xeID = null, xeDefn = null, xeEllID = null;
            foreach (var item in basInfoExtra.NodeList)
            {
                if (item.HasElements)
                {
                    xeID = item.Element("ID");
                    if (xeID != null)
                    {
                        strID = xeID.Value;
                    }
                    xeDefn = item.Element("Defn");
                    if (null != xeDefn)
                    {
                        strDefn = xeDefn.Value;
                    }

                    // Ellipse_id links a datum to an ellipsoid key; SetDatumData copies it into
                    // the "ellps" parameter when that parameter is absent or empty.
                    xeEllID = item.Element("Ellipse_id");
                    if (null != xeEllID)
                    {
                        strEllId = xeEllID.Value;
                    }

                }
                ProjectionDatums pjDatums = new ProjectionDatums(strID, strDefn, strEllId);

                m_ProjDatumsList.Add(strID, pjDatums);
            }
            if (!(0 < m_ProjDatumsList.Count))
            {
                throw new Exception("The PJDatums type failed to load！");
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ProjMeridiansInit()
        {
            m_ProjMeridiansList = new Dictionary<string, ProjectionMeridians>();
            string strID = "";
            string strDefn = "";
            // 读取本初子午线的数据信息
            XElement xeID = null, xeDefn = null;
            BaseInfoExtra basInfoExtra = new BaseInfoExtra("Meridians", @"MeridianList/Meridian");
            foreach (var item in basInfoExtra.NodeList)
            {
                if (item.HasElements)
                {
                    xeID = item.Element("ID");
                    if (null != xeID)
                    {
                        strID = xeID.Value;
                    }

                    xeDefn = item.Element("Defn");
                    if (null != xeDefn)
                    {
                        strDefn = xeDefn.Value;
                    }
                }
                ProjectionMeridians pjMeridians = new ProjectionMeridians(strID, strDefn);
                m_ProjMeridiansList.Add(strID, pjMeridians);
            }

            if (!(0 < m_ProjMeridiansList.Count))
            {
                throw new Exception("The PJMeridians type failed to load！");
            }
        }
        #endregion

        #region 初始化ProjType变量，用于设置投影机数据坐标
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal ProjType InitGisBaseInfo(string argAllList)
        {
            // Cleared so that a code left by an earlier call or by AffineTransform does not fail
            // this one.
            m_ErrorCode = 0;
            if (string.IsNullOrEmpty(argAllList))
            {
                throw new Exception("Parameters is null！");
            }
            // Only single spaces separate entries. For example, "a b" gives two entries, while "a
            // b" gives three, with an empty string in the middle passed on to DefineArgsOO.
            argAllList = argAllList.Trim();

            string[] argList = argAllList.Split(' ');

            // Replaces the instance made in the constructor, so AffineTransform calls after this
            // use the new one.
            m_GISDataOO = new GISDataOperation();
            // 获得投影机数据坐标键值对
            Dictionary<string, string> args = GISDataOperation.DefineArgsOO(argList);

            // 坐标系的投影类型信息
            Proj pj = new Proj(m_ProjInfoList);
            // Resolves the projection from args using m_ProjInfoList. ProjObj may come back with a
            // null PJConst, which is checked after initialisation.
            pj.GetProcType(args);
            ProjType retPj = pj.ProjObj;

            // 获取投影使用的基准面
            PjDatum pjDatum = new PjDatum(args, m_ProjDatumsList);

            // 获取投影使用的坐标单位
            ProjUnit pjUnit = new ProjUnit(args, m_ProjUnitList);

            // 获取投影使用的本初子午线
            Meridian pjMeridian = new Meridian(args, m_ProjMeridiansList, ref m_ErrorCode);

            // 初始化投影信息坐标信息
            InitialProjCoordsInfo(pjDatum, pjUnit, pjMeridian, retPj, args);

            // Turns both a missing PJConst and any nonzero code into an exception. This includes
            // the early returns in InitialProjCoordsInfo for -6 and -31, which leave PJConst
            // partly filled.
            if (null == retPj.PJConst || m_ErrorCode != 0) { throw new NullReferenceException("Initialize ProjConst Failed!"); }

            return retPj;
        }
        #endregion

        #region 仿射变换

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal int AffineTransform(ProjType srcPj, ProjType dstPj, long nPoints, int point_offset, ProjUV[] points, double[] m_aGeoTrans)
        {
            // The result is returned as is; errors add to m_ErrorCode, which is not cleared here.
            return this.m_GISDataOO.AffineControl(srcPj, dstPj, nPoints, point_offset, m_aGeoTrans, points, ref this.m_ErrorCode);
        }
        #endregion

        #region 初始化投影坐标信息

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void InitialProjCoordsInfo(PjDatum datum, ProjUnit unit, Meridian mredians, ProjType projType, Dictionary<string, string> argList)
        {
            // Meri is null when args have no "pm" entry or the entry could not be resolved; that
            // case is handled below by parsing the raw "pm" text.
            ProjectionUnit unitCur = unit.CurrentUnit;
            ProjectionDatums datumCur = datum.Datum;
            ProjectionMeridians meridian = mredians.Meri;

            if (null != projType)
            {
                if (null != projType.PJConst)
                {
                    // The caller's args dictionary is stored by reference. Entries later merged
                    // from proj_def.dat and from the datum description therefore land in the same
                    // dictionary that argList refers to.
                    projType.PJConst.PJInitParmInfo = argList;
                    // 检查是否添加了no_defs参数，表示不加载任何默认信息，获取proj_def.dat文件中的默认设置
                    if (0 == ComFunc.hasParameter(projType.PJConst.PJInitParmInfo, "bno_defs", ref this.m_ErrorCode).Result)
                    {
                        // The "proj" key is read with the indexer, so args without a proj entry
                        // throw KeyNotFoundException here.
                        GetDataFromProjDefFile(projType, projType.PJConst.PJInitParmInfo["proj"]);
                    }

                    // Resets state before parameters are applied; from_greenwich stays 0.0 unless
                    // a prime meridian is resolved below.
                    projType.PJConst.BClearCoordinateCache = false;
                    projType.PJConst.BErrorCode           = false;
                    projType.PJConst.dEppLng              = 0.0;
                    projType.PJConst.from_greenwich       = 0.0;

                    // 获取投影需要的基准面
                    SetDatumData(datumCur, argList, projType);

                    // 获取投影椭球信息
                    PjEllp pjEllp = new PjEllp(projType.PJConst.PJInitParmInfo, datumCur, projType.PJConst, m_ProjEllipseList, ref m_ErrorCode);
                    if (m_ErrorCode != 0)
                    {
                        throw new NullReferenceException("Initialize Ellps Failed!");
                    }
                    // PjEllp may return a different PJConst object, so it replaces the current one
                    // before the assignments that follow.
                    projType.PJConst = pjEllp.PJConst;

                    // 投影椭球赋值操作
                    projType.PJConst.a         = projType.PJConst.da;
                    // a and a_orig both take the semi-major axis da. f is used as eccentricity
                    // squared here: one_es = 1 - f, so f = 0.00669438 gives one_es = 0.99330562
                    // and rone_es ≈ 1.006739.
                    projType.PJConst.a_orig    = projType.PJConst.da;
                    projType.PJConst.lna       = MyMath.Ln0OO(projType.PJConst.f, ref this.m_ErrorCode);
                    projType.PJConst.ra        = 1.0 / projType.PJConst.da;
                    projType.PJConst.one_es    = 1.0 - projType.PJConst.f;

                    // 如果椭球扁率非法或者其他错误
                    if (0.0 == projType.PJConst.one_es)
                    {
                        m_ErrorCode = -6;
                        // Stops with the remaining fields unset; InitGisBaseInfo sees the nonzero
                        // code and throws.
                        return;
                    }

                    projType.PJConst.rone_es = 1.0 / projType.PJConst.one_es;

                    // 判断是不是标准椭球模型，如果是则将椭球模型设置为PJD_WGS84
                    if (projType.PJConst.datum_type == DatumType.PJD_3PARAM
                        && projType.PJConst.datum_params[0] == 0.0
                        && projType.PJConst.datum_params[1] == 0.0
                        && projType.PJConst.datum_params[2] == 0.0
                        && projType.PJConst.da == 6378137.0
                        && MyMath.FabsOO(projType.PJConst.f - 0.00669437999, ref this.m_ErrorCode) < 0.00000000005)
                    {
                        // Reached only for a three-parameter datum with all three shifts zero on
                        // the WGS84 ellipsoid (semi-major axis 6378137 m, e² within 5e-11 of
                        // 0.00669437999). datum_params is read only after the PJD_3PARAM test
                        // passes, and SetDatumData allocates the array whenever it sets that type.
                        projType.PJConst.datum_type = DatumType.PJD_WGS84;
                    }

                    // 椭球地心系扁率
                    projType.PJConst.geoc = (projType.PJConst.f == 0.0 || 0 == ComFunc.hasParameter(argList, "bgeoc", ref this.m_ErrorCode).Result) ? 0 : 1;
                    // 经度方向溢出
                    projType.PJConst.over = ComFunc.hasParameter(argList, "bover", ref this.m_ErrorCode).Result != 0;
                    // 经度环绕中心
                    projType.PJConst.dEppLng = ComFunc.hasParameter(argList, "rlon_wrap", ref this.m_ErrorCode).DValue;
                    // Every lookup passes m_ErrorCode by ref, so a failure in any of them surfaces
                    // at the final check in InitGisBaseInfo.
                    projType.PJConst.lam0_original = ComFunc.hasParameter(argList, "rlon_0", ref this.m_ErrorCode).DValue;
                    // 投影起始中央纬度纬度值
                    projType.PJConst.phi0 = ComFunc.hasParameter(argList, "rlat_0", ref this.m_ErrorCode).DValue;
                    // 东偏移与北偏移
                    projType.PJConst.x0 = ComFunc.hasParameter(argList, "dx_0", ref this.m_ErrorCode).DValue;
                    // False easting and northing, added to projected coordinates.
                    projType.PJConst.y0 = ComFunc.hasParameter(argList, "dy_0", ref this.m_ErrorCode).DValue;

                    // 获取比例因子
                    if (0 != ComFunc.hasParameter(argList, "tk_0", ref this.m_ErrorCode).Result) projType.PJConst.k0 = ComFunc.hasParameter(argList, "dk_0", ref this.m_ErrorCode).DValue;
                    else if (0 != ComFunc.hasParameter(argList, "tk", ref this.m_ErrorCode).Result) projType.PJConst.k0 = ComFunc.hasParameter(argList, "dk", ref this.m_ErrorCode).DValue;
                    else projType.PJConst.k0 = 1.0;
                    // k_0 takes precedence over k, and the default is 1.0. For example,
                    // "k_0=0.9996" gives 0.9996, while a zero or negative value sets -31 and
                    // stops.
                    if (projType.PJConst.k0 <= 0.0)
                    {
                        this.m_ErrorCode = -31;
                        return;
                    }

                    // 获取投影坐标单位
                    InitialMeridionData(unitCur, argList, projType);
                    // A table or angle meridian resolved by Meridian wins. Otherwise a "pm" value
                    // Meridian could not resolve is parsed directly, and with no "pm" at all
                    // from_greenwich stays 0.0.
                    if (null != meridian) { projType.PJConst.from_greenwich = ConvertMeridianType2Double(meridian); }
                    else
                    {
                        // 如果本初子午线不为空的话
                        string sPm = "";
                        if (argList.ContainsKey("pm"))
                        {
                            sPm = argList["pm"];
                            projType.PJConst.from_greenwich = this.ConvertAngleString2Double(sPm, ref m_ErrorCode);
                        }
                    }

                    // CoordinateTransform returns the PJConst to keep, which may be a new object,
                    // and reports failures through m_ErrorCode.
                    projType.PJConst = projType.CoordinateTransform(projType.PJConst, ref this.m_ErrorCode);
                }
            }
        }
        #endregion

        #region 设置基准面数据
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void SetDatumData(ProjectionDatums datums, Dictionary<string, string> args, ProjType projType)
        {
            string strDatumsDataStr = "";
            string strNadDatums = "";
            // 检查查询使用的基准面信息
            projType.PJConst.datum_type = DatumType.PJD_UNKNOWN;
            // When a datum entry was found, its ellipsoid id fills "ellps" only if that key is
            // absent or empty, so an explicit ellps parameter wins. Its description string is
            // merged into args, which is the same dictionary as PJInitParmInfo.
            if (datums != null)
            {
                if (!string.IsNullOrEmpty(datums.Ellipe_id))
                {
                    if (!projType.PJConst.PJInitParmInfo.ContainsKey("ellps"))
                        projType.PJConst.PJInitParmInfo.Add("ellps", datums.Ellipe_id);
                    else if (string.IsNullOrEmpty(projType.PJConst.PJInitParmInfo["ellps"]))
                        projType.PJConst.PJInitParmInfo["ellps"] = datums.Ellipe_id;
                }
                if (!string.IsNullOrEmpty(datums.DataDescStr))
                    GISDataOperation.InsertKeyValuePairInfo(args, datums.DataDescStr);
            }
            // Read after the merge, so towgs84 and nadgrids coming from the datum entry count.
            // nadgrids takes precedence over towgs84, and a value of "0" is treated like an absent
            // one.
            strDatumsDataStr = ComFunc.hasParameter(args, "stowgs84", ref this.m_ErrorCode).ResultStr;
            strNadDatums = ComFunc.hasParameter(args, "snadgrids", ref this.m_ErrorCode).ResultStr;
            if (!string.IsNullOrEmpty(strNadDatums) && ("0" != strNadDatums))
                projType.PJConst.datum_type = DatumType.PJD_GRIDSHIFT;
            else if (!string.IsNullOrEmpty(strDatumsDataStr) && ("0" != strDatumsDataStr))
            {
                #region 转换基准面转换信息为坐标信息
                // For example, "1,2,3" fills three shifts, leaves indices 3 to 6 at zero and
                // selects PJD_3PARAM. A seven-value list selects PJD_7PARAM unless its last four
                // values are all zero.
                string[] array = strDatumsDataStr.Split(',');

                // A new double array starts zero-filled, so unparsed positions read as 0.0.
                projType.PJConst.datum_params = new double[7];
                for (int i = 0; i < projType.PJConst.datum_params.Length - 1; i++) projType.PJConst.datum_params[i] = 0.0;

                // 转换数据
                if (1 < array.Length)
                {
                    // Values are parsed only when there are at least two. A single value leaves
                    // every parameter at zero (PJD_3PARAM), and more than seven values overrun the
                    // array and throw. double.Parse uses the invariant culture and throws
                    // FormatException on non-numeric text.
                    for (int i = 0; i < array.Length; i++)
                    {
                        projType.PJConst.datum_params[i] = double.Parse(array[i], System.Globalization.NumberFormatInfo.InvariantInfo);
                    }
                }
                #endregion

                if (0.0 == projType.PJConst.datum_params[3]
                    && 0.0 == projType.PJConst.datum_params[4]
                    && 0.0 == projType.PJConst.datum_params[5]
                    && 0.0 == projType.PJConst.datum_params[6])
                    projType.PJConst.datum_type = DatumType.PJD_3PARAM;
                else
                {
                    projType.PJConst.datum_type = DatumType.PJD_7PARAM;
                    projType.PJConst.datum_params[3] *= DataConst.AS_TO_RAD;
                    projType.PJConst.datum_params[4] *= DataConst.AS_TO_RAD;
                    projType.PJConst.datum_params[5] *= DataConst.AS_TO_RAD;
                    // Rotations are multiplied by DataConst.AS_TO_RAD, and the scale becomes a
                    // factor: 4 gives 4/1000000 + 1 = 1.000004.
                    projType.PJConst.datum_params[6] = projType.PJConst.datum_params[6] / 1000000.0 + 1.0;
                }
            }
        }
        #endregion

        #region 如果用户投影坐标参数中没有no_defs则获取proj_def.dat中的信息
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void GetDataFromProjDefFile(ProjType srsObj, string argName)
        {
            // If OpenFile returns null, no defaults are merged and initialisation continues with
            // the given parameters only.
            FileStream defFile = ComFunc.OpenFile("GISBaseInfo/proj_def.dat", FileAccess.Read);
            if (null != defFile)
            {
                // 读取公有组中的定义信息
                ReadProjDefFile(defFile, "general", srsObj);

                // 读取投影类型中的定义信息
                ReadProjDefFile(defFile, argName, srsObj);

                // Both reads share this stream; the "general" section is merged first, then the
                // section named after the projection.
                StreamEx.FileCloseEx(defFile);
                defFile.Dispose();
            }
        }
        #endregion

        #region 从Proj_def.dat中找到对应的信息
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void ReadProjDefFile(FileStream aFile, string fileKeyName, ProjType projType)
        {
            bool isGetKey = false;
            // Rewinding is needed because the second call reuses the stream after the first has
            // read it to the end.
            if (0 != aFile.Position)
                aFile.Position = 0;

            // The reader is not disposed here, because disposing a StreamReader also closes the
            // underlying stream, which the second pass still needs.
            StreamReader fileReader = new StreamReader(aFile);
            while (!fileReader.EndOfStream)
            {
                string fileLine = fileReader.ReadLine();

                // Only a '#' or '<>' line ends a section. A header line for another section
                // without '=' is ignored, leaving isGetKey set.
                if (!ReadNotesLine(fileLine))
                {
                    isGetKey = false;
                    continue;
                }

                string trimedLine = ComFunc.trimme(fileLine);
                // A line matching the key, after ComFunc.trimme, opens the section, and the
                // following key=value lines are merged until a comment line.
                if (fileKeyName == trimedLine)
                {
                    isGetKey = true;
                    continue;
                }

                if (trimedLine.Contains("=") & isGetKey)
                {
                    // Split('=') on "a=b=c" gives three parts, of which only the first two are
                    // used. Both branches below apply the same rule: a value identical to the
                    // existing one is skipped, and an "ellps" line is skipped when datum, ellps,
                    // a, b, rf or f is already present, while any other key is inserted. For
                    // example, "ellps=WGS84" is skipped when the parameters contain datum, and
                    // inserted when only proj is given.
                    string[] typeFieldArry = trimedLine.Split('=');
                    // 检查参数中是否已有这个key
                    if (ComFunc.hasParameter(projType.PJConst.PJInitParmInfo, "t" + typeFieldArry[0], ref this.m_ErrorCode).HasParam)
                    {
                        // 如果对应的key和value竟然是一样的则不添加
                        if (typeFieldArry[1] == projType.PJConst.PJInitParmInfo[typeFieldArry[0]])
                        {
                            // An identical key and value is left as it is.
                            continue;
                        }

                        // 如果是ellps且参数中已定义了基准面或椭球参数则不添加，其余键值对添加到初始化参数信息中
                        if ("ellps" != typeFieldArry[0] ||
                            !(ComFunc.hasParameter(projType.PJConst.PJInitParmInfo, "tdatum", ref this.m_ErrorCode).HasParam ||
                              ComFunc.hasParameter(projType.PJConst.PJInitParmInfo, "tellps", ref this.m_ErrorCode).HasParam ||
                              ComFunc.hasParameter(projType.PJConst.PJInitParmInfo, "ta", ref this.m_ErrorCode).HasParam     ||
                              ComFunc.hasParameter(projType.PJConst.PJInitParmInfo, "tb", ref this.m_ErrorCode).HasParam     ||
                              ComFunc.hasParameter(projType.PJConst.PJInitParmInfo, "trf", ref this.m_ErrorCode).HasParam    ||
                              ComFunc.hasParameter(projType.PJConst.PJInitParmInfo, "tf", ref this.m_ErrorCode).HasParam)
                            )
                            GISDataOperation.InsertKeyValuePairInfo(projType.PJConst.PJInitParmInfo, trimedLine);
                    }
                    else
                    {
                        // 添加缺少的参数信息
                        // ta,tb,trf,tf为定义椭球模型的参数，分别是 ta = a tb = b trf=1/f tf=f
                        if ("ellps" != typeFieldArry[0] ||
                            !(ComFunc.hasParameter(projType.PJConst.PJInitParmInfo, "tdatum", ref this.m_ErrorCode).HasParam ||
                              ComFunc.hasParameter(projType.PJConst.PJInitParmInfo, "tellps", ref this.m_ErrorCode).HasParam ||
                              ComFunc.hasParameter(projType.PJConst.PJInitParmInfo, "ta", ref this.m_ErrorCode).HasParam     ||
                              ComFunc.hasParameter(projType.PJConst.PJInitParmInfo, "tb", ref this.m_ErrorCode).HasParam     ||
                              ComFunc.hasParameter(projType.PJConst.PJInitParmInfo, "trf", ref this.m_ErrorCode).HasParam    ||
                              ComFunc.hasParameter(projType.PJConst.PJInitParmInfo, "tf", ref this.m_ErrorCode).HasParam)
                            )
                            GISDataOperation.InsertKeyValuePairInfo(projType.PJConst.PJInitParmInfo, trimedLine);
                    }
                }
            }
        }
        #endregion

        #region 判断是否是注释行
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ReadNotesLine(string srcLine)
        {
            // Returns true for content lines and false for comments. An empty line counts as
            // content, but since it matches no key and has no '=', it is ignored.
            bool ret = false;
            if (!srcLine.StartsWith("#", StringComparison.Ordinal)
                && !srcLine.StartsWith("<>", StringComparison.Ordinal))
            {
                ret = true;
            }
            return ret;
        }
        #endregion

        #region 设置投影坐标单位信息
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void InitialMeridionData(ProjectionUnit unit, Dictionary<string, string> args, ProjType projType)
        {
            string sToMeter = "";
            double d_toMeter = 1.0;
            // An explicit "to_meter" argument overrides the unit table's value.
            if (null != unit) sToMeter = unit.ToMeter;
            if (args.ContainsKey("to_meter"))
            {
                sToMeter = args["to_meter"];
            }

            if (!string.IsNullOrEmpty(sToMeter))
            {
                if (sToMeter.Contains("/"))
                {
                    int num = 0, den = 1;
                    string[] strArr = sToMeter.Split('/');
                    // A fraction such as "1200/3937" gives 0.3048006. If either side fails integer
                    // parsing, the factor stays 1.0. A zero denominator divides as double, giving
                    // Infinity, or NaN for "0/0". Only the first two parts of "a/b/c" are used.
                    if (int.TryParse(strArr[0], System.Globalization.NumberStyles.Number,
                        System.Globalization.NumberFormatInfo.InvariantInfo,
                        out num) &&
                        int.TryParse(strArr[1],
                        System.Globalization.NumberStyles.Number,
                        System.Globalization.NumberFormatInfo.InvariantInfo,
                        out den))
                        d_toMeter = (double)num / den;
                }
                else
                    d_toMeter = double.Parse(sToMeter, System.Globalization.NumberFormatInfo.InvariantInfo);
                // fr_meter is the reciprocal: to_meter 0.3048 gives fr_meter ≈ 3.28084.
                projType.PJConst.to_meter = d_toMeter;
                projType.PJConst.fr_meter = 1 / projType.PJConst.to_meter;
            }
            else
            {
                projType.PJConst.to_meter = 1.0;
                projType.PJConst.fr_meter = 1.0;
            }

        }
        #endregion

        #region 将本初子午线类型数据转换为位置长度
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private double ConvertMeridianType2Double(ProjectionMeridians gMeridian)
        {
            // A missing meridian or empty definition yields 0.0, the same as Greenwich.
            if (null == gMeridian) return 0.0;
            string sMeri = "";
            sMeri = gMeridian.Defn;
            if (string.IsNullOrEmpty(sMeri)) return 0.0;

            // 输入一个角度之后输出角度的弧度值 大部分经度纬度信息在坐标系加载时都是角度地
            double dRet = 0.0;
            dRet = ConvertAngleString2Double(sMeri, ref this.m_ErrorCode);

            return dRet;
        }
        #endregion

        #region 将角度转化为弧度
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private double ConvertAngleString2Double(string sPm, ref int iEc)
        {
            // Thin pass-through, so every prime-meridian string goes through dmString2Double, with
            // errors reported via iEc.
            double dRet = ComFunc.dmString2Double(sPm, ref iEc);
            return dRet;
        }
        #endregion
    }
}
