/*
 * Resolves the "pm" argument into a ProjectionMeridians for GISSystem. A name found in the
 * meridian table is used directly. Otherwise the text is parsed as an angle and wrapped as both ID
 * and definition when it parses to a nonzero value or begins with '0'. In all other cases,
 * including no "pm" at all, Meri stays null.
 */
using System.Collections.Generic;

namespace NorvoTix.MapKit.Layers
{
    class Meridian
    {
        ProjectionMeridians gMeridian = null;
        Dictionary<string, ProjectionMeridians> pMeridians = null;
        #region 构造函数
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal Meridian(Dictionary<string, string> args, Dictionary<string, ProjectionMeridians> meridiansList, ref int ACode)
        {
            this.pMeridians = meridiansList;
            string sMeridiansFromArgs = GetPmFromArgs(args);

            if (string.IsNullOrEmpty(sMeridiansFromArgs)) this.gMeridian = null;

            else SetMeridian(sMeridiansFromArgs, ref ACode);
        }
        #endregion

        // 获取本初子午线信息的属性
        internal ProjectionMeridians Meri { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get { return this.gMeridian; } }

        // 从说有定义的坐标系数据中获取本初子午线信息
        #region 获取Pm参数
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static string GetPmFromArgs(Dictionary<string, string> args)
        {
            string strRet = "";
            if (args.ContainsKey("pm"))
            {
                strRet = args["pm"];
            }
            return strRet;
        }
        #endregion

        #region 设置Pm参数
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SetMeridian(string strMeri, ref int error)
        {
            // 从子午线表中查找
            if (pMeridians.ContainsKey(strMeri))
            {
                gMeridian = pMeridians[strMeri];
            }
            // 当本初子午线的key不存在但value是合法角度时，直接使用该角度
            double d = ComFunc.dmString2Double(strMeri, ref error);
            // The angle is parsed even when the name was found in the table, and any error it
            // reports goes to the caller's code. A 0.0 result is accepted only when the text
            // starts with '0', so "0" yields a Greenwich entry. The constructor passes only
            // non-empty strings, so indexing the first character does not fail.
            if (!pMeridians.ContainsKey(strMeri) && ((0.0 != d) || ('0' == strMeri.ToCharArray()[0])))
            {
                gMeridian = new ProjectionMeridians(strMeri, strMeri);
            }
        }
        #endregion
    }


}
